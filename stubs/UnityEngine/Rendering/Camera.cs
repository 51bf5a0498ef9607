// Stand-in for the Unity engine: UnityEngine.Camera, which keeps its view and converts points from its transform and view (nothing is drawn).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>The first enabled camera tagged MainCamera in the scene.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.enabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// <summary>The vertical field of view in degrees.</summary>
		public float fieldOfView { get; set; } = 60f;

		/// <summary>Where on the screen the camera draws, from 0 to 1 each way.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Color backgroundColor { get; set; }

		public RenderTexture targetTexture { get; set; }

		/// <summary>The distance from the camera to the plane its rays start from.</summary>
		private const float NearClipPlane = 0.3f;

		private float PixelWidth
		{
			get { return rect.width * Screen.width; }
		}

		private float PixelHeight
		{
			get { return rect.height * Screen.height; }
		}

		/// <summary>Width over height of the part of the screen the camera draws.</summary>
		private float Aspect
		{
			get { return PixelHeight > 0f ? PixelWidth / PixelHeight : 1f; }
		}

		/// <summary>0 to 1 across the view each way; z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
			float halfWidth = halfHeight * Aspect;
			return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		/// <summary>In pixels from the screen's lower left corner; z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(rect.x * Screen.width + viewport.x * PixelWidth, rect.y * Screen.height + viewport.y * PixelHeight, viewport.z);
		}

		/// <summary>The ray from the near plane through the viewport point (its z is not used).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			float halfHeight = System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 local = new Vector3((position.x * 2f - 1f) * halfHeight * Aspect, (position.y * 2f - 1f) * halfHeight, 1f);
			Vector3 direction = transform.rotation * local;
			return new Ray(transform.position + direction * NearClipPlane, direction.normalized);
		}
	}
}
