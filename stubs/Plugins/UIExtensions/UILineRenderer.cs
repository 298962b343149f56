// Stand-in for Unity UI Extensions' UILineRenderer (UnityEngine.UI.Extensions): a UI graphic holding its line's points.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Vector2[] Points { get; set; }
		public float LineThickness { get; set; } = 2f;
	}
}
