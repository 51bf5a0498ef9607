/*
 * Runs the dragon mech body's missile barrage and its two hinged covers. SetupBody must run before
 * firing: it stores the covers' rest rotations and creates one DragonMechMissile per turret.
 * StartFiringMissiles opens the covers and waits a second. It then launches one missile per turret
 * every 0.1 s, with growing lock-on delays and spread player angles, waits nine seconds, closes
 * the covers and clears IsFiringMissiles. Damage to the body goes to the DragonMech, and the
 * part's own HP is refilled.
 */
using UnityEngine;
using System.Collections;

public class DragonMechBody : BodyPart
{
	private const float MissileCoverOpenAngle = 100f;
	private Vector3[] MissileCoverBaseRotationArray { get; set; }
	private float OpenAmount { get; set; }
	private DragonMechMissile[] MissileArray { get; set; }
	[SerializeField] Transform[] MissileCoverBoneArray = default;
	[SerializeField] private DragonMech DragonMech = default;
	[SerializeField] private GameObject MissileObj = default;
	[SerializeField] private Transform[] MissileTurretArray = default;
	[SerializeField] private SoundData OpenCoversSound = default;

	public void SetupBody()
	{
		foreach ( HitCollider hc in HitColliders )
		{
			// Hits on the body count for half damage.
			hc.DamageMultiplier = 0.5f;
		}

		MissileCoverBaseRotationArray = new Vector3[] { MissileCoverBoneArray[0].transform.localEulerAngles, MissileCoverBoneArray[1].transform.localEulerAngles };
		MissileArray = new DragonMechMissile[MissileTurretArray.Length];

		for ( int i = 0; i < MissileArray.Length; i++ )
		{
			DragonMechMissile missile = Instantiate( MissileObj ).GetComponent<DragonMechMissile>();
			missile.Initiate( RunnerStage );
			missile.SetupMissile( DragonMech );
			MissileArray[i] = missile;
		}
	}

	public bool IsFiringMissiles { get; set; }

	public void StartFiringMissiles()
	{
		IsFiringMissiles = true;
		StartCoroutine( RoutineMissileSequence() );
	}

	private IEnumerator RoutineMissileSequence()
	{
		int state = 0;
		float timer = 0f;
		float fireInterval = 0.1f;
		int missileCurrent = 0;
		float angle360 = 360;
		float playerAngleOffset = UnityEngine.Random.Range( 0, angle360 );
		float lockOnWaitDelayDefault = 3f;
		float lockOnWaitDelay = lockOnWaitDelayDefault;
		OpenMissileCovers( true );
		while ( state < 3 && Parent.IsAlive )
		{
			if ( Stage.CanUpdate )
			{
				timer += Time.deltaTime;
				switch ( state )
				{
					case 0:
						if ( timer >= 1f )
						{
							state++;
							// Setting timer to 1 instead of 0 fires the first missile on the next
							// frame, because 1 already exceeds the 0.1 s interval.
							timer = 1f;
						}
						break;
					case 1:
						if ( timer >= fireInterval )
						{
							timer = 0f;
							Transform turret = MissileTurretArray[missileCurrent];
							float deployTimeVariation = UnityEngine.Random.Range( 0.5f, 2.5f );
							MissileArray[missileCurrent].Launch( turret, lockOnWaitDelay, playerAngleOffset, deployTimeVariation );
							// Each next missile aims 80 to 120 degrees further round the player,
							// wrapped into 0 to 360; for example 300 + 100 = 400 becomes 40.
							playerAngleOffset += UnityEngine.Random.Range( 80f, 120f );
							if ( playerAngleOffset >= angle360 )
							{
								playerAngleOffset -= angle360;
							}
							missileCurrent++;
							// Each launch adds a little less delay than the one before: 3 becomes
							// 3.293 after the first missile and 3.579 after the second, so
							// lock-ons are staggered.
							lockOnWaitDelay += ( 0.3f - ( 0.007f * missileCurrent ) );
							if ( missileCurrent == MissileArray.Length )
							{
								missileCurrent = 0;
								state++;
							}
						}
						break;
					case 2:
						// timer was reset at the last launch, so this waits nine seconds after
						// that launch before the covers close.
						if ( timer >= 9f )
						{
							missileCurrent = 0;
							lockOnWaitDelay = lockOnWaitDelayDefault;
							state++;
							timer = 0f;
						}
						break;
				}
			}
			yield return null;
		}
		OpenMissileCovers( false );
		IsFiringMissiles = false;
	}

	public void OpenMissileCovers( bool open )
	{
		SoundPlayer.PlaySound( OpenCoversSound );
		StartCoroutine( RoutineOpenMissileCovers( open ) );
	}

	private IEnumerator RoutineOpenMissileCovers( bool open )
	{
		float openDuration = 0.7f;
		bool finished = false;

		float target = 1f;

		if ( !open )
		{
			target = 0;
		}

		while ( !finished )
		{
			if ( Stage.CanUpdate )
			{
				// OpenAmount moves on from its current value, so reversing partway continues from
				// the present angle; a full sweep takes 0.7 s.
				OpenAmount = Mathf.MoveTowards( OpenAmount, target, Time.deltaTime / openDuration );
				// Both covers turn about their local X axis by up to 100 degrees, added to the
				// rest rotations captured in SetupBody.
				float angleY = OpenAmount * MissileCoverOpenAngle;
				Vector3 eulerAngle = new Vector3( angleY, 0f, 0f );
				MissileCoverBoneArray[0].transform.localEulerAngles = MissileCoverBaseRotationArray[0] + eulerAngle;
				MissileCoverBoneArray[1].transform.localEulerAngles = MissileCoverBaseRotationArray[1] + eulerAngle;

				if ( Mathf.Approximately( OpenAmount, target ) )
				{
					finished = true;
				}
			}

			yield return null;
		}
	}

	protected override DamageData DamageTaken( DamageData damageData )
	{
		damageData = base.DamageTaken( damageData );
		DragonMech.BodyPartDamaged( damageData.FinalDamage );
		// HP is refilled after every hit, so the damage is tallied by the DragonMech rather than
		// by this part's own health.
		HP = HPMax;
		return damageData;
	}
}
