/*
 * Serializable pairing of an item object with an enemy slot number.
 */
using UnityEngine;

[System.Serializable]
public struct EnemySpawnItemDropData
{
    public GameObject ItemObj;
    public int EnemySlot;
}
