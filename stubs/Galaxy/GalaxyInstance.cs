// Stands in for the GOG Galaxy SDK's GalaxyInstance: keeps what it is told in memory; the user is not signed in unless a test signs it in.
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class InitParams
    {
        public string ClientID;
        public string ClientSecret;

        public InitParams(string clientID, string clientSecret)
        {
            ClientID = clientID;
            ClientSecret = clientSecret;
        }
    }

    public class ShutdownParams
    {
        public bool PreserveStaticObjects;

        public ShutdownParams(bool preserveStaticObjects)
        {
            PreserveStaticObjects = preserveStaticObjects;
        }
    }

    public static class GalaxyInstance
    {
        /// <summary>
        /// What the SDK throws when a call fails; the stand-in's stats calls throw it while the user is not signed in.
        /// </summary>
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        private static readonly IUser user = new IUser();
        private static readonly IStats stats = new IStats();
        private static readonly IApps apps = new IApps();

        /// <summary>
        /// Would start the SDK; the stand-in holds no session to start or end.
        /// </summary>
        public static void Init(InitParams initParams)
        {
        }

        public static void Shutdown(bool unloadModule)
        {
        }

        public static void ShutdownEx(ShutdownParams shutdownParams)
        {
        }

        /// <summary>
        /// Would deliver the service's pending callbacks; the stand-in has none.
        /// </summary>
        public static void ProcessData()
        {
        }

        public static IUser User()
        {
            return user;
        }

        public static IStats Stats()
        {
            return stats;
        }

        public static IApps Apps()
        {
            return apps;
        }
    }

    public class IUser
    {
        /// <summary>
        /// Whether the user is signed in. False until a test sets it; SignInGalaxy doesn't set it.
        /// </summary>
        public bool IsSignedIn { get; set; }

        public void SignInGalaxy()
        {
        }

        public bool SignedIn()
        {
            return IsSignedIn;
        }
    }

    public class IApps
    {
        /// <summary>
        /// The language the stand-in reports, in the service's lowercase names; a test may set it.
        /// </summary>
        public string CurrentGameLanguage { get; set; } = "english";

        public string GetCurrentGameLanguage()
        {
            return CurrentGameLanguage;
        }
    }

    /// <summary>
    /// Keeps the unlocked achievements, by API name, with their unlock time in seconds since 1970.
    /// Each call throws GalaxyInstance.Error while the user is not signed in.
    /// </summary>
    public class IStats
    {
        private readonly Dictionary<string, uint> unlockTimes = new Dictionary<string, uint>();

        /// <summary>
        /// Display names by API name; an achievement not in here has an empty name.
        /// </summary>
        public Dictionary<string, string> AchievementDisplayNames { get; } = new Dictionary<string, string>();

        public void RequestUserStatsAndAchievements()
        {
            RequireSignIn();
        }

        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            RequireSignIn();
            unlocked = unlockTimes.TryGetValue(name, out unlockTime);
        }

        public void SetAchievement(string name)
        {
            RequireSignIn();
            unlockTimes[name] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public void ClearAchievement(string name)
        {
            RequireSignIn();
            unlockTimes.Remove(name);
        }

        public void StoreStatsAndAchievements()
        {
            RequireSignIn();
        }

        public string GetAchievementDisplayName(string name)
        {
            RequireSignIn();
            string displayName;
            return AchievementDisplayNames.TryGetValue(name, out displayName) ? displayName : "";
        }

        private static void RequireSignIn()
        {
            if (!GalaxyInstance.User().SignedIn())
                throw new GalaxyInstance.Error("the user is not signed in");
        }
    }
}
