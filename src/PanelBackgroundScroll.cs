/*
 * Animates a panel background. Two layers scroll their textures while the panel is active. A
 * highlight layer scrolls and pulses while highlighted, and the given text switches between white
 * and red. Initiate must run first, because it gives each image its own material copy, which the
 * scrolling then changes. Each coroutine loops only while its flag is set, so clearing the flag
 * ends it on its next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PanelBackgroundScroll : MonoBehaviour
{
	[SerializeField] private RectTransform BackgroundRect = null;
	[SerializeField] private Image BackgroundImage = null;
	[SerializeField] private RectTransform CloudOverlayRect = null;
	[SerializeField] private Image CloudOverlayImage = null;
	[SerializeField] private RectTransform HighlightRect = null;
    [SerializeField] private Image HighlightImage = null;

	private const float BackgroundFillSizeOffset = -2f;

	protected bool BackgroundIsScrolling
	{
		get{return _BackgroundIsScrolling;}
		set{_BackgroundIsScrolling = value;}
	}
	private bool _BackgroundIsScrolling;

	private bool IsHighlighted
	{ 
		get {return _IsHighlighted;} 
		set {_IsHighlighted = value;} 
	}
	private bool _IsHighlighted;

	private Color HighlightImageColour
	{ 
		get {return _HighlightImageColour;} 
		set {_HighlightImageColour = value;} 
	}
	private Color _HighlightImageColour;

	public void Initiate()
	{
		//clone material instances
		Material material = Instantiate(BackgroundImage.material);
		// Copying the material keeps texture offset changes from affecting other images that share
		// the original.
		BackgroundImage.material = material;

		Material material2 = Instantiate(CloudOverlayImage.material);
		CloudOverlayImage.material = material2;

		if(HighlightImage != null)
		{
			Material material3 = Instantiate(HighlightImage.material);
			HighlightImage.material = material3;

			// The starting colour is kept so the glow can scale its alpha from a fixed base.
			HighlightImageColour = HighlightImage.color;
			HighlightImage.enabled = false;
		}
	}

	public void Activate(bool com)
	{
		// Coroutines start only on a change, so repeated activation does not stack scroll
		// routines.
		if(com != BackgroundIsScrolling)
		{
			BackgroundIsScrolling = com;

			if(com)
			{
				ScrollSprite (BackgroundImage, new Vector2(0.015f, -0.015f));
				ScrollSprite (CloudOverlayImage, new Vector2(0.05f, -0.05f));
			}
		}
	}

	public void Highlight(bool com, UIText uiText)
	{
		// Guarded the same way, so highlighting an already highlighted panel starts no second set
		// of routines.
		if(IsHighlighted != com)
		{
			IsHighlighted = com;
			HighlightImage.enabled = com;

			if(com)
			{
				uiText.SetColour(TextColourType.White, true);
				StartCoroutine(RoutineScrollHighlight());
				StartCoroutine(RoutineHighlightGlow());
			}
			else
			{
				uiText.SetColour(TextColourType.Red, true);
			}
		}
	}

	private IEnumerator RoutineScrollHighlight()
	{
		// Random starting offsets keep separate panels from scrolling in step.
		float offsetX = Random.value;
		float offsetY = Random.value;

		float scrollSpeedX = 0.09f;
		float scrollSpeedY = -0.09f;

		while(IsHighlighted)
		{
			offsetX += scrollSpeedX * Time.unscaledDeltaTime;
			offsetY += scrollSpeedY * Time.unscaledDeltaTime;

			if (offsetX >= 1f) {offsetX--;}
			// Offsets wrap back into the 0 to 1 range as they drift.
			if (offsetY < 0f) {offsetY++;}

			HighlightImage.material.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));

			yield return null;
		}
	}

	private IEnumerator RoutineHighlightGlow()
	{
		float timer = 1f;
		int glowDir = -1;
		float glowDuration = 0.9f;

		while(IsHighlighted)
		{
			// Each half of the pulse takes 0.45 seconds, for a 0.9 second cycle. It starts at full
			// brightness and fades down first.
			timer += (Time.unscaledDeltaTime / (glowDuration*0.5f)) * glowDir;
			timer = Mathf.Clamp (timer, 0f, 1f);

			if (glowDir == 1) 
			{
				if (timer == 1f) 
				{
					glowDir = -1;
				}
			} 
			else if (glowDir == -1 && timer == 0f) 
			{
				glowDir = 1;
			}

			// Alpha swings between 40% and 100% of the stored colour's alpha.
			float alpha = Mathf.Lerp(0.4f, 1f, timer);
			Color col = new Color (HighlightImageColour.r, HighlightImageColour.g, HighlightImageColour.b, HighlightImageColour.a*alpha);

			HighlightImage.color = col;

			yield return null;
		}
	}

	protected void ScrollSprite(Image image, Vector2 speed)
	{
		StartCoroutine(RoutineScrollSprite(image, speed));
	}

	private IEnumerator RoutineScrollSprite(Image image, Vector2 speed)
	{
		float offsetX = Random.value;
		float offsetY = Random.value;

		while(BackgroundIsScrolling)
		{
			offsetX += speed.x * Time.unscaledDeltaTime;
			offsetY += speed.y * Time.unscaledDeltaTime;

			if (offsetX < 0f) {offsetX++;} 
			else if (offsetX >= 1f) {offsetX--;}
			if (offsetY < 0f) {offsetY++;} 
			else if (offsetY >= 1f) {offsetY--;}

			image.material.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));

			yield return null;
		}
	}

	public void SetVisibility(bool com)
	{
		BackgroundImage.enabled = com;
		CloudOverlayImage.enabled = com;

		if(HighlightImage != null)
		{
			// The highlight layer is shown only when the panel is visible and currently
			// highlighted.
			HighlightImage.enabled = com && IsHighlighted;
		}
	}

	public void SetSize(Vector2 size)
	{
		// Background layers are 2 units smaller than the given size in each dimension, so 200 by
		// 50 gives 198 by 48.
		Vector2 scaleSize = new Vector2(size.x + BackgroundFillSizeOffset, size.y + BackgroundFillSizeOffset);

		BackgroundRect.sizeDelta = scaleSize;
		CloudOverlayRect.sizeDelta = scaleSize;

		if(HighlightImage)
		{
			HighlightRect.sizeDelta = scaleSize;
		}
	}
}
