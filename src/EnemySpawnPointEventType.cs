/*
 * A spawn point step is either a spawn wave or a space.
 */
using UnityEngine;

[System.Serializable]
public enum EnemySpawnPointEventType
{
    SpawnWave,
    Space
}
