/*
 * Pairs a ShockWave with a float time delay in one serializable value.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct ShockWaveData
{
    public ShockWave ShockWave;
    public float TimeDelay;
}
