/*
 * Implements a VGuard variant whose aerial volley fires two plasma bolts and then alternates
 * between two endings on successive volleys. On even turns it only eases its speed back and ends
 * the attack. On odd turns it turns to face the target, charges for 0.5 s while aiming, fires a
 * missile cluster and ends the attack 0.25 s later. MissileAttackAlternator carries that
 * alternation between volleys and is seeded in setup from the stage's circular motion direction.
 * The missile charge effect has its own initiation and is stopped on death before the base death
 * runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VBlackGuard : VGuard
{
    [SerializeField] ChargeUpFX MissileChargeUp;
    [SerializeField] Transform MissileTurret;
    [SerializeField] ParticleSystem LaunchMissilesPTFX;
    int MissileAttackAlternator { get; set; }

    #region Setup
    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        // The extra missile charge effect is initiated here with the stage so it can be played and
        // stopped later.
        MissileChargeUp.BaseInitiate(runnerStage);
    }

    public override void VGuardSetup(Vector3 pos, Quaternion groundRotation, bool grounded, MovementBarricade barricade, int facingDir, bool isUpsideDown)
    {
        base.VGuardSetup(pos, groundRotation, grounded, barricade, facingDir, isUpsideDown);
        MissileAttackAlternator = 0;
        // When the stage's circular motion direction is -1, the first volley already uses the
        // missile ending.
        if (RunnerStage.GetEnemyCircularMotionDir == -1)
        {
            MissileAttackAlternator = 1;
        }
    }
    #endregion
    #region Fire Volley
    protected override IEnumerator RoutineAerialFireVolley()
    {
        Transform[] turretArray = new Transform[] { Turret, Turret2 };
        // Computed once before the loop, so both bolts share the swivel's direction at the start
        // of the volley.
        Vector3 fireDir = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);

        Vector3 firePos = Vector3.zero;
        for (int i = 0; i < 2; i++)
        {
            if (IsAlive)
            {
                // A bolt fires only while the guard is in hit view, but its charge effect stops
                // either way.
                if (InHitView)
                {
                    firePos = RunnerStage.GetFlattenedZPosition(turretArray[i].transform.position, PersonalForward);
                    RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardPlasmaBolt, firePos, fireDir, PersonalForward, turretArray[i].transform, AttackerType.Enemy, ProjectileSpeed, true);
                }
                ChargeUpArray[i].Stop();
            }
            // This wait runs on scaled time and does not check Stage.CanUpdate, unlike the frame
            // timers below.
            yield return new WaitForSeconds(0.2f);
        }

        float timer = 0;
        int state = 0;
        if (IsAlive)
        {
            switch (MissileAttackAlternator)
            {
                case 0:
                    FFM.ChangeSpeedMultiplier(1, 0.5f);
                    // Even turn: after easing the speed back over 0.5 s, this waits 0.3 s of
                    // updating time and then clears the attack status, even if death cut the wait
                    // short.
                    while (timer < 0.3f && IsAlive)
                    {
                        if (Stage.CanUpdate) timer += Time.deltaTime;
                        yield return null;
                    }
                    AttackStatus = VGuardAttackStatus.NotAttacking;
                    break;
                case 1:
                    // A positive difference means the target lies at a smaller x. The guard then
                    // turns to face -1 if it faces 1; otherwise it turns to face 1 if it faces -1.
                    if (AxisPosition.x - EnemyControl.TargetAxisPosition.x > 0)
                    {
                        if (FacingDir == 1)
                            TurnModule.Turn(-1, TurnDuration, 0, false, false);
                    }
                    else
                    {
                        if (FacingDir == -1)
                            TurnModule.Turn(1, TurnDuration, 0, false, false);
                    }

                    while (IsAlive && state < 3)
                    {
                        if (Stage.CanUpdate)
                        {
                            switch (state)
                            {
                                case 0:
                                    // This inner loop yields until the turn finishes and does not
                                    // check Stage.CanUpdate or IsAlive while waiting.
                                    while (TurnModule.IsTurning)
                                    {
                                        yield return null;
                                    }
                                    MissileChargeUp.Play();
                                    state++;
                                    break;
                                case 1:
                                    // The guard keeps aiming during the 0.5 s charge, so the
                                    // direction is re-read from the swivel just before launch.
                                    UpdateRotAngleToTarget();
                                    timer += Time.deltaTime;
                                    if (timer >= 0.5f)
                                    {
                                        MissileChargeUp.Stop();
                                        LaunchMissilesPTFX.Play();                                      
                                        fireDir = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);
                                        firePos = RunnerStage.GetFlattenedZPosition(MissileTurret.transform.position, PersonalForward);
                                        // The cluster is launched with speed 0 from the missile
                                        // turret, and the speed multiplier is then eased back over
                                        // 0.5 s.
                                        RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardMissileCluster, firePos, fireDir, PersonalForward, MissileTurret, AttackerType.Enemy, 0, true);

                                        FFM.ChangeSpeedMultiplier(1, 0.5f);
                                        state++;
                                        timer = 0;
                                    }
                                    break;
                                case 2:
                                    timer += Time.deltaTime;
                                    if (timer >= 0.25f)
                                    {
                                        AttackStatus = VGuard.VGuardAttackStatus.NotAttacking;
                                        state++;
                                        timer = 0;
                                    }
                                    break;
                                default:
                                    break;
                            }
                           
                        }

                        yield return null;
                    }
                    break;
                default:
                    break;
            }

            // This flips between 0 and 1, so the volley endings alternate. For example, 1 becomes
            // 2, which resets to 0. It only advances if the guard was alive after the bolts.
            MissileAttackAlternator++;

            if (MissileAttackAlternator == 2)
            {
                MissileAttackAlternator = 0;
            }
        }
    }
    #endregion
    #region Death
    protected override void RunDeathAction(DamageData damageData)
    {
        // The missile charge effect is stopped first, so it does not keep playing if death
        // interrupts the charge.
        MissileChargeUp.Stop();
        base.RunDeathAction(damageData);
    }
    #endregion
}
