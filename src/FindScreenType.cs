using UnityEngine;

/// <summary>
/// Off is 0, which fits the state where nothing has been registered.
/// </summary>
public enum FindScreenType
{
    Off, //There are no registered Find Screens - because you haven't opened any rooms in the map
    On //At least one Find Screen is registered - find the nearest one to the parameter vector2 position
}
