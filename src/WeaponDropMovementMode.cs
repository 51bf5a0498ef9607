/*
 * Five ways a dropped weapon can move, with Static as the zero default.
 */
using UnityEngine;

public enum WeaponDropMovementMode { Static, StaticWithTimeOut, BurstOut, FloatTowardsPlayer, BurstOutAndFloatTowardsPlayer }
