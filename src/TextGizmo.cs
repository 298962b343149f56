using UnityEngine;

// Editor helper that labels a point in the scene view (PlayerEntity shows its state with it); there is no scene view to draw in here.
public static class TextGizmo
{
	public static void DrawString(string text, Vector3 worldPosition, Color color)
	{
	}
}
