/*
 * Runs a single-axis turret that fires lightning instead of projectiles. Charging up pulls one
 * pooled lightning strike, or three for a champion set 0, -35 and +35 degrees off its aim, and
 * points them. A coroutine then steps through strike, charge-stop and pause phases before aiming
 * is allowed again. LightningStrikeArray is shared with StopLightning so that death or instant
 * removal can cut active strikes. The flickering light follows visibility, and death explodes
 * parts and reports champion defeats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PincerTurret : SingleAxisTurret
{
    [SerializeField]
    private bool IsChampion = false;

    [SerializeField]
    private FlickeringLight FlickeringLight = null;

    private LightningStrike[] LightningStrikeArray { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        FlickeringLight.Initiate();

        // Pooled turrets get their light visibility through SetVisibility instead.
        if (!IsPooled)
        {
            FlickeringLight.IsVisible = true;
        }
    }

	protected override void GetShotTimerOffset()
	{
        ShotTimer = CurrentGameData.MountedTurretTimer;
        base.GetShotTimerOffset();
    }

    protected override void SetVisibility(bool isVisible)
    {
        base.SetVisibility(isVisible);
        FlickeringLight.IsVisible = IsVisible;
    }

    public override void ChargeUpAndFire()
    {
        // Replaces the base charge-up entirely with the lightning sequence.
        ChargeUp.Play();
        StartCoroutine(RoutineFire());
    }

    private IEnumerator RoutineFire()
    {
        Vector3 projectileForward = RunnerStage.GetFlattenedZPosition(TurretPoint, transform.forward);
        // Offsets are indexed by array position; a non-champion uses only the first.
        float[] angleOffset = { 0f, -35f, 35f };

        int state = 0;
        float timer = 0f;

        if (IsChampion)
        {
            LightningStrikeArray = new LightningStrike[]
            {
                RunnerStage.ProjectilePoolDictionary[PooledProjectileType.PincerLightningStrike].PullLightningStrike(),
                RunnerStage.ProjectilePoolDictionary[PooledProjectileType.PincerLightningStrike].PullLightningStrike(),
                RunnerStage.ProjectilePoolDictionary[PooledProjectileType.PincerLightningStrike].PullLightningStrike()
            };
        }
        else
        {
            LightningStrikeArray = new LightningStrike[]
            {
                RunnerStage.ProjectilePoolDictionary[PooledProjectileType.PincerLightningStrike].PullLightningStrike()
            };
        }

        int anglePos = 0;

        foreach(LightningStrike strike in LightningStrikeArray)
        {
            // Null strikes from the pool are skipped, but anglePos still advances so the offsets
            // stay matched to their positions.
            if (strike != null)
            {
                // The token's up is rotated about PersonalForward by the negated target angle plus
                // the offset. For example, a target angle of 20 gives -55 degrees for the second
                // strike.
                Vector3 targetForward = Quaternion.AngleAxis(-TurretAngleTarget + angleOffset[anglePos], PersonalForward) * EnemyToken.transform.up;
                strike.SetupSplines(projectileForward, targetForward, PersonalForward, updateChaos: true);
                strike.FireTargetingLightning(playSound: true);
            }

            anglePos++;
        }

        // State 0 waits ChargeUpDuration and then strikes, state 1 waits 0.3 s and then stops the
        // charge effect, and state 2 waits AfterFiringPauseDuration and then re-enables aiming.
        // Time only accumulates on updating frames.
        while (IsAlive && state < 3)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= ChargeUpDuration)
                        {
                            foreach (LightningStrike strike in LightningStrikeArray)
                            {
                                if (strike != null)
                                {
                                    strike.FireStrikeLightning(playSound: true);
                                }
                            }

                            timer = 0f;
                            state++;
                        }

                        break;
                    case 1:
                        if (timer >= 0.3f)
                        {
                            ChargeUp.Stop();

                            timer = 0f;
                            state++;
                        }

                        break;
                    case 2:
                        if (timer >= AfterFiringPauseDuration)
                        {
                            CanAim = true;
                            timer = 0f;
                            state++;
                        }

                        break;
                }
            }

            yield return null;
        }

        if (!IsAlive)
        {
            // A turret that died mid-sequence cuts any strikes still running.
            StopLightning();
        }

        // Cleared so that a later StopLightning call does nothing for this finished volley.
        LightningStrikeArray = null;

        IsMidFiring = false;

        // Resumes the aiming cycle only while still alive, visible and firing automatically; a
        // turret driven by its ShotTimer is restarted by its wrap detection instead.
        if (InActiveView && AutomaticallyFires && IsAlive && ShotTimer == null)
        {
            StartCoroutine(RoutineAimNormal());
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        if (IsChampion)
        {
            RunnerStage.ChampionDefeated(ItemDropPointTrans.transform.position);
        }

        ExplodingPartManager.Explode(RunnerStage, transform.position, damageData);

        // Pooled instances are left in place; only non-pooled ones are hidden and destroyed after
        // 1 s.
        if (!IsPooled)
        {
            IsVisible = false;
            Destroy(gameObject, 1f);
        }
    }

    private void StopLightning()
    {
        if (LightningStrikeArray != null)
        {
            foreach (LightningStrike strike in LightningStrikeArray)
            {
                if (strike != null)
                {
                    strike.Stop();
                }
            }
        }
    }

    public override void RemoveInstantly()
    {
        // Lightning is stopped before base removal so that no strike outlives the turret.
        StopLightning();
        base.RemoveInstantly();
    }
}
