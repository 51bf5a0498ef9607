using UnityEngine;

/// <summary>
/// Defines what is it being rotated by the extrusion object
/// </summary>
public enum ExtrusionObjectRotationType { RouteSpline, VshipPerspective }

/// <summary>
/// Defines how should we test the visibility of this extrusion object?
/// </summary>
public enum VisibilityTestType { Objects, Tags }
