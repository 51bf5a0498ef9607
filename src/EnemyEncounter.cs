/*
 * Base class for enemy encounters: Go stores the stage and sets IsSpawning to true, which
 * subclasses' spawn loops poll, while Stop does nothing here. The serialized references give
 * subclasses their enemy pool, champion and spawner.
 */
using UnityEngine;

public class EnemyEncounter : MonoBehaviour
{
    [SerializeField]
    protected GameObject EnemyObj = null;
    [SerializeField]
    protected PooledEnemyReference EnemyPool = null;
    [SerializeField]
    protected ChampionReference ChampionReference = null;
    [SerializeField]
    protected SpawnerModule SpawnerModule = null;

    protected RunnerStage RunnerStage { get; set; }
    protected bool IsSpawning { get; set; }

    public virtual void Go(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        IsSpawning = true;
    }

    public virtual void Stop()
    {

    }
}
