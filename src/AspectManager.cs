/*
 * Keeps the camera at a 16:9 viewport, adding bars at the top and bottom or at the sides, each
 * time the stage raises RescaleCamera, and passes the viewport size to the stage for its canvas.
 * Before culling, it clears the whole screen to black so the bars stay black.
 */
using UnityEngine;

public class AspectManager : MonoBehaviour
{
	[SerializeField]
	private bool ClearDepth = true;
	[SerializeField]
	private bool ClearColour = true;

	[SerializeField]
	private Camera Cam = null;

	private Stage Stage { get; set; }

	public void Initiate(Stage stage)
	{
		Stage = stage;
		Stage.RescaleCamera += RescaleCamera;
	}

	private void RescaleCamera()
	{
		bool isPortrait = false;
		float targetaspect = (16f / 9f);

		// For example, 1920x1200 gives 1.6 / 1.778 = 0.9, so the branch below sets height 0.9 and
		// y 0.05.
		float aspectRatio = (float)Screen.width / (float)Screen.height / targetaspect;
		Vector2 mult = new Vector2(1f, 1f);

		if (aspectRatio < 1f)
		{
			Rect rect = Cam.rect;
			rect.width = 1f;
			rect.height = aspectRatio;
			rect.x = 0;
			rect.y = (1f - aspectRatio) / 2f;
			mult = new Vector2(rect.width, rect.height);

			Cam.rect = rect;
		}
		else
		{
			float scalewidth = 1f / aspectRatio;

			Rect rect = Cam.rect;
			rect.width = scalewidth;
			rect.height = 1;
			rect.x = (1f - scalewidth) / 2;
			rect.y = 0f;
			Cam.rect = rect;
			mult = new Vector2(rect.width, rect.height);
			isPortrait = true;
		}

		Stage.SetCanvasRatio(isPortrait, mult);
	}

	private void OnPreCull()
	{
		Rect rect = Cam.rect;
		Rect wideRect = new Rect(0, 0, 1, 1);

		// Widens the rect to full screen for the clear so the bar areas are cleared too, then
		// restores the viewport.
		Cam.rect = wideRect;
		GL.Clear(ClearDepth, ClearColour, Color.black);

		Cam.rect = rect;
	}
}
