using UnityEngine;

/// <summary>
/// None is 0, so nodes do not save unless a field is set.
/// </summary>
public enum EventNodeSaveType
{
    None,
    SoftSave,
    HardSave,
    RequiresIDInList //i.e. killed all of a certain bundle of enemies
}
