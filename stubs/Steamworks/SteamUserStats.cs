// Stands in for Steamworks.NET's SteamUserStats: keeps the achievements set in memory.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> achieved = new HashSet<string>();

        public static bool SetAchievement(string name)
        {
            achieved.Add(name);
            return true;
        }

        public static bool ClearAchievement(string name)
        {
            achieved.Remove(name);
            return true;
        }

        public static bool GetAchievement(string name, out bool isAchieved)
        {
            isAchieved = achieved.Contains(name);
            return true;
        }

        /// <summary>
        /// Would upload the changes; the stand-in keeps them in memory as they are set.
        /// </summary>
        public static bool StoreStats()
        {
            return true;
        }
    }
}
