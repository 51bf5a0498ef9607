/*
 * Axis a projectile part spins around: forward, right or up.
 */
using UnityEngine;

public enum ProjectileSpinAxis
{
    Forward,
    Right,
    Up
}
