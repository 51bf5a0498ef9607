// Stands in for Steamworks.NET's SteamApps: keeps the game language in memory.
namespace Steamworks
{
    public static class SteamApps
    {
        /// <summary>
        /// The language the stand-in reports, in Steam's lowercase names; a test may set it.
        /// </summary>
        public static string CurrentGameLanguage { get; set; } = "english";

        public static string GetCurrentGameLanguage()
        {
            return CurrentGameLanguage;
        }
    }
}
