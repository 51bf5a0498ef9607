/*
 * Flying enemy engine states: off, on, or high speed.
 */
using UnityEngine;

public enum FlyingEnemyEngineMode
{
    Off,
    On,
    HighSpeed
}
