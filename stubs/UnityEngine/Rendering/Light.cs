// Stand-in for the Unity engine: UnityEngine.Light, which keeps its settings (nothing is lit).
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;

		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public float range { get; set; } = 10f;

		public float spotAngle { get; set; } = 30f;
	}
}
