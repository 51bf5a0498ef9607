/*
 * Runner stage that reports itself as a boss rush and, when set to area 0, also adds the jelly
 * enemy and jelly explosion effect pools.
 */
using UnityEngine;

public class BossRushStage : RunnerStage
{
    public override bool IsBossRush { get { return true; } }

    public override void SetToArea(Area newArea)
    {
        base.SetToArea(newArea);

        if(newArea.Id == 0)
        {
            ObjectPool.AddEnemyPool(PooledEnemyType.Jelly, true);
            ObjectPool.AddPTFXPool(PooledPTFXType.JellyExplosionMedium, true);
        }
    }
}
