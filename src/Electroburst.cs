/*
 * An electric burst around the player. Initiate readies the effect, the damage collider's entity
 * list and hit callback, and a pool of impact effects. Go starts the effect, a sound and a camera
 * shake, then a coroutine that marks the player as electrobursting for a set number of ticks. Each
 * hit on the damage collider pulls an impact effect from the pool at the hit point.
 */
using System.Collections;
using UnityEngine;

public class Electroburst : MonoBehaviour
{
    [SerializeField] private PooledPTFX PTFX;
    [SerializeField] private SoundData BurstSound;
    [SerializeField] private ExplosionCollider ExplosionCollider;
    [SerializeField] private DamageCollider DamageCollider;
    [SerializeField] private int DamageIntervalCount = 6;
    [SerializeField] private PTFXPool ImpactPool;

    /// <summary>
    /// One ID starts and stops the shake, so StopCameraShake targets only this shake.
    /// </summary>
    private const string SHAKE_ID = "ELECTRO";

    public void Initiate(RunnerStage runnerStage)
    {
        PTFX.Initiate(null, runnerStage);
        DamageCollider.ActivateEntityList();
        DamageCollider.ImpactFunction = ElectroHit;

        runnerStage.ObjectPool.InitiatePTFXPool(ImpactPool, runnerStage, true);
    }

    public void Go(RunnerStage runnerStage)
    {
        PTFX.Go(runnerStage, true);
        StartCoroutine(RoutineGo(runnerStage));
        runnerStage.SoundPlayer.PlaySound(BurstSound);

        runnerStage.ShakeCamera(0.2f, 0.0f, SHAKE_ID); 
    }

    private IEnumerator RoutineGo(RunnerStage runnerStage)
    {
        Player player = runnerStage.Player;
        player.IsElectrobursting = true;

        int damageCount = DamageIntervalCount;

        // Runs up to DamageIntervalCount ticks of 0.12 s, e.g. 6 ticks lasts 0.72 s, and ends
        // early if the player dies. Emptying EntityList each tick keeps entities recorded in one
        // tick from carrying into the next.
        while (damageCount > 0 && player.IsAlive == true)
        {
            yield return new WaitForSeconds(0.12f);
            DamageCollider.EntityList.Clear();
            damageCount--;
        }

        ExplosionCollider.ForceStop();
        PTFX.Stop(0.15f);
        player.IsElectrobursting = false;

        runnerStage.StopCameraShake(SHAKE_ID); 
    }

    private void ElectroHit(DamageData damageData)
    {
        PooledPTFX hitPtfx = ImpactPool.PullPTFX();
        // PullPTFX can return null, and that hit then shows no impact.
        if (hitPtfx != null)
        {
            hitPtfx.Go(damageData.HitPoint, Quaternion.identity);
        }
    }

    public void Remove()
    {
        ImpactPool.Remove();

        Destroy(gameObject);
    }
}
