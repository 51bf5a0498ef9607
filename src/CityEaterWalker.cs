/*
 * A TankBase enemy whose behaviour is set mainly by overridden tuning values. It adds turret
 * aiming limited around a centre direction and a repeating fire cycle. The cycle waits 2.2 s
 * without turning, stops and charges for 0.7 s, fires one flak missile, recovers for 0.5 s, and
 * then repeats. The cycle ends when the enemy dies or is found out of active view at a check. On
 * death, the animator and the first mesh renderer are switched off.
 */
using System.Collections;
using UnityEngine;

public class CityEaterWalker : TankBase
{
    [SerializeField] private Transform TurretAimCentreTrans;
	
    protected override float SurfaceDetectionSphereRadius => 0.7f;
    protected override float RayOffsetY =>  2;
    protected override float IdealDistanceToTargetX => 5;
    protected override float TooFarFromTargetX => 12;
    protected override float TurnDistance => 2;
    protected override float MoveSpeed => 2.85f;
    protected override float Acc => 100;
    protected override float TurretOffsetX => -0.4f;
    protected override float TurretOffsetY => 0.93f;

    private Quaternion TurretAimTarget { get; set; }

    protected override float TurretAngleLimitUpper => 75;
    protected override bool RotateToSurfaceAngle => true;
    protected override float ChangeDirectionMinimumTime => 0.35f;

    protected Collider[] IgnoreColliderArray { get; set; }
    
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // The second hit collider is passed as the list that fired projectiles ignore. Initiate
        // must run before RoutineAim fires.
        IgnoreColliderArray = new[] { HitColliders[1].Collider };
    }
    /// <summary>
    /// The aim point is the target axis position plus an offset that RunnerStage derives from a
    /// projectile speed of 5 and the distance to the target.
    /// </summary>
    protected override Vector3 GetTargetAxisPosition => EnemyControl.TargetAxisPosition + RunnerStage.GetAxisOffsetBasedOnProjectileSpeed(5, EnemyControl.DistanceToTargetAxis);

    protected override void UpdateAim()
    {
        
        // The aim origin is the turret mount: −0.4 along movement right, times FacingDir, and 0.93
        // along the surface normal.
        Vector3 targetDir = Calculations.GetDirBetween2Vectors(Position3D + (MovementRight * TurretOffsetX * FacingDir) + SurfaceNormal*TurretOffsetY, EnemyControl.TargetPosition3D);

        Vector3 towards = TurretAimCentreTrans.forward;
        // RotateTowards with a step of π/4 keeps the aim within 45° of the centre forward. A
        // target 70° off-centre is aimed at 45°.
        towards = Vector3.RotateTowards(towards, targetDir, Mathf.PI/4, float.MaxValue);

        TurretAimTarget = Quaternion.LookRotation(towards);
        
        TurretPivotTrans.rotation = Quaternion.Slerp(TurretPivotTrans.rotation, TurretAimTarget, Time.deltaTime * 10);

        // Only local pitch is kept, and yaw and roll relative to the parent are zeroed.
        TurretPivotTrans.localEulerAngles = new Vector3(TurretPivotTrans.localEulerAngles.x, 0, 0);
    }

    protected override IEnumerator RoutineAim()
    {
        int state = 0;
        float timer = 0;

        CanAim = true;
        CanMove = true;
        bool going = true;
        
        while (IsAlive && going)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {

                    case 0: // wait until can fire projectile

                        // A shot waits until the enemy is not turning, even after 2.2 s have
                        // passed.
                        if (timer >= 2.2f && !IsTurning)
                        {
                            CanMove = false;
                            CanAim = false;
                            ChargeUp.Play();
                            timer = 0;
                            state++;
                        }

                        break;

                    case 1: // chargeup

                        if (timer >= 0.7f)
                        {
                            ChargeUp.Stop();

                            // If the enemy is out of view when charging ends, no missile fires and
                            // the loop ends after this step.
                            if (InActiveView)
                            {
                                RunnerStage.FirePooledProjectile(PooledProjectileType.WalkerFlakMissile, TurretPoint, TurretDir, PersonalForward, Turret, AttackerType.Enemy,
                                    ProjectileSpeed, true, IgnoreColliderArray);
                            }
                            else
                            {
                                going = false;
                            }

                            timer = 0;
                            state++;
                        }

                        break;

                    case 2: // fire

                        if (timer >= 0.5f)
                        {
                            CanAim = true;
                            CanMove = true;
                            timer = 0;

                            state = 0;

                            if (!InActiveView)
                            {
                                going = false;
                            }
                        }

                        break;

                    default:
                        break;
                }
            }

            // Unlike the fixed-step routines, this cycle runs once per frame.
            yield return null;
        }
        
        // This stops the charge effect if the loop ends during charging, for example on death.
        ChargeUp.Stop();
    }
    
    protected override void UpdateGsp(float gsp)
    {
	    // Zero speed shows idle and leaves DirX unchanged.
	    if (Mathf.Approximately(gsp, 0))
	    {
		    PlayAnim(Constants.AnimationStates.Idle, 0.15f);
		    return;
	    }
	    
        PlayAnim(Constants.AnimationStates.Walk, 0.15f);

        // DirX is 1 only when moving forward while facing right. For example, gsp 2 with facing −1
        // gives −1, and gsp −2 with facing 1 also gives −1.
        if (gsp > 0 && FacingDir == 1)
        {
            Animator.SetFloat("DirX",  1);
        }
        else
        {
            Animator.SetFloat("DirX",  -1);
        }
    }
    
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        Animator.enabled = false;

        // Along with the hidden first renderer, this hides the dead walker instead of destroying
        // it.
        _IsVisible = false;
        MeshFX.MeshList[0].Renderer.enabled = false;
    }
}
