/*
 * Builds a debug menu with three Off/On arrow options for invulnerability, unlimited energy and
 * unlimited boost, plus a back button that opens the pause menu. Each option shows the current
 * value of its static Stage flag when the menu opens. Choosing an entry writes the new value
 * straight back to that flag.
 */
using UnityEngine;

public class MenuDebug : MenuBase
{
	//Methods
	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);

		// The panel gets UnpausePressedPrivate in the slot where the controls menu passes
		// BackButtonPressed, whereas the Back option opens the pause menu.
		BasePanel = CreateMenuPanel( //Base Panel
			UISystem.transform,
			Vector2.zero,
			AnchorMiddle,
			true,
			UnpausePressedPrivate,
			MenuPanelDefaultWidth
			);

		float buttonWidth = 40f;

		//on/off
		MenuOption momInvul = CreateMenuOption("", BasePanel.transform, Vector2.zero, null);
		((momInvul.Text.TextMesh as TMPro.TMP_Text)).text = "Invulnerability";
		// A 40-unit button is enough for the short Off/On labels.
		momInvul.ConvertToArrowOption(buttonWidth, true, false, null, true, 0f);
		BasePanel.AddMenuOptionToPanelAsList(momInvul, 1f);

		MenuOption momUnlimEnergy = CreateMenuOption("", BasePanel.transform, Vector2.zero, null);
		((momUnlimEnergy.Text.TextMesh as TMPro.TMP_Text)).text = "Unlimited Energy";
		momUnlimEnergy.ConvertToArrowOption(buttonWidth, true, false, null, true, 0f);
		BasePanel.AddMenuOptionToPanelAsList(momUnlimEnergy, 1f);

		MenuOption momUnlimBoost = CreateMenuOption("", BasePanel.transform, Vector2.zero, null);
		((momUnlimBoost.Text.TextMesh as TMPro.TMP_Text)).text = "Unlimited Boost";
		momUnlimBoost.ConvertToArrowOption(buttonWidth, true, false, null, true, 0f);
		BasePanel.AddMenuOptionToPanelAsList(momUnlimBoost, 1f);

		// Off is added first in the loop, so index 0 means Off and index 1 means On for all three
		// options, matching the setters' i == 0 checks.
		string[] labels = new string[] { "Off", "On" };

		for (int i = 0; i < 2; i++)
		{
			momInvul      .AddArrowOption(new InnerOptionData(labels[i], FontSizeType.Normal, SetInvulnerability));
			momUnlimEnergy.AddArrowOption(new InnerOptionData(labels[i], FontSizeType.Normal, SetUnlimitedEnergy));
			momUnlimBoost .AddArrowOption(new InnerOptionData(labels[i], FontSizeType.Normal, SetUnlimitedBoost));
		}

		// Shows entry 1 (On) or 0 (Off) to match each flag's current value.
		if (global::Stage.InvulnerabilityOn)
		{
			momInvul.SetOptionArrowCurrent(1, false);
		}
		else
		{
			momInvul.SetOptionArrowCurrent(0, false);
		}

		if (global::Stage.UnlimitedEnergyOn)
		{
			momUnlimEnergy.SetOptionArrowCurrent(1, false);
		}
		else
		{
			momUnlimEnergy.SetOptionArrowCurrent(0, false);
		}

		if (global::Stage.UnlimitedBoostOn)
		{
			momUnlimBoost.SetOptionArrowCurrent(1, false);
		}
		else
		{
			momUnlimBoost.SetOptionArrowCurrent(0, false);
		}

		//Back Button
		BasePanel.AddOptionSpacing(1f);
		BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed), 1f);

		BasePanel.Open(true);
	}

	protected override void BackButtonPressed()
	{
		UISystem.OpenMenu(MenuType.Pause, true);
	}

	/// <summary>
	/// Any index other than 0 turns the flag on.
	/// </summary>
	private void SetInvulnerability(int i)
	{
		if (i == 0) //off
		{
			global::Stage.InvulnerabilityOn = false;
		}
		else  //on
		{
			global::Stage.InvulnerabilityOn = true;
		}
	}

	private void SetUnlimitedEnergy(int i)
	{
		if (i == 0) //off
		{
			global::Stage.UnlimitedEnergyOn = false;
		}
		else  //on
		{
			global::Stage.UnlimitedEnergyOn = true;
		}
	}

	private void SetUnlimitedBoost(int i)
	{
		if (i == 0) //off
		{
			global::Stage.UnlimitedBoostOn = false;
		}
		else  //on
		{
			global::Stage.UnlimitedBoostOn = true;
		}
	}
}
