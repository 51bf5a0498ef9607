/*
 * Holds the settings enums for volumetric lights and a PropertiesChangedEvent delegate that passes
 * the VolumetricLight whose properties changed.
 */
namespace VolumetricLights
{
    public delegate void PropertiesChangedEvent(VolumetricLight volumetricLight);

    public enum ShadowBakeInterval
    {
        OnStart = 0,
        EveryFrame = 1
    }

    public enum ShadowBakeMode
    {
        HalfSphere = 0,
        CubemapOneFacePerFrame,
        CubemapAll6FacesPerFrame
    }

    /// <summary>
    /// Presets step by ten, which leaves UserDefined at zero as the default.
    /// </summary>
    public enum RaymarchPresets
    {
        UserDefined = 0,
        Default = 10,
        Faster = 20,
        EvenFaster = 30,
        LightSpeed = 40
    }

    public enum AttenuationMode
    {
        Simple = 0,
        Quadratic = 1
    }

    public enum BlendMode
    {
        Additive = 0,
        Blend = 1,
        PreMultiply = 2
    }

    public enum ShadowOrientation
    {
        ToCamera = 0,
        FixedDirection = 1
    }
}
