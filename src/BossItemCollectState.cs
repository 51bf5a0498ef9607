/*
 * Steps of a boss item's life: none spawned, floating, collected, or failed collection.
 */
using UnityEngine;

public enum BossItemCollectState
{
    NoItemSpawned,
    ItemIsFloating,
    ItemCollected,
    FailedToCollected
}
