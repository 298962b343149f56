/*
 * While the pointer is held down, each frame turns the island controller by one step; pressing and
 * releasing only set or clear the flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
{
	[Header("Base Island Controller")]
	[SerializeField]
	private BaseIslandController baseIslandController;
	[Header("Direction")]
	[SerializeField]
	private bool left;
	[SerializeField]
	private bool right;

	private bool pressed;

	public void OnPointerDown(PointerEventData eventData)
	{
		pressed = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		pressed = false;
	}
		
	void LateUpdate () 
	{
		if (!pressed) return;

		// Only the left flag is checked, so any button without it turns the positive way.
		if (left)
		{
			baseIslandController.RotateTarget(false);
		}
		else
		{
			baseIslandController.RotateTarget(true);
		}
	}
}
