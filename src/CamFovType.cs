/*
 * Camera field of view is either the default or a custom value.
 */
using UnityEngine;

public enum CamFovType
{
    Default,
    Custom
}
