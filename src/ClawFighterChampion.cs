/*
 * A champion flying enemy whose attack keeps up with its previous movement while a coroutine aims
 * at the target and fires a laser. The attack runs as a timed sequence: a wind-up, a charge with a
 * laser sight, then firing the beam, holding it and cooling down. The claw spin speed, eased in
 * UpdateNonFixed, is raised during the charge and reset when the beam stops. Death reports the
 * champion as defeated and destroys the object, with no pooling path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClawFighterChampion : FlyingEnemy 
{
    [SerializeField]
    private Transform ClawTrans = null;
	[SerializeField]
	private ChargeUpFX ChargeUp = null;
	[SerializeField]
	private GameObject LaserBeamObj = null;
	[SerializeField]
	private List<Collider> LaserBeamIgnoreColliderList = null;

	protected override float KeepUpAcc { get { return 7f; } }
	protected override float KeepUpDec { get { return 7f; } }
	protected override float RotationSlerpSpeedWhilstFlying { get { return 2.5f; } }

	public override float FormationSpacingX
	{
		get { return 2.25f; }
	}
	
	protected override float KeepUpAccMultiplier
	{
		get { return 400f / 1000f; }
	}

	private const float ClawRotSpeedDefault = 120f;
	private float ClawAngle { get; set; }
	private float ClawRotSpeed { get; set; }
	private float ClawRotSpeedTarget { get; set; }
	
	public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
		ChargeUp.BaseInitiate(runnerStage);
		ClawRotSpeedTarget = ClawRotSpeedDefault;
		ClawRotSpeed = ClawRotSpeedTarget;
		
    }

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();

		// Spin speed eases toward its target at 50 degrees per second per second. The raise to 550
		// is reset about 3.05 s later (1.4 + 1.3 + 0.35), so from 120 it peaks near 272.
		ClawRotSpeed = Mathf.MoveTowards(ClawRotSpeed, ClawRotSpeedTarget, Time.deltaTime * 50f);
		ClawAngle += ClawRotSpeed * Time.deltaTime;
		if (ClawAngle >= 360f)
		{
			ClawAngle -= 360f;
		}
		ClawTrans.transform.localEulerAngles = new Vector3(0f, 0f, ClawAngle);
	}

    protected override void RunAttackAction(FlyingEnemyAttackType attackType, FlyingEnemyActivityData previousActivityData)
    {
		// Movement continues from the previous activity while the attack coroutine runs alongside
		// it.
		RunKeepUpMovement(previousActivityData);
		StartCoroutine(RoutineUpdateAttack());
    }

	private IEnumerator RoutineUpdateAttack()
	{
		// Aim slerp rate eases upward at 2 per second. When the beam fires, the rate is halved and
		// eased to 0, which gradually freezes the aim.
		float rotSpeed = 0.5f;
		float rotSpeedTarget = 2.25f;
		int state = 0;
		float timer = 0f;
		Quaternion baseRot = Rotation;
		Quaternion targetRotation = baseRot;
		bool canAim = true;

		LaserBeam laserSight = null;
		LaserBeam laserBeam = null;

		// Ends on death or once state 4 finishes. The state timers are 1.4, 1.4, 1.3, 0.35 and 0.7
		// s, about 5.15 s of updatable time in all.
		while (IsAlive && state < 5)
		{
			if(Stage.CanUpdate)
			{
				rotSpeed = Mathf.MoveTowards(rotSpeed, rotSpeedTarget, Time.deltaTime * 2f);

				if(canAim)
				{
					Vector3 posFromPos = RunnerStage.GetCamConnectedPosition(Position3D);
					Vector2 dirFromPos = EnemyControl.DirToTargetBezLimit(posFromPos);
					// The aim angle mirrors with facing: 270 minus the target angle when facing
					// left, 270 plus it when facing right.
					float dirAngle = 270f - Calculations.GetAngle(dirFromPos);
					if(FacingDir == Constants.FacingDirection.FacingRight)
					{
						dirAngle = 270f + Calculations.GetAngle(dirFromPos);
					}

					targetRotation = baseRot * Quaternion.AngleAxis(dirAngle, Vector3.right) * Quaternion.AngleAxis(-dirAngle, Vector3.forward);
				}
				Rotation = Quaternion.Slerp(Rotation, targetRotation, Time.deltaTime * rotSpeed);

				timer += Time.deltaTime;

				switch(state)
				{
					case 0:
						if (timer >= 1.4f)
						{
							ChargeUp.Play();
							ClawRotSpeedTarget = 550f;
							laserSight = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret, 1f, true, false, 0f, LaserBeamIgnoreColliderList);
							timer = 0f;
							state += 1;
						}		
						break;
					case 1:
						if (timer >= 1.4f)
						{
							rotSpeed *= 0.5f;
							rotSpeedTarget = 0f;
							ChargeUp.Stop();
							if(laserSight != null)
							{
								laserSight.Stop();
							}
							// The beam is a fresh instance of LaserBeamObj, while the sight comes
							// from the stage's pool.
							laserBeam = Instantiate<GameObject>(LaserBeamObj).GetComponent<LaserBeam>();
							laserBeam.InitiateAndFire(RunnerStage, Turret, AttackerType.Neutral, true, false, 0f, LaserBeamIgnoreColliderList);
							timer = 0f;
							state += 1;
						}		
						break;
					case 2:
						if (timer >= 1.3f)
						{
							timer = 0f;
							state += 1;
						}
						break;
					case 3:
						if(timer >= 0.35f)
						{
							ClawRotSpeedTarget = ClawRotSpeedDefault;
							if(laserBeam != null)
							{
								laserBeam.Stop();
								laserBeam = null;
							}
							timer = 0f;
							state += 1;
						}
						break;
					case 4:
						if(timer >= 0.7f)
						{
							timer = 0f;
							state += 1;
						}
						break;
				}
			}
			yield return null;
		}
		// Runs after death mid-sequence as well, stopping a sight or beam that is still held.
		if(laserSight != null)
		{
			laserSight.Stop();
		}
		if(laserBeam != null)
		{
			laserBeam.Stop();
		}
		if(IsAlive)
		{
			// Faces the side of the next activity's screen point and clears KeepUpActive.
			if(ActivityNext.ScreenPointX > 0)
			{
				FacingDir = Constants.FacingDirection.FacingRight;
			}
			else
			{
				FacingDir = Constants.FacingDirection.FacingLeft;
			}
			KeepUpActive = false;
		}
	}

    protected override void RunDeathAction(DamageData damageData)
    {
		base.RunDeathAction(damageData);
		BodyPartsParentDestroyed();
		ExplodeParts(damageData, false);
		RunnerStage.ChampionDefeated(CentralPoint);
		Destroy(this.gameObject);
    }
}
