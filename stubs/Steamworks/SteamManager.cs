// Stands in for Steamworks.NET's SteamManager: Steam is not initialised unless a test sets Initialized.

/// <summary>
/// Whether the Steam client was started for this game. False until a test sets it.
/// </summary>
public static class SteamManager
{
    public static bool Initialized { get; set; }
}
