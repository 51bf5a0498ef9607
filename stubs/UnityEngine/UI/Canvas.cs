// Stand-in for the Unity engine: UnityEngine.Canvas, RectTransform and RectTransformUtility, which keep their layout values (nothing is drawn).
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		/// <summary>Canvas units times this are screen pixels.</summary>
		public float scaleFactor { get; set; } = 1f;
	}

	/// <summary>A transform with a rectangle placed against its parent's: the values are kept as set.</summary>
	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition { get; set; }

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
	}

	public static class RectTransformUtility
	{
		/// <summary>The camera's screen point of the world point; with no camera, the point's x and y.</summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
			{
				return new Vector2(worldPoint.x, worldPoint.y);
			}
			Vector3 screenPoint = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(screenPoint.x, screenPoint.y);
		}
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}
}
