/*
 * Static settings that three methods push into Unity. The VSync flag becomes vSyncCount 1 or 0, a
 * quality index is applied only when it differs from the current level, and FrameRateLimit is
 * turned into Application.targetFrameRate.
 */
using UnityEngine;

public class StaticGameData : MonoBehaviour     //a collection of static data which influences the game which can be accessed everywhere from a script
{
    public static bool UsesKeyboard = true;
    
    public static int VolumeMaster = 10;
    public static int VolumeSFX = 10;
    public static int VolumeMusic = 10;

    public static int GamepadStyle = -1;

    public static bool VSyncOn = true;
    /// <summary>
    /// Index read by UpdateFrameRate; any value other than 0, 1 or 2 leaves
    /// Application.targetFrameRate as it was.
    /// </summary>
    public static int FrameRateLimit = 1;
    public static Vector2Int Resolution;
    
    private const int GraphicsQualityIndex_Low = 0;
    private const int GraphicsQualityIndex_Medium = 1;
    private const int GraphicsQualityIndex_High = 2;

    public static void ApplyVSync()
    {
        if (VSyncOn)
        {
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
        }
    }
    
    public static void UpdateQuality(int targetIndex)
    {        
        // Checking first avoids setting a level that is already active.
        if (QualitySettings.GetQualityLevel() != targetIndex)
        {
            QualitySettings.SetQualityLevel(targetIndex);
        }
    }
    
    public static void UpdateFrameRate()
    {
        switch (FrameRateLimit)
        {
            case 0: // Unlimited
                Application.targetFrameRate = -1;
                break;
        
            case 1: // 60FPS
                Application.targetFrameRate = 60;
                break;
        
            case 2: // 120FPS
                Application.targetFrameRate = 120;
                break;
        }
    }
}
