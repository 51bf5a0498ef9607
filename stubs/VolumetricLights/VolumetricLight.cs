// Stands in for VolumetricLights' VolumetricLight: the light volume component, which draws nothing.
using UnityEngine;

namespace VolumetricLights
{
    public class VolumetricLight : MonoBehaviour
    {
    }
}
