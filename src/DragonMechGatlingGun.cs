/*
 * Drives a gatling gun part made of a barrel that spins up and down smoothly each frame, plus a
 * burst attack. ChargeUpAndFire shows an aiming laser and charge effect for 0.9 s, then fires
 * eight pooled lasers 0.12 s apart with random spread. On Hard it adds a pair of side plasma shots
 * on alternate shots. The barrel then spins down for 0.3 s, after which the supplied function is
 * called. Initiate sets up the laser pool, and on death a separate collider object is switched on.
 */
using UnityEngine;
using System.Collections;

public class DragonMechGatlingGun : BodyPart
{
	private const float BarrelSpinSpeedFull = 1000f;
	private const float SpinSpeedChangeDuration = 0.7f;
	private float BarrelAngle { get; set; }
	private float BarrelSpinSpeedTarget { get; set; }
	private float BarrelSpinSpeed { get; set; }
	[SerializeField] private DragonMech DragonMech = default;
	[SerializeField] private Transform BarrelTrans = default;
	[SerializeField] private ProjectilePool GatlingLaserPool = default;
	[SerializeField] Collider DestroyedCollider = default;

	public override void Initiate( RunnerStage runnerStage )
	{
		base.Initiate( runnerStage );
		GatlingLaserPool.Initiate( RunnerStage, false );
	}

	public void ChargeUpAndFire( Function finishedActionFunction )
	{
		StartCoroutine( RoutineChargeUpAndFire( finishedActionFunction ) );
	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
		if ( IsAlive )
		{
			if ( BarrelSpinSpeed != BarrelSpinSpeedTarget )
			{
				// BarrelSpinSpeed is a 0 to 1 fraction that reaches its target in 0.7 s; at 1 the
				// barrel turns 1000 degrees a second.
				BarrelSpinSpeed = Mathf.MoveTowards( BarrelSpinSpeed, BarrelSpinSpeedTarget, Time.deltaTime / SpinSpeedChangeDuration );
			}
			if ( BarrelSpinSpeed > 0 )
			{
				BarrelAngle += BarrelSpinSpeed * BarrelSpinSpeedFull * Time.deltaTime;
				if ( BarrelAngle >= 360f )
				{
					BarrelAngle -= 360f;
				}
				BarrelTrans.transform.localEulerAngles = new Vector3( 0f, 0f, BarrelAngle );
			}
		}
	}

	private IEnumerator RoutineChargeUpAndFire( Function finishedActionFunction )
	{
		int state = 0;
		float timer = 0f;

		float shotInterval = 0.12f;
		// shotTimer starts above the interval, so the first laser leaves on the first frame of
		// state 1.
		float shotTimer = 1f;
		int shotCount = 8;
		float angleOffsetLimit = 7.5f;
		float projectileSpeed = 26f;
		BarrelSpinSpeedTarget = 1f;

		LaserBeam aimingLaser = RunnerStage.FirePooledLaserBeam( PooledProjectileType.LaserSight, Turret, 1f, false, true );
		Collider[] ignoreColliderArray = new Collider[] { HitColliders[0].Collider};
		ChargeUp.Play();
		bool fireSideShots = false;
		float[] sideShotsAngleOffsetArray = new float[] { -25f, 25f };
		float sideShotSpeed = 17f;
		// Starting the alternator at 10 means the first shot already reaches 2 after its
		// increment, so side shots go out with shots 1, 3, 5 and 7.
		int sideShotAlternator = 10;
		if ( DifficultyLevel == DifficultyType.Hard )
		{
			fireSideShots = true;
		}

		while ( state < 3 )
		{
			if ( Stage.CanUpdate )
			{
				switch ( state )
				{
					case 0:
						timer += Time.deltaTime;
						if ( timer >= 0.9f )
						{
							if ( aimingLaser != null )
							{
								aimingLaser.Stop();
							}
							ChargeUp.Stop();
							timer = 0f;
							state++;
						}
						break;
					case 1:
						shotTimer += Time.deltaTime;
						if ( shotTimer >= shotInterval )
						{
							// Shots are fired and counted down only while the gun is alive.
							if ( IsAlive )
							{
								Projectile projectile = GatlingLaserPool.PullProjectile();
								Vector3 dir = RunnerStage.GetFlattenedZDir( Turret.transform.forward, Parent.PersonalForward );
								Vector3 shotPosition = RunnerStage.GetFlattenedZPosition( Turret.transform.position, Parent.PersonalForward );
								if ( projectile != null )
								{
									RunnerStage.ShakeCamera( 0.12f, 0.13f );
									// Each laser deviates up to 7.5 degrees either way, about
									// world Z, from the turret direction flattened onto the play
									// plane.
									Vector3 shotDir = Quaternion.AngleAxis( Random.Range( -angleOffsetLimit, angleOffsetLimit ), Vector3.forward ) * dir;
									projectile.SetupIgnoreCollisions( ignoreColliderArray );
									projectile.Fire( shotPosition, shotDir, Parent.PersonalForward, Turret, AttackerType.Enemy, projectileSpeed, true );
								}

								if ( fireSideShots )
								{
									sideShotAlternator++;
									if ( sideShotAlternator >= 2 )
									{
										sideShotAlternator = 0;
										for ( int i = 0; i < 2; i++ )
										{
											// Side shots are turned 25 degrees either way about
											// PersonalForward and fly slower than the lasers, at
											// 17 against 26.
											Vector3 sideShotDir = Quaternion.AngleAxis( sideShotsAngleOffsetArray[i], Parent.PersonalForward ) * dir;
											RunnerStage.FirePooledProjectile( PooledProjectileType.PurplePlasmaShot, shotPosition, sideShotDir, Parent.PersonalForward, Turret, AttackerType.Enemy, sideShotSpeed, false, ignoreColliderArray );
										}
									}
								}

								shotCount--;
							}
							shotTimer = 0f;

							if ( shotCount == 0 )
							{
								state++;
								// A zero target starts the 0.7 s spin-down in UpdateNonFixed while
								// state 2 waits.
								BarrelSpinSpeedTarget = 0f;
							}
						}
						break;
					case 2:
						timer += Time.deltaTime;
						// timer was reset on leaving state 0 and left alone in state 1, so this is
						// a 0.3 s pause after the last shot.
						if ( timer >= 0.3f )
						{
							state++;
						}
						break;
				}
			}

			yield return null;
		}

		ChargeUp.Stop();
		finishedActionFunction();
	}

	protected override void RunDeathAction( DamageData damageData )
	{
		base.RunDeathAction( damageData );
		DestroyedCollider.gameObject.SetActive( true );
	}
}
