/*
 * Chooses ConstantSpeed or SpeedUp behaviour for a straight line group spawn.
 */
using UnityEngine;

public enum StraightLineGroupSpawnType { ConstantSpeed, SpeedUp }
