/*
 * Serializable link of a particle system to a camera velocity multiplier.
 */
using UnityEngine;

[System.Serializable]
public struct InheritCameraVelocityPTFXData
{
    public ParticleSystem PTFX;
    public float CameraVelocityMultiplier;
}
