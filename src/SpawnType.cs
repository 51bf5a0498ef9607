/*
 * Lists five spawn styles: Instant, SpawnAnimation, Special, SplinePath and FlyIn.
 */
using UnityEngine;

public enum SpawnType { Instant, SpawnAnimation, Special, SplinePath, FlyIn }
