/*
 * Each frame, reads keyboard keys and applies debug cheats: granting weapons and modules, setting
 * weapon ranks, toggling the HUD, player visibility, invulnerability, unlimited energy and boost,
 * powering up, changing blood metal, and switching the text language. The component only runs in
 * debug, non-console builds. Most cheats need a RunnerStage reference, and the UI and sound come
 * from RunnerStage when it is set, otherwise from Stage. Every action reports itself through
 * ShowDebugText, which keeps one pop-up and restarts one timed fade routine.
 */
using Rewired;
using System.Collections;
using UnityEngine;

// -------------------------------------------------------------------------------------
// DebugController.cs
//
// Handles debug input.
// -------------------------------------------------------------------------------------

public class DebugController : MonoBehaviour
{
	#region Constants
	private const float DistanceMoveSpeed = 5f;
	/// <summary>
	/// Used by name in StopCoroutine and StartCoroutine, so it must match the RoutineShowText
	/// method name exactly, or the stop call finds nothing to stop.
	/// </summary>
	private const string ROUTINE_SHOW_TEXT = "RoutineShowText";
	#endregion

	#region Exposed Variables
	/// <summary>
	/// Can be null; when it is set, it supplies the UISystem, and most cheat keys check it before
	/// running.
	/// </summary>
	[SerializeField] private RunnerStage RunnerStage = null;
	/// <summary>
	/// Awake and Update read debug flags from this directly, with no null check, so it must be
	/// assigned.
	/// </summary>
	[SerializeField] private Stage Stage = null;
	#endregion

	#region Properties
	/// <summary>
	/// CurrentGameData and SoundPlayer both go through UISystem.Stage, so they follow the same
	/// RunnerStage-first choice.
	/// </summary>
	private CurrentGameData CurrentGameData { get { return UISystem.Stage.CurrentGameData; } }
	private UISystem UISystem
	{
		get
		{
			// RunnerStage wins when both are assigned; Stage is used only when RunnerStage is
			// null.
			return RunnerStage != null ? RunnerStage.UISystem : Stage.UISystem;
		}
	}

	private SoundPlayer SoundPlayer { get { return UISystem.Stage.SoundPlayer; } }
	private float DistanceAlongPath { get; set; }
	private UIText PopUpText { get; set; }
	#endregion

	#region Fields
	/// <summary>
	/// Static, so every DebugController shares it; it is only read in Update, where it gates the
	/// keypad language keys.
	/// </summary>
	private static bool CanChangeLanguages;
	#endregion

	#region Frame Update
	///<summary>
	///Called when the script instance is being loaded.
	///</summary>
	private void Awake()
	{
		// Disabling the component here stops Update from running, so no key is checked outside
		// debug, non-console builds.
		if (Stage.IsDebug && !UISystem.Stage.ReleaseModeData.IsConsole)
			enabled = true;
		else
			enabled = false;
	}

	///<summary>
	///Called every frame, if the MonoBehaviour is enabled.
	///</summary>
	private void Update()
	{
		// Add all weapons.
		if (Input.GetKeyDown(KeyCode.Alpha5) && RunnerStage)
		{
			RunnerStage.CurrentGameData.AddAllWeapons();
			RunnerStage.CurrentGameData.AddAllModules();

			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UISelectSound1);
			ShowDebugText("Added All Weapons");
		}

		// Extra debug features.
		if (Stage.HasExtraDebugFeatures)
		{
			// Player Visibility.
			if (Input.GetKeyDown(KeyCode.I) && RunnerStage)
			{
				SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);
				RunnerStage.Player.IsVisible = !RunnerStage.Player.IsVisible;

				if (RunnerStage.Player.IsVisible)
					ShowDebugText("Player Visible");

				else
					ShowDebugText("Player Invisible");
			}

			// HUD On/Off.
			if (Input.GetKeyDown(KeyCode.H))
			{
				Stage.HUDOn = !Stage.HUDOn;
				SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);

				// Only a RunnerStage has a player HUD to refresh; on other stages only the HUD
				// flag changes.
				if (RunnerStage)
					UISystem.Stage.PlayerHUD.UpdateHUDOnDebug();

				if (Stage.HUDOn)
					ShowDebugText("HUD On");

