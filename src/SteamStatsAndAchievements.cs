using System;
using Steamworks;
using UnityEngine;

/// <summary>
/// Steam's achievement backend. Achievements are named on Steam by their AchievementType name, and
/// every change is stored at once. Nothing happens while Steam is not initialised.
/// </summary>
public class SteamStatsAndAchievements : MonoBehaviour
{
    public void UnlockAchievement(AchievementType achievementType)
    {
        if (SteamManager.Initialized)
        {
            SteamUserStats.SetAchievement(achievementType.ToString());
            SteamUserStats.StoreStats();
        }
    }

    public void ClearAllAchievements()
    {
        if (SteamManager.Initialized)
        {
            foreach (AchievementType achievementType in Enum.GetValues(typeof(AchievementType)))
            {
                SteamUserStats.ClearAchievement(achievementType.ToString());
            }
            SteamUserStats.StoreStats();
        }
    }
}
