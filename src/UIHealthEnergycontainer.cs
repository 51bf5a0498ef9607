/*
 * A HUD container showing health pips, an energy bar and a pulsing power-up glow. Setup stores the
 * HUD and computes the container's width without pips. UpdateHealth enables one pip per point up
 * to the adjusted maximum. It spawns or reuses temporary pips for any excess and widens the
 * container to fit. Update runs only while the glow is on, ping-ponging its material alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIHealthEnergyContainer : UIElement
{
	[SerializeField] private Image[] HealthBlipArray =null;
	[SerializeField] private Image[] HealthBlipBackgroundArray=null;
	[SerializeField] private RectTransform ContainerSpriteRect=null;
	[SerializeField] public ProgressBar EnergyBar =null;
	[SerializeField] private GameObject BarSegmentObj=null;
	public GameObject TemporaryHealthBlipObj=null;
	[SerializeField] private Image PowerUpGlowImage=null;

	private const float PowerUpGlowDuration = 0.5f;
	private const float PowerUpGlowAlphaMin = 0.15f;
	private const float PowerUpGlowAlphaMax = 0.65f;
	private const float HealthPipY = -38f;
	[SerializeField] private float PipSpacingX = 60f;
	private const float EnergyBarScaleBase = 250f;
	private const float TemporaryPipOffsetX = 108f;
	private const float TemporaryPipSpacingX = 38f;

	private Material PowerUpGlowMaterial
	{ 
		get {return _PowerUpGlowMaterial;} 
		set {_PowerUpGlowMaterial = value;} 
	}
	private Material _PowerUpGlowMaterial;

	private float PowerUpGlowAlphaValue
	{
		get{return _PowerUpGlowAlphaValue;}
		set{_PowerUpGlowAlphaValue = value;}
	}
	private float _PowerUpGlowAlphaValue;

	private int PowerUpGlowAlphaDir
	{
		get{return _PowerUpGlowAlphaDir;}
		set{_PowerUpGlowAlphaDir = value;}
	}
	private int _PowerUpGlowAlphaDir;

	private bool PowerUpGlowOn
	{
		get { return _PowerUpGlowOn; }
		set { _PowerUpGlowOn = value; }
	}
	private bool _PowerUpGlowOn;

	public RunnerStage RunnerStage
	{
		get{return _RunnerStage;}
		set{_RunnerStage = value;}
	}
	private RunnerStage _RunnerStage;

	private PlayerHUDBase PlayerHUD
	{ 
		get {return _PlayerHUD;} 
		set {_PlayerHUD = value;} 
	}
	private PlayerHUDBase _PlayerHUD;

	private CurrentGameData CurrentGameData
	{
		get{ return RunnerStage.CurrentGameData;}
	}

	private float ContainerWidthDefault
	{ 
		get {return _ContainerWidthDefault;} 
		set {_ContainerWidthDefault = value;} 
	}
	private float _ContainerWidthDefault;

	private float PixelsPerEnergy
	{
		get{return _PixelsPerEnergy;}
		set{_PixelsPerEnergy = value;}
	}
	private float _PixelsPerEnergy;

	private List<UIImage> TemporaryHealthBlipList
	{ 
		get {return _TemporaryHealthBlipList;} 
		set {_TemporaryHealthBlipList = value;} 
	}
	private List<UIImage> _TemporaryHealthBlipList;

	public override void Initiate(UISystem uiSystem)
	{
		base.Initiate (uiSystem);

		PowerUpGlowAlphaDir = 1;

		// A material copy, so the alpha and colour set here do not affect other users of the
		// original.
		PowerUpGlowMaterial = Instantiate(PowerUpGlowImage.material);
		PowerUpGlowImage.material = PowerUpGlowMaterial;
		PowerUpGlowImage.enabled = false;

		RunnerStage = uiSystem.Stage.GetComponent<RunnerStage> ();

		TemporaryHealthBlipList = new List<UIImage>();

		// Each point of energy limit becomes 0.2 units of bar width, so a limit of 1000 gives a
		// 200-unit bar.
		PixelsPerEnergy = 0.2f;

		if(EnergyBar) 
		{
			EnergyBar.Initiate(UISystem);
			EnergyBar.Initiate(EnergyBarScaleBase, false);
		}

		// Moves the bar container to the end of its siblings, so it draws on top of them.
		if(EnergyBar) {EnergyBar.BarContainer.transform.SetAsLastSibling();}

		// Update stays off until the power-up glow is activated.
		base.enabled = false;

		// If the game is already powered up when the HUD appears, the glow starts at once in the
		// equipped weapon's colour.
		if(CurrentGameData.IsPoweredUp)
		{
			WeaponBaseData powerUpWeapon = CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].BaseData;
			ActivatePowerUpGlow(powerUpWeapon);
		}
	}

	public void Setup(PlayerHUDBase playerHUD, bool isTherionHealthBar)
	{
		PlayerHUD = playerHUD;

		int pipsToSubtract = 4;
		if(isTherionHealthBar) {pipsToSubtract = 5;}
		// With PipSpacingX at 60, this is the sprite width minus 240, or minus 300 for the
		// five-pip variant. UpdateHealth adds the pip width back.
		ContainerWidthDefault = ContainerSpriteRect.sizeDelta.x - (pipsToSubtract * PipSpacingX);
	}

	public void UpdateHealth(int hp)
	{
		int overflow = 0;
		// The loop below caps hp at this maximum and counts the excess. For example, hp 6 against
		// a maximum of 4 leaves hp at 4 and overflow at 2.
		int maxHP = PlayerHUD.GetBaseHPAdjusted;
		//if overfilling, create more images
		while (hp > maxHP)
		{
			hp--;
			overflow++;
		}

		for (int i = 0; i < HealthBlipArray.Length; i++)
		{
			if (i < hp)
			{
				HealthBlipArray[i].enabled = true;
                HealthBlipBackgroundArray[i].enabled = true;
            } else
			{
				HealthBlipArray[i].enabled = false;
                HealthBlipBackgroundArray[i].enabled = false;
            }
		}

		// Temporary pips start after the regular pips. With a maximum of 4, spacing 60 and
		// overflow 2, they sit at x 348 and 386, and the container grows to its default width plus
		// 316.
		float temporaryPipStartX = maxHP * PipSpacingX;
		for (int i = 0; i < overflow; i++)
		{
			Vector2 pipPos = new Vector2(TemporaryPipOffsetX + temporaryPipStartX + (i * TemporaryPipSpacingX), HealthPipY);

			// Existing temporary pips are reused by moving them; only the missing ones are
			// created.
			if(i+1 > TemporaryHealthBlipList.Count)
			{
				UIImage temporaryHealthBlip = UISystem.CreateUIElement(TemporaryHealthBlipObj, transform, pipPos, new Vector2(0f, 1f)).GetComponent<UIImage>();
				TemporaryHealthBlipList.Add(temporaryHealthBlip);
			}
			else
			{
				TemporaryHealthBlipList[i].SetPosition(pipPos);
			}
		}

		float barWidth = temporaryPipStartX + (overflow * TemporaryPipSpacingX);
		float newEnergyBarWidth = ContainerWidthDefault + barWidth;

		ContainerSpriteRect.sizeDelta = new Vector2(newEnergyBarWidth, ContainerSpriteRect.sizeDelta.y);

		// Pips beyond the current overflow are removed and destroyed from the end, so dropping
		// back to the maximum clears them all.
		while(TemporaryHealthBlipList.Count > overflow)
		{
			UIImage blip = TemporaryHealthBlipList[TemporaryHealthBlipList.Count-1];

			TemporaryHealthBlipList.RemoveAt(TemporaryHealthBlipList.Count-1);

			Destroy(blip.gameObject);
		}
	}

	public void UpdateEnergyBar(int energyLimit)
	{
		float newWidth = energyLimit * PixelsPerEnergy;

		EnergyBar.GrowBarInstant(newWidth);
	}

	public void ActivatePowerUpGlow(WeaponBaseData weaponBaseData)
	{
		// Guarded so a repeat call does not restart the pulse; changing the colour alone goes
		// through SetPowerUpGlowColour.
		if(!PowerUpGlowOn)
		{
			PowerUpGlowOn = true;

			PowerUpGlowImage.enabled = true;
			enabled = true;
			PowerUpGlowAlphaValue = 0f;
			PowerUpGlowAlphaDir = 1;
			PowerUpGlowMaterial.SetFloat("_Alpha", 0f);
			SetPowerUpGlowColour(weaponBaseData);
		}
	}

	public void SetPowerUpGlowColour(WeaponBaseData weaponBaseData)
	{
		PowerUpGlowMaterial.SetColor("_Color", weaponBaseData.DestroyerPowerUpColour);
	}

	public void DeactivatePowerUpGlow()
	{
		if(PowerUpGlowOn)
		{
			PowerUpGlowOn = false;
			enabled = false;
			PowerUpGlowImage.enabled = false;
		}
	}

	private void Update()
	{
		//pip flash
		if (PowerUpGlowAlphaDir == 1)
		{
			// The value moves between 0 and 1 over 0.5 seconds each way of unscaled time,
			// reversing at each end. It is then mapped to a material alpha between 0.15 and 0.65.
			PowerUpGlowAlphaValue = Mathf.MoveTowards (PowerUpGlowAlphaValue, 1f, Time.unscaledDeltaTime / PowerUpGlowDuration);

			if (Mathf.Approximately (PowerUpGlowAlphaValue, 1f)) {
				PowerUpGlowAlphaDir = -1;
			}

		} else
		{
			PowerUpGlowAlphaValue = Mathf.MoveTowards (PowerUpGlowAlphaValue, 0f, Time.unscaledDeltaTime / PowerUpGlowDuration);

			if (Mathf.Approximately (PowerUpGlowAlphaValue, 0f)) {
				PowerUpGlowAlphaDir = 1;
			}
		}

		PowerUpGlowMaterial.SetFloat("_Alpha", Mathf.Lerp(PowerUpGlowAlphaMin, PowerUpGlowAlphaMax, PowerUpGlowAlphaValue));
	}
}
