// Stands in for the GOG Galaxy SDK's listener types: the base classes the game's listeners derive from, and GalaxyID.
using System;

namespace Galaxy.Api
{
    public class GalaxyID
    {
        public ulong RealID;

        public override string ToString()
        {
            return RealID.ToString();
        }
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener : IDisposable
    {
        public enum FailureReason
        {
        }

        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);

        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);

        /// <summary>
        /// The stand-in holds nothing for a listener, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class GlobalUserStatsAndAchievementsRetrieveListener : IUserStatsAndAchievementsRetrieveListener
    {
    }
}
