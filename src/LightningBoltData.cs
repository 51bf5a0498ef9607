/*
 * Serializable lightning bolt entry: prefab script, one-shot flag, and duration.
 */
using UnityEngine;
using DigitalRuby.ThunderAndLightning;

[System.Serializable]
public struct LightningBoltData
{
    public LightningBoltPrefabScriptBase LightningBolt;
    public bool IsOneShot;
    public float Duration;
}
