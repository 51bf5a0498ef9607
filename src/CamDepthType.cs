/*
 * Camera depth setting: default, a custom value, or preset close or far.
 */
using UnityEngine;

public enum CamDepthType
{
    Default,
    Custom,
    Close,
    Far
}
