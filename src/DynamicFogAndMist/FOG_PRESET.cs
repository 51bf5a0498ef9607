/*
 * Lists the named fog presets as fixed integers, with Custom last at seven.
 */
namespace DynamicFogAndMist
{
    public enum FOG_PRESET
    {
        Clear = 0,
        Mist = 1,
        WindyMist = 2,
        GroundFog = 3,
        Fog = 4,
        HeavyFog = 5,
        SandStorm = 6,
        Custom = 7
    }
}
