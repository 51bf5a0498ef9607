/*
 * A physics projectile that, after a countdown, hatches into a PlainsSwarm enemy from the stage
 * pool and then kills itself. The countdown advances only while Stage.CanUpdate is true. If the
 * ball dies before the countdown ends, no swarm is made.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwarmBall : ProjectilePhysics
{
    [SerializeField]
    private PooledPTFX HatchPTFX;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }
    public void StartHatchCountDown(float duration, MovementBarricade barricade)
    {
        StartCoroutine(RoutineHatchIntoSwarm(duration, barricade));
    }
    private IEnumerator RoutineHatchIntoSwarm(float duration, MovementBarricade barricade)
    {
        float timer = 0f;
        while (timer < 1f && IsAlive)
        {
            if (global::Stage.CanUpdate)
            {
                // The timer is normalised to 0..1; for example, a 2 second duration adds 0.5 per
                // second of stage time.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
            }
            yield return null;
        }

        if (IsAlive)
        {
            HatchPTFX.Go(RunnerStage, true);
            var enemyPool = RunnerStage.EnemyPoolDictionary[PooledEnemyType.PlainsSwarm];
            var enemyControl = enemyPool.PullEnemy(true);
            // The swarm is set up only if the pool returns an enemy; the ball is killed either
            // way.
            if(enemyControl != null)
            {
                enemyControl.GetComponent<PlainsSwarm>().SetupSwarm(transform.position, Dir, barricade, IgnoreColliderArray);
            }

            BloodMetalValueCurrent = 0;
            Kill(new DamageData() { });
        }
    }
}