				else
					ShowDebugText("HUD Off");
			}
		}

		// Rank Weapons.
		int rank = -1;

		// Each check overwrites the last, so if several number keys go down in the same frame, the
		// highest wins: 1 and 3 together give rank 2. A rank of -1 means no rank key was pressed.
		if (Input.GetKeyDown(KeyCode.Alpha1) && RunnerStage)
			rank = 0;

		if (Input.GetKeyDown(KeyCode.Alpha2) && RunnerStage)
			rank = 1;

		if (Input.GetKeyDown(KeyCode.Alpha3) && RunnerStage)
			rank = 2;

		if (Input.GetKeyDown(KeyCode.Alpha4) && RunnerStage)
			rank = 3;

		if (rank >= 0)
		{
			// Ranks are zero-based and shown one-based: Alpha3 gives rank 2, which is shown as
			// "Rank 3".
			ShowDebugText("Weapons set to Rank " + (rank + 1).ToString());
			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);

			// Set Weapons.
			CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].Rank = rank;
			CurrentGameData.MeleeWeapons[CurrentGameData.EquippedMelee].Rank = rank;
			CurrentGameData.AuxiliaryWeapons[CurrentGameData.EquippedAuxiliary].Rank = rank;

			// If it's the souleater' we only pass through if the rank is max (3).
			if (CurrentGameData.EquippedDestroyer == DestroyerType.SoulEater)
			{
				// Here SoulEater only ever gets rank 0 or 1: it is reset to 0 and raised to 1 only
				// when rank is 3 (Alpha4).
				CurrentGameData.DestroyerWeapons[DestroyerType.SoulEater].Rank = 0;

				if (rank == 3)
					CurrentGameData.DestroyerWeapons[DestroyerType.SoulEater].Rank = 1;
			}

			// Update Player's Weapons.
			RunnerStage.Player.WeaponManager.DestroyerAction.SetRank(CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].Rank);
			// The actions read the stored ranks back rather than using rank, so the SoulEater
			// override reaches the player.
			RunnerStage.Player.WeaponManager.MeleeAction.SetRank(CurrentGameData.MeleeWeapons[CurrentGameData.EquippedMelee].Rank);
			RunnerStage.Player.WeaponManager.AuxiliaryAction.SetRank(CurrentGameData.AuxiliaryWeapons[CurrentGameData.EquippedAuxiliary].Rank);

			// Then update the overall.
			RunnerStage.Player.WeaponManager.UpdateOverallWeaponLevel();
		}

		// Toggle invulnerability.
		if (Input.GetKeyDown(KeyCode.Alpha0) && RunnerStage)
		{
			Stage.InvulnerabilityOn = !Stage.InvulnerabilityOn;
			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);

			if (Stage.InvulnerabilityOn)
				ShowDebugText("Invincibility On");

			else
				ShowDebugText("Invincibility Off");
		}

		// Power Up.
		if (Input.GetKeyDown(KeyCode.Alpha7) && RunnerStage && Stage.CanUpdate && RunnerStage.CurrentGameData.IsPoweredUp == false)
		{
			// The IsPoweredUp and CanUpdate checks stop this from running while already powered up
			// or while the stage is not updating.
			RunnerStage.Player.PowerUp();

			ShowDebugText("Powered Up");
			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);
		}

		// Toggle unlimited energy.
		if (Input.GetKeyDown(KeyCode.Alpha8) && RunnerStage)
		{
			Stage.UnlimitedEnergyOn = !Stage.UnlimitedEnergyOn;
			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);

			if (Stage.UnlimitedEnergyOn)
				ShowDebugText("Unlimited Energy On");

			else
				ShowDebugText("Unlimited Energy Off");
		}

		// Toggle unlimited boost.
		if (Input.GetKeyDown(KeyCode.Alpha9) && RunnerStage)
		{
			Stage.UnlimitedBoostOn = !Stage.UnlimitedBoostOn;
			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);

			if (Stage.UnlimitedBoostOn)
				ShowDebugText("Unlimited Boost On");

			else
				ShowDebugText("Unlimited Boost Off");
		}

		// Gain 10 BLOD.
		if (Input.GetKeyDown(KeyCode.Equals) && RunnerStage)
		{
			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);
			// Equals adds 10 blood metal and one BloodOfValfaris; Minus does the opposite with
			// 1000 and one.
			CurrentGameData.GainBloodMetalWithoutThreatIncrease(10);
			CurrentGameData.BloodOfValfaris++;
		}

		// Reduce 1000 BLOD.
		if (Input.GetKeyDown(KeyCode.Minus) && RunnerStage)
		{
			SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIArrowSound);
			CurrentGameData.AddToBloodMetalValue(-1000, false, true);
			CurrentGameData.BloodOfValfaris--;
		}

		// If we can change the language.
		if (CanChangeLanguages)
		{
			// English.
			if (Input.GetKeyDown(KeyCode.Keypad0))
				SetLanguage(LanguageType.English);

			// German.
			if (Input.GetKeyDown(KeyCode.Keypad1))
				SetLanguage(LanguageType.German);

			// Spanish.
			if (Input.GetKeyDown(KeyCode.Keypad2))
				SetLanguage(LanguageType.Spanish);

			// French.
			if (Input.GetKeyDown(KeyCode.Keypad3))
				SetLanguage(LanguageType.French);

			// Italian.
			if (Input.GetKeyDown(KeyCode.Keypad4))
				SetLanguage(LanguageType.Italian);

			// Japanese.
			if (Input.GetKeyDown(KeyCode.Keypad5))
				SetLanguage(LanguageType.Japanese);

			// Polish.
			if (Input.GetKeyDown(KeyCode.Keypad6))
				SetLanguage(LanguageType.Polish);

			// Portuguese.
			if (Input.GetKeyDown(KeyCode.Keypad7))
				SetLanguage(LanguageType.Portuguese);

			// Brazilian Portuguese.
			if (Input.GetKeyDown(KeyCode.Keypad8))
				SetLanguage(LanguageType.BrazilianPortuguese);

			// Russian.
			if (Input.GetKeyDown(KeyCode.Keypad9))
				SetLanguage(LanguageType.Russian);

			// Ukrainian.
			if (Input.GetKeyDown(KeyCode.KeypadDivide))
				SetLanguage(LanguageType.Ukrainian);

			// Simplified Chinese.
			if (Input.GetKeyDown(KeyCode.KeypadMultiply))
				SetLanguage(LanguageType.SimplifiedChinese);

			// Traditional Chinese.
			if (Input.GetKeyDown(KeyCode.KeypadMinus))
				SetLanguage(LanguageType.TraditionalChinese);
		}
	}

	///<summary>
	///Utility method to set the language.
	///</summary>
	private void SetLanguage(LanguageType languageType)
	{
		// Set the language.
		if (Stage)
			Stage.XMLReader.SetLanguage(languageType);

		else if (RunnerStage)
			RunnerStage.XMLReader.SetLanguage(languageType);

		// Show debug
		ShowDebugText("Language Set: " + languageType.ToString());
	}

	///<summary>
	///Shows debug text.
	///</summary>
	private void ShowDebugText(string str)
	{
		// Destroy any old text.
		if (PopUpText != null)
		{
			// Destroying the old text first keeps at most one debug pop-up on screen.
			Destroy(PopUpText.gameObject);
			PopUpText = null;
		}

		// Create the pop up display for debug purpsoses.
		PopUpText = UISystem.CreateText(null, UISystem.transform, new Vector2(0f, 100f), new Vector2(0.5f, 0f), TextColourType.Red);
		PopUpText.name = "Debug Pop Up Text";
		PopUpText.TextMesh.text = str;

		// Stop routine, start routine.
		StopCoroutine(ROUTINE_SHOW_TEXT);
		// Restarting by name resets the 1.2-second wait, so a new message gets its full display
		// time and an older routine does not fade it early.
		StartCoroutine(ROUTINE_SHOW_TEXT, str);
	}

	///<summary>
	///CoRoutine which shows text.
	///</summary>
	private IEnumerator RoutineShowText(string str)
	{
		// Real-time waiting ignores Time.timeScale, so the text still fades while the game is
		// paused.
		yield return new WaitForSecondsRealtime(1.2f);
		PopUpText.Fade(0f, 0.2f);
	}
	#endregion
}
