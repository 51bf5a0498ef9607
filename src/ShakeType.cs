/*
 * Chooses between no shake and the standard camera shake, as two values.
 */
using UnityEngine;

[System.Serializable]
public enum ShakeType
{
    None,
    CameraShakeStandard
}
