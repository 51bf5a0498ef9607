/*
 * Sends achievement unlocks and resets to the Steam or GOG backend that Persistence's release mode
 * data selects, and only when that data allows unlocking. Initiate must run first: it either adds
 * the Steam component or starts the GOG manager.
 */
using UnityEngine;

public class AchievementManager : MonoBehaviour {

	[SerializeField] private Persistence Persistence;
	[SerializeField] private GogGalaxyManager GOGManager;

	private SteamStatsAndAchievements SteamAchievements { get; set; }

	private ReleaseModeData ReleaseModeData {
		get {
			return Persistence.ReleaseModeData;
		}
	}

	/// <summary>
	/// Formats other than Steam and GOG match no case here or in the later switches, so no backend
	/// is set up and the other calls do nothing.
	/// </summary>
	public void Initiate () {

		switch (ReleaseModeData.GameFormat) {

		case GameFormatType.Steam:
			SteamAchievements = gameObject.AddComponent<SteamStatsAndAchievements> ();
			break;

		case GameFormatType.GOG:
			GOGManager.Initiate (this);
			break;			

		}

	}

	public Stage Stage { get; set; }

	public void NewStage (Stage stage) {

		Stage = stage;

	}

	/// <summary>
	/// Falls back to English when no GOG manager is assigned in the inspector.
	/// </summary>
	public LanguageType GetLanguageTypeFromGoG {
		get {
			if (GOGManager != null) {
				return GOGManager.DetectedLanguage;
			}
			else {
				return LanguageType.English;
			}
		}
	}

	public void UnlockAchievement (AchievementType achievementType) {

		if (ReleaseModeData.CanUnlockAchievements == true) {

			print ("ACHIEVEMENT UNLOCKED: " + achievementType.ToString ());

			switch (ReleaseModeData.GameFormat) {

			case GameFormatType.Steam:
				SteamAchievements.UnlockAchievement (achievementType);
				break;

			case GameFormatType.GOG:
				GOGManager.UnlockAchievement (achievementType, true);
				break;

			}

		}

	}

	public void ClearAllAchievements () {

		if (ReleaseModeData.CanUnlockAchievements == true) {

			switch (ReleaseModeData.GameFormat) {

			case GameFormatType.Steam:
				SteamAchievements.ClearAllAchievements ();
				break;

			case GameFormatType.GOG:
				GOGManager.ClearAllAchievements ();
				break;

			}

		}

	}

}
