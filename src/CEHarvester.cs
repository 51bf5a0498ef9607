/*
 * Configures a flying guard with a fixed hover offset, body pitch limited to ±15 degrees and a 5.5
 * to 8 target distance band, and fires a sickle projectile from one of two turrets. Its aerial
 * volley only starts the attack animation; the shot and the return to flight are handled in
 * AE_AttackHit and AE_AttackFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CEHarvester : VGuard 
{	
    protected override float SurfaceOffset
    {
        get
        {
            return 1.1f;
        }
    }

    protected override float BodyPitchAngleLimitUpper
    {
        get
        {
            return 15f;
        }
    }

    protected override float BodyPitchAngleLimitLower
    {
        get
        {
            return -15f;
        }
    }

    protected override float TargetDistanceMinX
    {
        get
        {
            return 5.5f;
        }
    }

    protected override float TargetDistanceMaxX
    {
        get
        {
            return 8f;
        }
    }

	/// <summary>
	/// Yields once after starting the animation, so this coroutine fires no projectile itself.
	/// </summary>
	protected override IEnumerator RoutineAerialFireVolley()
	{
		PlayAnim(Constants.AnimationStates.AerialAttack, 0f);

		yield return null;
	}

    public override void AE_AttackHit (int i)
    {
        if (IsAlive && InHitView)
        {		
            Vector3 dir = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);
            Transform parentTrans = Turret;
            bool isLeft = true;
			// Index 1 selects the second turret and marks the shot as right-side; any other index
			// uses the first turret as left-side.
			if (i == 1)
			{
				parentTrans = Turret2;
                isLeft = false;
			}

            Vector3 turretPoint = RunnerStage.GetFlattenedZPosition(parentTrans.transform.position, PersonalForward);

            RunnerStage.FirePooledProjectile(PooledProjectileType.HarvesterSickle, turretPoint, dir, PersonalForward, parentTrans, AttackerType.Enemy, ProjectileSpeed, isLeft);
        }
    }

    public override void AE_AttackFinished (int i)
    {
        if (IsAlive)
        {
            AttackStatus = VGuardAttackStatus.NotAttacking;
            FFM.ChangeSpeedMultiplier(1f, 0.5f);
            PlayAnim(Constants.AnimationStates.Fly, 0.15f);
        }
    }			

	protected override void HideForPooledDeath ()
	{
        _IsVisible = false;

		MeshFX.MeshList [0].Renderer.enabled = false;
	}
}
