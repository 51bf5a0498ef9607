/// <summary>
/// Serializable player settings: a settings version, three volume levels, language choice, and
/// graphics, vsync and frame-rate options.
/// </summary>
[System.Serializable]
public class SettingsData
{
    public int SettingsVersion;
    public int VolumeMaster;
    public int VolumeSFX;
    public int VolumeMusic;

    public LanguageType LanguageType;
    public bool HasChosenLanguage;

    public GraphicsQuality GraphicsQuality;
    public bool VSyncOn;
    public bool ManualTurnOn;
    public int FrameRateLimit;


}
