/*
 * Camera speed presets plus Custom; DefaultSlow is value zero and the default.
 */
using UnityEngine;

public enum CamSpeedType
{
    DefaultSlow, //Slow
    Custom,
    DefaultFast, //Normal
    EscapeVelocity,
    SlightlyFaster,
    TowerRise,
    TurbineRise
}
