/*
 * Floating debris whose death, after the base handling, spawns an explosion effect and sound at
 * its central point, drops an item there and destroys itself.
 */
using UnityEngine;

public class MSDebris : FloatingDebris
{
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, CentralPoint, Quaternion.identity);
        SoundPlayer.PlaySound(ExplodeSound, CentralPoint);     
        DropItem(CentralPoint);
        Destroy(gameObject);
    }
}
