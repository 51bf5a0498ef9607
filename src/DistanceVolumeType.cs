/*
 * Distance-based volume options: updated, custom origin, manual value, or none.
 */
using UnityEngine;

public enum DistanceVolumeType
{
    UpdatesDistanceVolume,
    CustomDistanceOrigin,
    ManualDistanceVolumeValue,
    NoDistanceVolume
}
