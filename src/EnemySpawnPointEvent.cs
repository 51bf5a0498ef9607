/*
 * Serializable spawn point step: event kind, how many to spawn, and a gap size.
 */
using UnityEngine;

[System.Serializable]
public struct EnemySpawnPointEvent
{
    public EnemySpawnPointEventType EventType;
    public int SpawnTotal;
    public float GapSize;
}
