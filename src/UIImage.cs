/*
 * Wraps a Unity Image as a UI element with a base colour, ColourDefault, that alpha updates scale
 * by the inherited Alpha. Callers can set the colour outright or animate it over real time. The
 * Setup methods swap the image's material for one taken from a render-texture camera for a weapon,
 * module or special item. Initiate must run first, since it captures the starting colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIImage : UIElement
{
	public Image Image;
	public Color ColourDefault { get; set; }
	private RenderTextureCam RenderTextureCam { get; set; }

	public override void Initiate(UISystem uiSystem)
	{
		base.Initiate(uiSystem);

		// Captures the prefab's colour as the base that UpdateAlpha scales.
		ColourDefault = Image.color;
	}
	protected override void SetVisibilty(bool com)
	{
		Image.enabled = com;
	}

	public void SetupWeapon(DestroyerType destroyerType)
	{
		// Each Setup overload keeps the camera the manager returns for this image and shows that
		// camera's material.
		RenderTextureCam = UISystem.RenderTextureManager.SetupWeapon(destroyerType, this);

		Image.material = RenderTextureCam.RenderTextureCamSettings.RenderTextureMaterial;
	}
	public void SetupWeapon(MeleeType meleeType)
	{
		RenderTextureCam = UISystem.RenderTextureManager.SetupWeapon(meleeType, this);

		Image.material = RenderTextureCam.RenderTextureCamSettings.RenderTextureMaterial;
	}
	public void SetupWeapon(AuxiliaryType auxiliaryType)
	{
		RenderTextureCam = UISystem.RenderTextureManager.SetupWeapon(auxiliaryType, this);

		Image.material = RenderTextureCam.RenderTextureCamSettings.RenderTextureMaterial;
	}
	public void SetupModule(ModuleData moduleData, int id)
	{
		RenderTextureCam = UISystem.RenderTextureManager.SetupModule(moduleData, id, this);

		Image.material = RenderTextureCam.RenderTextureCamSettings.RenderTextureMaterial;
	}
	public void SetupSpecialItem(PooledItemType itemType, int itemID)
	{
		RenderTextureCam = UISystem.RenderTextureManager.SetupSpecialItem(itemType, itemID, this);

		Image.material = RenderTextureCam.RenderTextureCamSettings.RenderTextureMaterial;
	}

	/// <summary>
	/// Overlapping calls are not cancelled, so each running routine writes Image.color every frame
	/// until it finishes.
	/// </summary>
	public void ChangeColour(Color fromColour, Color toColour, float duration)
	{
		StartCoroutine(RoutineChangeColour(fromColour, toColour, duration));
	}

	public void SetColour(Color newColour)
	{
		Image.color = newColour;

		// ChangeColour does not update ColourDefault, so an alpha update after an animation
		// returns to this stored colour.
		ColourDefault = Image.color;
	}

	private IEnumerator RoutineChangeColour(Color fromColour, Color toColour, float duration)
	{
		float timer = 0;

		while (timer < 1f)
		{
			// Progress follows real time, ignoring Time.timeScale: duration 0.5 with a 0.02 s
			// frame advances 0.04, so it takes 25 frames. A zero duration gives an infinite step,
			// which MoveTowards clamps to 1 at once.
			timer = Mathf.MoveTowards(timer,1, Time.unscaledDeltaTime / duration);

			Color newColour = Color.Lerp(fromColour, toColour, timer);
			Image.color = newColour;

			yield return null;
		}
	}

	protected override void UpdateAlpha()
	{
		// Base alpha is multiplied, not replaced: 0.8 with Alpha 0.5 gives 0.4.
		Image.color = new Color(ColourDefault.r, ColourDefault.g, ColourDefault.b, ColourDefault.a * Alpha);
	}
}
