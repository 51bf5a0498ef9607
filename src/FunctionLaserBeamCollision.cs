/*
 * Laser collision delegate: returns a float, outputs hit layer and surface normal.
 */
using UnityEngine;

public delegate float FunctionLaserBeamCollision(Vector3 origin, Vector3 dir, float length, float radius, float fadeOutMultiplier, 
    out int hitLayer, out Vector3 surfaceNormal);
