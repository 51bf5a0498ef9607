// Stands in for VolumetricFogAndMist's VolumetricFog: the fog component keeps its profile and alphas and draws nothing.
using UnityEngine;

namespace VolumetricFogAndMist
{
    public class VolumetricFog : MonoBehaviour
    {
        public VolumetricFogProfile profile;
        public float alpha;
        public float skyAlpha;
    }
}
