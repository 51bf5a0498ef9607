/*
 * Builds a 300x170 card for one equipped weapon, with a category header, glow, weapon image,
 * localized name and a row of rank icons. The three SetWeapon overloads read the destroyer, melee
 * or auxiliary table, set the header, image and glow colour, and then share SetWeaponPrivate for
 * the rank and name. BasePosition keeps the layout position so ReEnter can reset the card before
 * replaying its entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class WeaponPanelOption
{
	public const float WeaponPanelWidth = 300f;

	public const float WeaponPanelHeight = 170f;

	/// <summary>
	/// Layout position given to the constructor; ReEnter returns the card here before each entry.
	/// </summary>
	public Vector2 BasePosition { get; set; }

	private MenuBase MenuBase { get; set; }

	public PanelOption PanelOption { get; set; }

	public WeaponData WeaponData { get; set; }

	private UIText HeaderText { get; set; }

	private UIImage WeaponImage { get; set; }

	private UIImage GlowImage { get; set; }

	private List<RankIcon> RankIconList { get; set; }

	private UISystem UISystem => MenuBase.UISystem;

	private CurrentGameData CurrentGameData => UISystem.Stage.CurrentGameData;

	private XMLReader XMLReader => MenuBase.XMLReader;

	public WeaponPanelOption(MenuBase menuBase, MenuPanel parentPanel, Vector2 pos, float exitAngle, Function pressedFunction)
	{
		MenuBase = menuBase;
		BasePosition = pos;
		Vector2 anchor = new Vector2(0.5f, 0.5f);
		float textX = 0f;
		PanelOption = menuBase.CreatePanelOption("", parentPanel.transform, Vector2.zero, new Vector2(300f, 170f), pressedFunction);
		PanelOption.Text.SetPosition(new Vector2(textX, -30f));
		PanelOption.Text.TextMesh.alignment = TextAlignmentOptions.Midline;
		switch (menuBase.UISystem.Stage.CurrentGameData.LanguageCurrent)
		{
		case LanguageType.Russian:
		case LanguageType.Polish:
		case LanguageType.Ukrainian:
		case LanguageType.BrazilianPortuguese:
			PanelOption.Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
			break;
		}
		HeaderText = UISystem.CreateText("", PanelOption.transform, new Vector2(textX, 97f), anchor, TextColourType.Red);
		HeaderText.SetFontSize(FontSizeType.Small);
		HeaderText.TextMesh.fontStyle = FontStyles.UpperCase;
		PanelOption.AddElement(HeaderText);
		PanelOption.SetExitDirFromAngle(exitAngle);
		Vector2 position = new Vector2(0f, 28f);
		// The glow is created before the weapon image at the same position, so it draws behind the
		// weapon.
		GlowImage = UISystem.CreateUIElement(UISystem.GlowObj, PanelOption.transform, position, anchor).GetComponent<UIImage>();
		GlowImage.SetSize(new Vector2(270f, 100f));
		WeaponImage = UISystem.CreateUISprite(null, PanelOption.transform, position, anchor);
		WeaponImage.SetSize(new Vector2(256f, 256f));
		PanelOption.AddElement(WeaponImage);
		PanelOption.SetPosition(pos);
		PanelOption.Text.transform.SetAsLastSibling();
		float rankY = -58f;
		UIText uIText = UISystem.CreateText("LABEL_Rank", PanelOption.transform, new Vector2(-32f, rankY), anchor, TextColourType.Red);
		uIText.TextMesh.alignment = TextAlignmentOptions.MidlineRight;
		uIText.SetFontSize(FontSizeType.Small);
		RankIconList = new List<RankIcon>();
		int rankIconTotal = CurrentGameData.MaxUpgradeLevel + 1;
		float rankIconSpacing = 20f;
		// Builds one icon per rank from 0 to MaxUpgradeLevel, ending at x = 55 whatever the count.
		// For example, MaxUpgradeLevel 4 gives 5 icons, a start of -80 and positions -25 to 55, in
		// steps of 20. The row grows leftward towards the right-aligned rank label at -32.
		float rankIconStartX = (float)rankIconTotal * rankIconSpacing * -1f + rankIconSpacing;
		for (int i = 0; i < rankIconTotal; i++)
		{
			Vector2 rankIconPos = new Vector2(55f + rankIconStartX + (float)i * rankIconSpacing, rankY);
			RankIcon component = UISystem.CreateUIElement(UISystem.Stage.ReferenceHolder.RankIconObj, PanelOption.transform, rankIconPos, anchor).GetComponent<RankIcon>();
			RankIconList.Add(component);
		}
	}

	public void ReEnter()
	{
		PanelOption.SetPosition(BasePosition);
		PanelOption.Enter(0.2f, 600f);
	}

	/// <summary>
	/// An icon is shown up to the weapon's current maximum rank and lit up to the given rank, both
	/// inclusive. For example, rank 2 with a maximum of 3 shows icons 0–3, lights 0–2 and hides
	/// icon 4, so rank 0 still lights one icon.
	/// </summary>
	private void SetRank(int rank)
	{
		for (int i = 0; i < RankIconList.Count; i++)
		{
			if (i <= WeaponData.RankMaxCurrent(CurrentGameData))
			{
				RankIconList[i].IsVisible = true;
			}
			else
			{
				RankIconList[i].IsVisible = false;
			}
			if (i <= rank)
			{
				RankIconList[i].Activate(true);
			}
			else
			{
				RankIconList[i].Activate(false);
			}
		}
	}

	/// <summary>
	/// The game object is renamed after the localized header.
	/// </summary>
	public void SetWeapon(DestroyerType destroyerType)
	{
		string text = XMLReader.GetText("WEAPON_Destroyer");
		HeaderText.TextMesh.text = text;
		WeaponData = CurrentGameData.DestroyerWeapons[destroyerType];
		PanelOption.gameObject.name = text;
		WeaponImage.SetupWeapon(destroyerType);
		GlowImage.Image.color = WeaponData.BaseData.BackgroundGlowColour;
		SetWeaponPrivate();
	}

	public void SetWeapon(MeleeType meleeType)
	{
		string text = XMLReader.GetText("WEAPON_Melee");
		HeaderText.TextMesh.text = text;
		WeaponData = CurrentGameData.MeleeWeapons[meleeType];
		PanelOption.gameObject.name = text;
		WeaponImage.SetupWeapon(meleeType);
		GlowImage.Image.color = WeaponData.BaseData.BackgroundGlowColour;
		SetWeaponPrivate();
	}

	public void SetWeapon(AuxiliaryType auxiliaryType)
	{
		string text = XMLReader.GetText("WEAPON_Auxiliary");
		HeaderText.TextMesh.text = text;
		WeaponData = CurrentGameData.AuxiliaryWeapons[auxiliaryType];
		PanelOption.gameObject.name = text;
		WeaponImage.SetupWeapon(auxiliaryType);
		GlowImage.Image.color = WeaponData.BaseData.BackgroundGlowColour;
		SetWeaponPrivate();
	}

	/// <summary>
	/// Requires WeaponData to be set first, as each SetWeapon overload does.
	/// </summary>
	private void SetWeaponPrivate()
	{
		SetRank(WeaponData.Rank);
		PanelOption.Text.TextMesh.text = XMLReader.GetText(WeaponData.GetNameCode);
	}
}
