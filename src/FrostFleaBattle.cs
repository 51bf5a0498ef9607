/*
 * Coordinates the boss room. ET_SpawnFlea spawns and sets up the flea and arms the frost barrier.
 * The flea calls FrostFleaKilled on death to disarm the barrier, and calls BattleOver once its
 * reward is settled to open every gate.
 */
using UnityEngine;

public class FrostFleaBattle : MonoBehaviour
{
    [SerializeField]
    private RunnerStage RunnerStage;
    [SerializeField]
    private GameObject FrostFleaObj;
    [SerializeField]
    private SlidingDoor[] GateArray;
    [SerializeField]
    private Transform FrostFleaSpawnTrans;

    [SerializeField]
    private PooledPTFX FrostBarrierPTFX;
    [SerializeField]
    private DamageCollider FrostBarrierDamageCollider;

    private FrostFlea FrostFlea { get; set; }

    public void ET_SpawnFlea()
    {
        EnemyControl enemyControl = RunnerStage.SpawnEnemy(FrostFleaObj, null, false);
        FrostFlea = enemyControl.GetComponent<FrostFlea>();
        FrostFlea.FrostFleaSetup(this, FrostFleaSpawnTrans.transform.position);

        FrostBarrierPTFX.Go(RunnerStage, true);
        // The barrier hurts only while its collider sits on the EnemyAttack layer, and
        // FrostFleaKilled returns it to Default.
        FrostBarrierDamageCollider.gameObject.layer = Constants.Layers.EnemyAttack;
    }

    public void FrostFleaKilled()
    {
        FrostBarrierPTFX.Stop();
        FrostBarrierDamageCollider.gameObject.layer = Constants.Layers.Default;
    }

    public void BattleOver()
    {
        foreach (var gate in GateArray)
        {
            gate.Open();
        }
    }
}
