/*
 * Implements a VGuard variant that, when spawned grounded, sits as an inert statue with its
 * colliders off until its special spawn forms it. Forming plays effects, waits 2 s of
 * stage-updating time, then shows the golem and turns its colliders on. EnemyToken.SpecialF2 then
 * picks what follows: zero starts the grounded routine at once, and a positive value below 1000
 * waits that many seconds first. At 1000 or above, neither routine is started here, though
 * GolemTakeOff can still launch it. Its aerial volley fires one stone shot from each of two
 * turrets and then clears the attack status.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class StoneGolem : VGuard
{
    [SerializeField] ParticleSystem FormPTFX;
    [SerializeField] SoundData FormSound1 = null;
    [SerializeField] SoundData FormSound2 = null;

    /// <summary>
    /// These constant overrides tune the inherited VGuard behaviour; a zero arm pitch multiplier
    /// leaves the arm pitch out of any term it scales.
    /// </summary>
    protected override bool RotatesToFacePlayerWhilstStanding => false;

    protected override float TakeOffHPPercent => 0.85f;
    protected override float SurfaceOffset => 1.3f;
    protected override float TargetDistanceMinX => 4;
    protected override float TargetDistanceMaxX => 5.5f;

    protected override float TakenHeavyDamageKnockbackForce => 2;
    protected override float ArmPitchMultplier => 0;
    protected override float BodyPitchAngleMultiplier =>  1;

    public override void VGuardSetup(Vector3 pos, Quaternion groundRotation, bool grounded, MovementBarricade barricade, int facingDir, bool isUpsideDown)
    {
        base.VGuardSetup(pos, groundRotation, grounded, barricade, facingDir, isUpsideDown);
        // Only grounded spawns become statues: swivel turned 90 degrees, FacingDir 0, statue
        // animation and no colliders, so nothing can hit it before it forms.
        if(grounded)
        {
            SwivelTrans.transform.localEulerAngles = new Vector3(0, 90, 0);
            FacingDir = 0;
            PlayAnim(Constants.AnimationStates.Enemy.GolemStatue);
            EnableAllColliders(false);
        }      
    }

    protected override void RunSpecialSpawn()
    {
        FormPTFX.Play();
        SoundPlayer.PlaySound(FormSound1);
        StartCoroutine(RoutineForm());
    }

    /// <summary>
    /// Timing counts only frames where the stage can update, and death during the 2 s wait leaves
    /// the golem hidden.
    /// </summary>
    IEnumerator RoutineForm()
    {
        float timer = 0;
        while (IsAlive && timer < 2)
        {
            if (Stage.CanUpdate) timer += Time.deltaTime;
            yield return null;
        }
        if(IsAlive)
        {
            SoundPlayer.PlaySound(FormSound2);
            IsVisible = true;
            EnableAllColliders(true);
            // Approximately is used because SpecialF2 is a float, and an exact zero check could
            // miss values that are effectively zero.
            if(Mathf.Approximately(EnemyToken.SpecialF2, 0f))
            {
                StartCoroutine(RoutineGrounded());
            }
            else if(EnemyToken.SpecialF2 < 1000)
            {
                StartCoroutine(RoutinePreTakeOffDelay());
            }
        }
    }

    IEnumerator RoutinePreTakeOffDelay()
    {
        float timer = 0;

        while (IsAlive && timer < 1)
        {
            // The step is scaled by 1/SpecialF2, so timer reaches 1 after SpecialF2 seconds of
            // updating time; for example, 1.5 gives a delay of 1.5 s.
            if (Stage.CanUpdate) timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / EnemyToken.SpecialF2);
            yield return null;
        }
        // If the golem has left the ground during the delay, the terrain collider and grounded
        // routine are skipped.
        if(IsAlive && IsGrounded)
        {
            FFM.EnableTerrainCollider(true);
            StartCoroutine(RoutineGrounded());
        }
    }

    public void GolemTakeOff()
    {
        // The terrain collider is enabled before the take-off, as it is in the delayed grounded
        // start.
        FFM.EnableTerrainCollider(true);
        TakeOff();
    }

    /// <summary>
    /// Left empty so that none of the base entry actions run for this enemy.
    /// </summary>
    protected override void BeginEntryActions()
    {
        
    }

    protected override void StartChargeUp()
    {
        base.StartChargeUp();
        // Set after the base call, so 28 replaces any arm aim target the base chose.
        ArmAimAngleTarget = 28;
    }

    protected override IEnumerator RoutineAerialFireVolley()
    {
        Transform[] turretArray = new Transform[] { Turret, Turret2 };
        int state = 0;
        float timer = 0f;
        int i = 0;

        // State 0 fires one shot every 0.2 s, at 0.2 s and 0.4 s. State 1 waits 0.3 s more and
        // then ends the attack, about 0.7 s after the start. The loop exits at state 2.
        while (IsAlive && state < 2)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= 0.2f)
                        {
                            Vector3 firePos = RunnerStage.GetFlattenedZPosition(turretArray[i].transform.position, PersonalForward);
                            Vector3 dir = RunnerStage.GetFlattenedZDir(turretArray[i].transform.forward, PersonalForward);
                            RunnerStage.FirePooledProjectile(PooledProjectileType.StoneGolemShot, firePos, dir, PersonalForward, turretArray[i].transform, AttackerType.Enemy, ProjectileSpeed, true);
                            // The charge effect at the same index stops as each turret fires,
                            // which assumes ChargeUpArray holds at least two entries in turret
                            // order.
                            ChargeUpArray[i].Stop();
                            i++;
                            timer = 0;
                            if (i == 2)
                            {
                                // After the second shot the speed multiplier is eased back to 1
                                // over RotDuration.
                                FFM.ChangeSpeedMultiplier(1f, RotDuration);
                                state++;
                            }
                        }
                        break;
                    case 1:
                        if (timer >= 0.3f)
                        {
                            AttackStatus = VGuardAttackStatus.NotAttacking;
                            ArmAimAngleTarget = 0;
                            state++;
                        }

                        break;
                    default:
                        break;
                }

            }
            yield return null;
        }
    }

    protected override void HideForPooledDeath()
    {
        // Only the first mesh renderer is hidden. The backing field is set directly, so the
        // IsVisible setter's logic does not run.
        MeshFX.MeshList[0].Renderer.enabled = false;
        _IsVisible = false;
    }

}
