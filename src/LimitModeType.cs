using UnityEngine;

/// <summary>
/// Explicit values 0, -1 and -2, so a lower value means more quality levels switched off.
/// </summary>
public enum LimitModeType
{
    AlwaysOn = 0,           //Always On
    OffInLowQuality = -1,   //Off in Low Quality
    OffInLowAndMediumQuality = -2 //Off in Medium and Low Quality
}
