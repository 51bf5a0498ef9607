/*
 * Chooses when something is created: on coming into view, on route entry, or externally.
 */
using UnityEngine;

public enum CreationMethodType
{
    WhenInView,
    OnRouteEntry,
    ControlledExternally
}
