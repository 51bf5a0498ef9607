/*
 * Runs a boss that alternates between two attack cycles until it dies: one launches worms, and the
 * other opens its belly, fires randomized volleys of pooled shots, and ends with a large plasma
 * ball once the XylaMech reports failure. ET_StartAI starts the music, colliders and boss bar,
 * then begins the worm cycle after half a second. SetActivity and NextActivity swap the cycle
 * coroutines, and each cycle hands over to the other when it ends. Belly opening is a 0 to 1 value
 * moved by a coroutine and applied to two bones in a late-update callback. On death, tracked shots
 * and worms are killed and a timed defeat sequence plays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hern : Character
{
	#region Inspector

	[SerializeField]
	GameObject WormObj;
	[SerializeField]
	Collider TerrainCollider;
	[SerializeField]
	ParticleSystem LaunchFlamePTFX;

	[SerializeField] Transform[] BellyBoneArray;
	[SerializeField] EventTrigger DefeatedTrigger;
	[SerializeField] Transform BellyTurret;
	[SerializeField] ChargeUpFX BellyChargeUp;
	[SerializeField] SoundData OpenBellySound;
	[SerializeField] SoundData CloseBellySound;
	[SerializeField] PooledPTFX PreExplosionPTFX;

	[SerializeField] SoundData[] VocalSoundArray;

	[SerializeField] ProjectilePool HernShotPool;
	[SerializeField] GameObject BigPlasmaBallObj;

	[SerializeField] Transform HernRemainsTrans;
	[SerializeField] Transform ExplodePointTrans;

	[SerializeField] Transform XylaAimPointTrans;
	[SerializeField] Transform XylaEscapePointTrans;

	[SerializeField] ResistanceFighterManager FighterManager;

	[SerializeField] bool DeathTest;

	List<Entity> ShotList { get; set; }
	/// <summary>
	/// Index 1 of HitColliders is the belly. It starts disabled and is enabled only while
	/// OpenBelly(true) is in effect, so the belly can be hit only when open.
	/// </summary>
	HitCollider BellyCollider { get { return this.HitColliders[1]; } }
	public override Vector3 PersonalRight { get; set; }

	float BellyOpenCurrent { get; set; }

	LateUpdater LateUpdater { get; set; }

	HernActivityType ActivityStatus { get; set; }

	/// <summary>
	/// Angles in degrees, built once in Spawn. Each volley works on a copy and removes the angles
	/// it uses, so every angle fires once per volley in random order.
	/// </summary>
	List<float> ShotAngleList { get; set; }
	List<Entity> WormList { get; set; }

	/// <summary>
	/// The first belly opening waits 3 s before firing instead of 1.4 s.
	/// </summary>
	bool HasAlreadyOpenedBellyBefore { get; set; }

	XylaMech XylaMech { get { return this.FighterManager.XylaMech; } }
	/// <summary>
	/// Set when the XylaMech fails during a belly cycle. If it stays false and the difficulty is
	/// not Easy, RoutineDefeated unlocks the achievement.
	/// </summary>
	bool XylaWasHit { get; set; }

	const float BellyOpenDuration = 0.4f;

	const string ROUTINE_BELLY_OPEN = "RoutineBellyOpen";

	/// <summary>
	/// Z rotations in degrees for the two belly bones, interpolated in UpdateLate by the eased
	/// BellyOpenCurrent.
	/// </summary>
	const float BellyUpperAngleOpen = -33f - 5f;
	const float BellyUpperAngleClosed = -13f;
	const float BellyLowerAngleOpen = 15f;
	const float BellyLowerAngleClosed = -25f;

	const string HERN_SHAKE = "Hern";

	#endregion

	/// <summary>
	/// Indexes into VocalSoundArray, which must hold at least four entries.
	/// </summary>
	const int VSLOT_ENTRANCE = 0;
	const int VSLOT_FIRE = 1;
	const int VSLOT_SINGLESHOT = 2;
	const int VSLOT_DEATH = 3;




	private enum HernActivityType
	{
		Intro,
		BellyShot,//Main
		Whisper,
	}

	public override void Initiate( RunnerStage runnerStage )
	{
		base.Initiate( runnerStage );

		this.BellyChargeUp.BaseInitiate( runnerStage );
	}

	public override void Spawn( SpawnType spawnType )
	{
		base.Spawn( spawnType );

		this.ShotList = new List<Entity>();
		this.WormList = new List<Entity>();

		// Registers one phase threshold. RoutineWhisper launches a third worm while PhaseCurrent
		// is 1.
		this.AddPhases( new float[] { 0.35f } );

		this.PersonalUp = this.MainRouteUp;
		this.PersonalForward = this.MainRouteForward;
		this.PersonalRight = this.MainRouteRight;

		int shotCount = 0;

		float scale = 100f;

		switch( this.DifficultyLevel )
		{
			case DifficultyType.Easy:
				shotCount = 6;
				break;
			case DifficultyType.Normal:
			case DifficultyType.Hard:
				shotCount = 8;
				break;
		}

		// Spreads the shots over a range of 100: Easy gives 100 / 6 ≈ 16.7 per shot and Normal or
		// Hard gives 100 / 8 = 12.5. The angles are then shifted down by 20.
		float interval = scale / shotCount;

		this.ShotAngleList = new List<float>();
		for( int i = 0; i < shotCount; i++ )
		{
			this.ShotAngleList.Add( Calculations.GetSpacedPosition( i, shotCount, interval ) - 20f );
		}

		// Unparents the pool so it stops following this object's transform. The pool is destroyed
		// on its own at the end of RoutineDefeated.
		this.HernShotPool.transform.SetParent( null );
		this.HernShotPool.transform.position = Vector3.zero;
		this.HernShotPool.transform.localEulerAngles = Vector3.zero;
		this.HernShotPool.Initiate( this.RunnerStage, false );


		// UpdateLate runs in the late-update step, after animation, so the belly bone angles it
		// sets override the animated ones.
		this.LateUpdater = gameObject.AddComponent<LateUpdater>();
		this.LateUpdater.LateUpdateFunction = UpdateLate;

		this.IsVisible = true;

	}


	public void ET_StartAI()
	{
		this.SoundPlayer.MusicController.PlayMiniBossMusic();

		EnableAllColliders( true );
		// The belly stays unhittable until it opens.
		this.BellyCollider.EnableCollider( false );

		AddBossBar( BossType.Hern, false );

		this.SoundPlayer.PlaySound( this.VocalSoundArray[ VSLOT_ENTRANCE ] );

		StartCoroutine( RoutineStartUp() );
	}

	IEnumerator RoutineStartUp()
	{
		yield return new WaitForSeconds( 0.5f );

		// Prevents the worm cycle from starting if the boss died during the delay.
		if( this.IsAlive )
		{
			SetActivity( HernActivityType.Whisper );
		}
	}



	#region Activity State

	/// <summary>
	/// A coroutine starts only when the activity actually changes, so repeating the current
	/// activity does nothing. Intro starts no coroutine.
	/// </summary>
	void SetActivity( HernActivityType newActivityStatus )
	{
		if( ActivityStatus != newActivityStatus )
		{
			ActivityStatus = newActivityStatus;

			switch( ActivityStatus )
			{
				case HernActivityType.BellyShot:
					StartCoroutine( RoutineBellyShot() );
					break;

				case HernActivityType.Whisper:
					StartCoroutine( RoutineWhisper() );
					break;
			}
		}
	}

	void NextActivity()
	{
		switch( ActivityStatus )
		{
			case HernActivityType.BellyShot:
				SetActivity( HernActivityType.Whisper );
				break;
			case HernActivityType.Whisper:
				SetActivity( HernActivityType.BellyShot );
				break;
		}
	}

	#endregion







	/// <summary>
	/// State machine: 0 opens the belly, 1 starts the charge-up, 2 waits fireDelayTime, 3 fires a
	/// volley, 4 waits for the next volley or the XylaMech's failure, 5 fires the big ball, 6
	/// closes the belly and switches to Whisper. States 3 and 4 repeat until failure, and the loop
	/// also exits when the activity changes.
	/// </summary>
	IEnumerator RoutineBellyShot()
	{
		float timer = 0f;
		int state = 0;

		float shotInterval = 0.16f;
		int shotCurrent = 0;
		List<float> shotAngleList = null;

		float fireDelayTime = 1.4f;

		if( !this.HasAlreadyOpenedBellyBefore )
		{
			fireDelayTime = 3f;
			this.HasAlreadyOpenedBellyBefore = true;
		}

		float volleyInterval = 3f;
		if( this.DifficultyLevel == DifficultyType.Hard )
		{
			volleyInterval = 2.4f;
		}

		while( IsAlive && this.ActivityStatus == HernActivityType.BellyShot )
		{
			// While Stage.CanUpdate is false, timers stop but the coroutine keeps yielding each
			// frame.
			if( Stage.CanUpdate )
			{
				timer += Time.deltaTime;

				switch( state )
				{
					case 0:
						if( timer >= 0.5f )
						{
							OpenBelly( true );
							SoundPlayer.PlaySound( this.VocalSoundArray[ VSLOT_FIRE ] );
							this.XylaMech.SetToHernAttackPoint( this, this.XylaAimPointTrans.transform.position );

							timer = 0f;
							state++;
						}
						break;

					case 1:
						if( timer >= 0.5f )
						{
							this.BellyChargeUp.Play();
							timer = 0f;
							state++;
						}
						break;

					case 2:
						if( timer >= fireDelayTime )
						{
							shotAngleList = new List<float>( this.ShotAngleList );

							//play firing/recharge sound
							this.SoundPlayer.PlaySound( this.VocalSoundArray[ VSLOT_SINGLESHOT ] );

							// Presetting timer to shotInterval makes the first shot fire on the
							// next frame. On Normal, 8 shots at 0.16 s intervals span about 1.12
							// s.
							timer = shotInterval;
							state++;
						}
						break;

					case 3:
						if( timer >= shotInterval )
						{
							timer = 0f;
							shotCurrent++;

							//Get Direction
							int id = Random.Range( 0, shotAngleList.Count );
							// Rotates -PersonalRight about PersonalForward by a random remaining
							// angle, so each shot leaves in a different direction within the
							// spread.
							Vector3 dir = Quaternion.AngleAxis( shotAngleList[id], this.PersonalForward ) * -this.PersonalRight;
							shotAngleList.RemoveAt( id );


							Projectile p = this.HernShotPool.PullProjectile();
							if( p != null )
							{
								if( this.XylaMech.XylaIsAttacking )
								{
									p.SpecialTarget = this.XylaMech;
								}
								else
								{
									p.SpecialTarget = null;
								}

								this.ShotList.Add( p );
								p.EntityUnregisteredFunction = HernShotDestroyed;

								// The shot spawns 0.5 units along its direction, with speed 6 ×
								// 0.45–1.1, giving 2.7 to 6.6.
								p.Fire( this.BellyTurret.transform.position + dir * 0.5f, dir, this.PersonalForward, this.BellyTurret.transform, AttackerType.Enemy, 6f * Random.Range( 0.45f, 1.1f ), true );
							}

							// Compares against the full list's count. Pulls that return null still
							// count, so a volley always ends after shotCount attempts.
							if( shotCurrent == this.ShotAngleList.Count )
							{
								shotCurrent = 0;
								state++;
							}
						}
						break;

					case 4:
						// Failure is checked only here, so a failure during a volley takes effect
						// after that volley finishes. It takes priority over starting another
						// volley.
						if( this.XylaMech.XylaHasFailed )
						{
							this.XylaWasHit = true;
							timer = 0f;
							state++;
						}
						else if( timer >= volleyInterval )
						{
							shotAngleList = new List<float>( this.ShotAngleList );

							//play firing/recharge sound
							timer = shotInterval;
							this.SoundPlayer.PlaySound( this.VocalSoundArray[ VSLOT_SINGLESHOT ] );

							state = 3;
						}
						break;

					case 5:
						if( timer >= 0.9f )
						{
							this.BellyChargeUp.Stop();

							// The big ball is instantiated rather than pooled, but it is added to
							// ShotList so a death can still kill it.
							Vector3 bigShotPosition = this.RunnerStage.GetFlattenedZPosition( this.BellyTurret.transform.position, this.PersonalForward );

							Projectile p = ( (GameObject) GameObject.Instantiate( this.BigPlasmaBallObj ) ).GetComponent<Projectile>();

							ShotList.Add( p );
							p.EntityUnregisteredFunction = HernShotDestroyed;

							this.RunnerStage.CamStage.CamFX.BloomExplosion( new BloomExplosionData( 15, 7f, 0.2f, 0.5f, 0.7f, BloomColourType.Cyan ) );

							p.InitiateAndFire( this.RunnerStage, bigShotPosition, -PersonalRight, PersonalForward, this.BellyTurret, AttackerType.Enemy, 0f, true );

							this.SoundPlayer.PlaySound( this.VocalSoundArray[ VSLOT_FIRE ] );

							timer = 0f;
							state++;
						}
						break;

					case 6:
						if( timer >= 1.3f )
						{
							timer = 0f;
							state++;

							// SetActivity below changes ActivityStatus, so the while condition
							// ends the loop. State 7 has no case.
							this.XylaMech.HernFinishedBigPlasmaBall();

							OpenBelly( false );

							SetActivity( HernActivityType.Whisper );
						}
						break;
				}
			}

			yield return null;
		}

		// After an activity change, the belly was already closed by case 6 or by
		// StopTakingBeamDamage. Only death still needs the charge-up stopped.
		if( !IsAlive )
		{
			this.BellyChargeUp.Stop();
		}
	}

	/// <summary>
	/// Ends a belly cycle early. Even if the activity is already Whisper and SetActivity does
	/// nothing, the belly still closes.
	/// </summary>
	public void StopTakingBeamDamage()
	{
		if( IsAlive )
		{
			SetActivity( HernActivityType.Whisper );
			OpenBelly( false );
			this.BellyChargeUp.Stop();
		}
	}


	void OpenBelly( bool open )
	{
		// Stopping by name cancels any open or close still running, so two animations never fight
		// over BellyOpenCurrent. Stopping by name only works because the coroutine is started by
		// name.
		StopCoroutine( ROUTINE_BELLY_OPEN );
		StartCoroutine( ROUTINE_BELLY_OPEN, open );

		this.BellyCollider.EnableCollider( open );

		//play sound

		if( open )
		{
			this.SoundPlayer.PlaySound( this.OpenBellySound );
		}
		else
		{
			this.SoundPlayer.PlaySound( this.CloseBellySound );
		}
	}

	IEnumerator RoutineBellyOpen( bool open )
	{
		float targetTimer = 1f;

		if( !open )
		{
			targetTimer = 0f;
		}

		// MoveTowards lands exactly on the target, so this equality test ends the loop. A full
		// open or close takes 0.4 s, and reversing halfway takes 0.2 s.
		while( this.BellyOpenCurrent != targetTimer )
		{
			if( Stage.CanUpdate )
			{
				this.BellyOpenCurrent = Mathf.MoveTowards( this.BellyOpenCurrent, targetTimer, Time.deltaTime / BellyOpenDuration );
			}

			yield return null;
		}
	}

	public override void UpdateLate()
	{
		// For example, BellyOpenCurrent 0.5 eases to 0.5, giving an upper bone angle of lerp(-13,
		// -38, 0.5) = -25.5 and a lower one of lerp(-25, 15, 0.5) = -5.
		float transformValue = Calculations.GetEaseValue( this.BellyOpenCurrent, EaseType.EaseInOutSine );

		this.BellyBoneArray[ 0 ].transform.localEulerAngles = new Vector3( 0f, 0f, Mathf.Lerp( BellyUpperAngleClosed, BellyUpperAngleOpen, transformValue ) );
		this.BellyBoneArray[ 1 ].transform.localEulerAngles = new Vector3( 0f, 0f, Mathf.Lerp( BellyLowerAngleClosed, BellyLowerAngleOpen, transformValue ) );
	}









	/// <summary>
	/// States: 0 waits 1.5 s and plays the attack animation, 1 waits 0.5 s, 2 launches one worm
	/// every 2 s until volleySize reaches zero, 3 returns to idle after 1.2 s, and 4 waits up to
	/// 3.9 s but leaves after 0.8 s once every worm is gone.
	/// </summary>
	IEnumerator RoutineWhisper()
	{
		float timer = 0f;
		int state = 0;

		int volleySize = 2;
		float volleyInterval = 2f;

		if( this.PhaseCurrent == 1 )
		{
			volleySize = 3;
		}


		while( IsAlive && state < 5 )
		{
			if( Stage.CanUpdate )
			{
				timer += Time.deltaTime;

				switch( state )
				{
					case 0:
						if( timer >= 1.5f )
						{
							state++;
							timer = 0f;
							//play anim
							PlayAnim( Constants.AnimationStates.Attack_1, 0.3f );
						}
						break;

					case 1:
						if( timer >= 0.5f )
						{
							state++;
							// Starting at volleyInterval makes the first worm launch on the next
							// frame. With two worms, the second follows 2 s later.
							timer = volleyInterval;
						}
						break;

					case 2:
						if( timer >= volleyInterval )
						{
							this.LaunchFlamePTFX.Play();

							//Spawn Worm
							Vector3 wormStartPoint = this.RunnerStage.GetFlattenedZPosition( this.TurretPoint, this.PersonalForward );
							Vector3 wormDirection = this.RunnerStage.GetFlattenedZDir( this.TurretDir, this.PersonalForward );

							HernWorm w = this.RunnerStage.SpawnEnemy( WormObj ).GetComponent<HernWorm>();
							// The callback removes the worm from WormList, which the early exit in
							// state 4 relies on.
							w.EntityUnregisteredFunction = WormDestroyed;
							this.WormList.Add( w );
							w.Go( wormStartPoint, wormDirection, -PersonalRight, PersonalForward, 5.7f );



							timer = 0f;
							volleySize--;
							if( volleySize == 0 )
							{
								state++;
							}
						}
						break;

					case 3:
						if( timer >= 1.2f )
						{
							PlayAnim( Constants.AnimationStates.Idle, 0.35f );

							state++;
							timer = 0f;
						}
						break;

					case 4:
						if( timer >= 3.9f )
						{
							state++;
							timer = 0f;
						}
						else if( timer > 0.8f )
						{
							if( this.WormList.Count == 0 )
							{
								state++;
								timer = 0f;
							}
						}
						break;
				}
			}

			yield return null;
		}

		// ActivityStatus is still Whisper here, so NextActivity switches to BellyShot.
		if( IsAlive )
		{
			NextActivity();
		}
	}

	public Vector3 GetXylaEscapePoint
	{
		get
		{
			return this.XylaEscapePointTrans.transform.position;
		}
	}

	void WormDestroyed( Entity worm )
	{
		if( this.WormList.Contains( worm ) )
		{
			this.WormList.Remove( worm );
		}
	}

	void HernShotDestroyed( Entity hernShot )
	{
		if( this.ShotList.Contains( hernShot ) )
		{
			this.ShotList.Remove( hernShot );
		}
	}


	protected override void RunDeathAction( DamageData damageData )
	{
		base.RunDeathAction( damageData );

		PlayAnim( Constants.AnimationStates.Idle, BellyOpenDuration );

		DamageData terrainDD = new DamageData();

		//Stop Shot FX
		while( ShotList.Count > 0 )
		{
			// These loops end only if each Kill triggers the unregister callback set when the
			// entity was added, which removes it from the list.
			this.ShotList[ 0 ].Kill( terrainDD );
		}

		while( WormList.Count > 0 )
		{
			this.WormList[ 0 ].Kill( terrainDD );
		}

		this.RunnerStage.UISystem.TextManager.CancelTextBox();

		this.LaunchFlamePTFX.Stop();
		this.PreExplosionPTFX.Go( this.RunnerStage, true );

		// The belly is shown open during the death, but its collider is disabled so it can no
		// longer be hit.
		OpenBelly( true );
		this.BellyCollider.EnableCollider( false );

		StartCoroutine( RoutineDefeated() );
	}

	/// <summary>
	/// After 2.4 s the death sound and animation play. After 1.4 s more, the trigger fires and the
	/// stage moves on, and 5 s after that the shot pool is destroyed.
	/// </summary>
	IEnumerator RoutineDefeated()
	{
		yield return new WaitForSeconds( 2.4f );

		SoundPlayer.PlaySound( this.VocalSoundArray[ VSLOT_DEATH ] );
		this.SoundPlayer.MusicController.FadeOutMusic( 8f );

		PlayAnim( Constants.AnimationStates.Death, 0.7f );
		this.PreExplosionPTFX.Stop( 0.2f );

		yield return new WaitForSeconds( 1.4f );

		DefeatedTrigger.Trigger( RunnerStage );

		this.RunnerStage.AutoMoveToNextNode( 2.5f );

		if( !this.XylaWasHit )
		{
			if( this.DifficultyLevel != DifficultyType.Easy )
			{
				this.RunnerStage.AchievementManager.UnlockAchievement( AchievementType.DEFEATED_HERN );
			}
		}

		yield return new WaitForSeconds( 5f );

		Destroy( this.HernShotPool.gameObject );
	}

	public void ET_ShakeBeforeBurst()
	{
		this.PreExplosionPTFX.Go( this.RunnerStage, true );
		// The shake is tagged with HERN_SHAKE so ET_Burst can stop exactly this shake.
		this.MeshFX.Shaker.Shake( 0.15f, 0f, HERN_SHAKE );
	}

	public void ET_Burst()
	{
		this.PreExplosionPTFX.Stop( 0.2f );
		this.MeshFX.Shaker.StopShake( HERN_SHAKE );
		Animator.enabled = false;

		Explode();
	}

	/// <summary>
	/// Hides the body, flashes the screen white, scatters parts from ExplodePointTrans and reveals
	/// the remains object.
	/// </summary>
	public override void Explode()
	{
		base.Explode();

		IsVisible = false;

		this.RunnerStage.CreateFlashFade( FaderColour.White, 0.6f, 0.25f );

		this.ExplodingPartManager.Explode( this.RunnerStage, this.ExplodePointTrans.transform.position, new DamageData(), false );

		this.HernRemainsTrans.gameObject.SetActive( true );
	}
}
