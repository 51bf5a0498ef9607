using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    /// <summary>
    /// Values are numbered explicitly so serialized settings keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum CameraMode
    {
        Auto = 0,
        Perspective = 1,
        OrthographicXY = 2,
        OrthographicXZ = 3,
        Unknown = 4
    }

    /// <summary>
    /// Numbered explicitly so saved choices keep their meaning.
    /// </summary>
    public enum LightningBoltQualitySetting
    {
        /// <summary>
        /// Use BoltsToEmitPerSecond
        /// </summary>
        UseScript = 0,

        /// <summary>
        /// Use BoltsToEmitPerSecond and LightningQualitySetting in combination to emit bolts
        /// </summary>
        LimitToQualitySetting = 1
    }

    /// <summary>
    /// The state of a LightningCustomTransform callback
    /// </summary>
    public enum LightningCustomTransformState
    {
        /// <summary>
        /// Bolt has just been created
        /// </summary>
        Started,

        /// <summary>
        /// Configured time has elapsed and now updating
        /// </summary>
        Executing,

        /// <summary>
        /// Bolt has either reached end duration or continual end was called explicitly and the bolt is now done executing
        /// </summary>
        Ended
    };
}
