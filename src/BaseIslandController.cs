/*
 * Turns this object about its vertical axis in fixed steps and shows one island at a time, moving
 * forward or back through the island list.
 */
using UnityEngine;

public class BaseIslandController : MonoBehaviour
{
	[Header("Camera Target")]
	[SerializeField]
	private Transform target;
	[Header("Islands")]
	[SerializeField]
	private GameObject[] 	islands;
	private float 			x;
	[SerializeField]
	private int 			currentIsland;

	[Header ("Input Values")]
	[SerializeField]
	private float 			distance = 20.0f;
	[SerializeField]
	private float 			xSpeed = 240f;

	void Start () {
		Vector3 angles = transform.eulerAngles;
		x = angles.y;
	}

	public void RotateTarget(bool direction)
	{
		if (target)
		{
			if (direction == true)
			{
				// With the default speed of 240, each call turns by 240 × 0.02 = 4.8 degrees, and
				// frame time is not taken into account.
				x += xSpeed * 0.02f;
			}
			else
			{
				x -= xSpeed * 0.02f;
			}

			Quaternion rotation = Quaternion.Euler(0, x, 0);
			transform.rotation = rotation;
		}
	}

	public void LevelIslandUp()
	{
		// The index stops at the last island, so with three islands, a call at index 2 does
		// nothing.
		if (currentIsland < islands.Length - 1)
		{
			ToggleIslands();
			currentIsland++;
			islands[currentIsland].SetActive(true);
		}
	}

	public void LevelIslandDown()
	{
		if (currentIsland > 0)
		{
			ToggleIslands();
			currentIsland--;
			islands[currentIsland].SetActive(true);
		}
	}

	void ToggleIslands()
	{
		for (int i = 0; i < islands.Length; i++)
		{
			islands[i].SetActive(false);
		}
	}
}
