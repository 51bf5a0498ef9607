// Stands in for DigitalRuby.ThunderAndLightning's lightning scripts: they keep their settings and draw nothing when triggered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    /// <summary>
    /// A range from Minimum to Maximum.
    /// </summary>
    [Serializable]
    public struct RangeOfFloats
    {
        public float Minimum;
        public float Maximum;
    }

    /// <summary>
    /// Settings of the light a bolt casts.
    /// </summary>
    [Serializable]
    public class LightningLightParameters
    {
        public Color LightColor;
    }

    public class LightningBoltPrefabScriptBase : MonoBehaviour
    {
        public Camera Camera;

        /// <summary>
        /// When true, bolts come only from Trigger.
        /// </summary>
        public bool ManualMode;

        public RangeOfFloats IntervalRange;
        public RangeOfFloats DurationRange;
        public RangeOfFloats TrunkWidthRange;
        public float GrowthMultiplier;
        public float Forkedness;
        public float ForkLengthMultiplier;
        public Color GlowTintColor;
        public float GlowIntensity;
        public float GlowWidthMultiplier;
        public LightningLightParameters LightParameters = new LightningLightParameters();

        /// <summary>
        /// Would emit a bolt; the stand-in draws nothing.
        /// </summary>
        public void Trigger()
        {
        }
    }

    /// <summary>
    /// A bolt from its own position to Destination.
    /// </summary>
    public class LightningBoltPrefabScript : LightningBoltPrefabScriptBase
    {
        public GameObject Destination;
    }

    /// <summary>
    /// Bolts inside a sphere.
    /// </summary>
    public class LightningBoltShapeSphereScript : LightningBoltPrefabScriptBase
    {
    }

    /// <summary>
    /// A bolt along the points of LightningPath.
    /// </summary>
    public class LightningBoltPathScriptBase : LightningBoltPrefabScriptBase
    {
        public List<GameObject> LightningPath = new List<GameObject>();
    }

    /// <summary>
    /// A bolt along a spline through the points of LightningPath.
    /// </summary>
    public class LightningSplineScript : LightningBoltPathScriptBase
    {
    }
}
