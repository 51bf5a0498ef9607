// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, Image) and CanvasScaler, which keep their values (nothing is drawn).
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public Material material { get; set; }

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		private float m_FillAmount = 1f;

		public Sprite sprite { get; set; }

		/// <summary>How much of the image shows, from 0 to 1.</summary>
		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}

	public class CanvasScaler : MonoBehaviour
	{
		public float matchWidthOrHeight { get; set; }
	}
}
