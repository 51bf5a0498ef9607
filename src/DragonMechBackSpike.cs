/*
 * Gives the dragon mech a back spike that, when asked, charges for one second and then fires a fan
 * of three electric orbs. Each orb that comes out alive is handed to the DragonMech's projectile
 * list, with an unregister callback, so the mech can track it. Initiate must run first: it builds
 * the collider ignore list and keeps colliders off until Go turns them on. When the spike dies it
 * reports to the DragonMech and flashes its lightning briefly.
 */
using UnityEngine;
using System.Collections;

public class DragonMechBackSpike : BodyPart
{
	private Collider[] IgnoreColliderArray { get; set; }
	[SerializeField] private Lightning ChargeUpLightning = default;
	[SerializeField] private DragonMech DragonMech = default;
	[SerializeField] private SoundData ChargeUpSound = default;
	[SerializeField] private SoundData FireSound = default;
	private bool IsFiring { get; set; }

	public override void Initiate( RunnerStage runnerStage )
	{
		base.Initiate( runnerStage );
		// The spike's own first hit collider is passed to every orb, so its shots do not collide
		// with the spike that fires them.
		IgnoreColliderArray = new Collider[] { HitColliders[0].Collider };
		EnableAllColliders( false );
	}

	public void ChargeUpAndFire()
	{
		// IsFiring stays true until the routine ends, so calls made during a charge are dropped
		// instead of stacking extra volleys.
		if ( !IsFiring )
		{
			StartCoroutine( RoutineChargeUpAndFire() );
		}
	}

	public void Go()
	{
		EnableAllColliders( true );
	}

	private IEnumerator RoutineChargeUpAndFire()
	{
		int state = 0;
		float timer = 0f;
		float[] angleOffset = new float[] { 0, -25f, 25f };
		float fireSpeed = 5.5f;
		ChargeUpLightning.Go();
		SoundPlayer.PlaySound( ChargeUpSound, CentralPoint );
		IsFiring = true;
		// If the spike dies during the charge, the loop ends without firing, and the lightning is
		// still stopped after the loop.
		while ( IsAlive && state < 1 )
		{
			if ( state == 0 )
			{
				timer += Time.deltaTime;
				if ( timer >= 1f )
				{
					SoundPlayer.PlaySound( FireSound, CentralPoint );
					Vector3 dir = RunnerStage.GetFlattenedZDir( transform.up, Parent.PersonalForward );
					Vector3 shotPosition = RunnerStage.GetFlattenedZPosition( CentralPoint, Parent.PersonalForward );
					for ( int i = 0; i < angleOffset.Length; i++ )
					{
						// Offsets of 0, -25 and 25 degrees about the world Z axis give a centre
						// orb flanked by two angled ones.
						Vector3 shotDir = Quaternion.AngleAxis( angleOffset[i], Vector3.forward ) * dir;
						Projectile projectile = RunnerStage.FirePooledProjectile( PooledProjectileType.ElectricOrb, shotPosition, shotDir, Parent.PersonalForward, transform, AttackerType.Enemy, fireSpeed, false, IgnoreColliderArray );
						if ( projectile && projectile.IsAlive )
						{
							projectile.EntityUnregisteredFunction = DragonMech.ProjectileDestroyed;
							DragonMech.ProjectileList.Add( projectile );
						}
					}
					ChargeUpLightning.Stop();
					state++;
					timer = 0f;
				}
			}
			yield return null;
		}

		IsFiring = false;
		ChargeUpLightning.Stop();
	}

	protected override void RunDeathAction( DamageData damageData )
	{
		base.RunDeathAction( damageData );
		DragonMech.SpikeDestroyed( this );
		StartCoroutine( RoutineDeath() );
	}

	private IEnumerator RoutineDeath()
	{
		ChargeUpLightning.Go();
		yield return new WaitForSeconds( 0.6f );
		ChargeUpLightning.Stop();
	}
}
