// Stands in for VolumetricFogAndMist's VolumetricFogProfile: a fog settings asset that loads and blends its values into a fog.
using UnityEngine;

namespace VolumetricFogAndMist
{
    public class VolumetricFogProfile : Object
    {
        public float alpha;
        public float skyAlpha;

        /// <summary>
        /// Copies this profile's settings into the fog.
        /// </summary>
        public void Load(VolumetricFog fog)
        {
            fog.alpha = alpha;
            fog.skyAlpha = skyAlpha;
        }

        /// <summary>
        /// Sets the fog to the blend of the two profiles at t, from profile1 at 0 to profile2 at 1.
        /// </summary>
        public static void Lerp(VolumetricFogProfile profile1, VolumetricFogProfile profile2, float t, VolumetricFog fog)
        {
            fog.alpha = Mathf.Lerp(profile1.alpha, profile2.alpha, t);
            fog.skyAlpha = Mathf.Lerp(profile1.skyAlpha, profile2.skyAlpha, t);
        }
    }
}
