/*
 * Controls the dragon mech's head and its attacks. SetupHead prepares the flame charge effect and
 * launch particles, and asks the battle manager to add the homing-shot pool that AE_Bite and
 * FireHomingShots draw from. ChargeUpAndFire charges for 1.2 s, recoils the mech, spawns a large
 * mouth shot, and then reports back through HeadActionFinished. Like the body, the head passes its
 * damage to the DragonMech and refills its own HP. RemoveForVrollShipLaunch blows the head off
 * with smoke and an explosion.
 */
using UnityEngine;
using System.Collections;

public class DragonMechHead : BodyPart
{
	[SerializeField] DragonMech DragonMech = default;
	public Transform JawBone = default;
	[SerializeField] private PooledPTFX BitePTFX = default;
	[SerializeField] public PooledPTFX LaunchFireballPTFX = default;
	[SerializeField] private Transform BiteTurret = default;
	[SerializeField] private GameObject BigMouthShotObj = default;
	[SerializeField] private ParticleSystem HeadOffSmokePTFX = default;
	[SerializeField] ChargeUpFX FlameChargeUp = default;
	[SerializeField] SoundData FlameChargeUpSound = default;

	public void SetupHead()
	{
		FlameChargeUp.BaseInitiate( RunnerStage );
		LaunchFireballPTFX.Initiate( null, RunnerStage );
		DragonMech.BattleManager.AddHomingShotPool();
	}

	public void AboveAttack()
	{
		ChargeUp.Play();
	}

	public void AE_Bite()
	{
		ChargeUp.Stop();
		BitePTFX.Go( RunnerStage, true );

		float rightAngle = 90f;
		float leftAngle = -90f;
		float angleOffset = 35f;
		// Three shots go to each side: straight out at plus or minus 90 degrees, plus 35 degrees
		// either side of that, for example 55, 90 and 125 on the right.
		float[] angleArray = new float[]
		{
			rightAngle,
			rightAngle - angleOffset,
			rightAngle + angleOffset,
			leftAngle,
			leftAngle - angleOffset,
			leftAngle + angleOffset,
		};

		Vector3 p = BiteTurret.transform.position;
		for ( int i = 0; i < angleArray.Length; i++ )
		{
			Projectile projectile = DragonMech.BattleManager.HomingShotPool.PullProjectile();
			// A null pull skips only that angle; the remaining angles still fire.
			if ( projectile != null )
			{
				// Each direction is world up turned about PersonalForward by the angle, so 90 and
				// -90 point to opposite sides.
				Vector3 dir = Quaternion.AngleAxis( angleArray[i], Parent.PersonalForward ) * Vector3.up;
				projectile.Fire( p, dir, Parent.PersonalForward, BiteTurret.transform, AttackerType.Enemy, 0, true );
			}
		}
	}

	public void ChargeUpAndFire()
	{
		StartCoroutine( RoutineChargeUpAndFire() );
	}

	private IEnumerator RoutineChargeUpAndFire()
	{
		int state = 0;
		float timer = 0f;
		ChargeUp.Play();
		while ( state < 1 )
		{
			if ( Stage.CanUpdate )
			{
				timer += Time.deltaTime;
				if ( timer >= 1.2f )
				{
					DragonMech.ShotRecoil();
					Vector3 shotPosition = RunnerStage.GetFlattenedZPosition( Turret.transform.position, Parent.PersonalForward );
					Vector3 dir = RunnerStage.GetFlattenedZDir( Turret.transform.forward, Parent.PersonalForward );
					// Unlike the pooled shots, this one is created fresh and launched along the
					// turret direction flattened onto the play plane.
					DragonCoreShot shot = Instantiate( BigMouthShotObj, shotPosition, Quaternion.LookRotation( dir ) ).GetComponent<DragonCoreShot>();
					shot.Initiate( RunnerStage );
					shot.LaunchMouthShot( dir, DragonMech.PersonalForward );
					ChargeUp.Stop();
					timer = 0f;
					state++;
				}
			}
			yield return null;
		}
		DragonMech.HeadActionFinished();
	}

	public void FireHomingShots()
	{
		StartCoroutine( RoutineFireHomingShots() );
	}

	private IEnumerator RoutineFireHomingShots()
	{
		int state = 0;
		float timer = 0f;
		int shotTotal = 3;
		float shotInterval = 0.25f;
		ChargeUp.Play();
		while ( state < 2 )
		{
			if ( Stage.CanUpdate )
			{
				timer += Time.deltaTime;
				switch ( state )
				{
					case 0:
						if ( timer >= 0.8f )
						{
							ChargeUp.Stop();
							// Setting timer to 1 puts it past the 0.25 s interval, so the first
							// homing shot leaves on the next frame and the three shots span about
							// 0.5 s.
							timer = 1f;
							state++;
						}
						break;
					case 1:
						if ( timer >= shotInterval )
						{
							timer = 0f;
							Projectile projectile = DragonMech.BattleManager.HomingShotPool.PullProjectile();
							if ( projectile != null )
							{
								projectile.Fire( Turret.transform.position, Turret.transform.forward, Parent.PersonalForward, Turret, AttackerType.Enemy, 0, true );
							}
							shotTotal--;
							if ( shotTotal == 0 )
							{
								timer = 0f;
								state++;
							}
						}
						break;
				}
			}
			yield return null;
		}

	}

	public void ActivateFlameChargeUp( bool com )
	{
		if ( com )
		{
			FlameChargeUp.Play();
			SoundPlayer.PlaySound( FlameChargeUpSound );
		}
		else
		{
			FlameChargeUp.Stop();
		}
	}

	protected override DamageData DamageTaken( DamageData damageData )
	{
		damageData = base.DamageTaken( damageData );
		DragonMech.BodyPartDamaged( damageData.FinalDamage );
		// Refilling HP after each hit means the head's damage is counted by the DragonMech instead
		// of by the head itself.
		HP = HPMax;
		return damageData;
	}

	public void RemoveForVrollShipLaunch()
	{
		HeadOffSmokePTFX.Play();
		// The explosion centre sits 0.75 units to the head's right.
		Vector3 ringPos = transform.position + ( transform.right * 0.75f );
		Explode( ringPos );
		RunnerStage.BossExplode( ringPos );
		IsVisible = false;
	}
}
