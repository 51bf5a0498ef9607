/*
 * Drives a flying companion that trails the player along the route and attacks enemies on its own.
 * Initiate must run first to build the pools, impact effects and lightning strike. Appear then
 * starts four coroutines: a fixed-step movement loop, a per-frame animation and swivel loop, a
 * start-up delay that launches the firing state machine, and a fade-in. ActivityStatus is the
 * state they share: firing runs only while Active, while movement and animation keep running
 * through FadingOut until the fade-out sets Off. Animation events deliver the actual slash and
 * lightning hits and drive the sword trail, and Remove destroys everything the companion created.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ara;

public class AngelOfDestruction : Character {

	/*******************************/
	// SERIALIZE FIELDS
	/*******************************/
	[SerializeField]
	private SoundData AppearSound;

	/// <summary>
	/// Neither damage value is used directly; PowerUp copies one of them into SlashCollider.Damage.
	/// </summary>
	[SerializeField]
	private int SlashDamageNormal = 60;

	[SerializeField]
	private int SlashDamagePoweredUp = 80;

	/// <summary>
	/// Beam spawn points: a homing volley fires one projectile per turret, and the frenzy cycles
	/// through them in turn.
	/// </summary>
	[SerializeField]
	private Transform[] TurretArray;

	[SerializeField]
	private ParticleSystem[] ChargeUpPTFXArray;

	[SerializeField]
	private FlickeringLight ChargeUpLight;

	[SerializeField]
	private SoundData ChargeUpSound;

	[SerializeField]
	private SoundData FireBeamBarrageSound;

	[SerializeField]
	private SoundData SlashSound;

	[SerializeField]
	private GameObject SlashImpactObj;

	[SerializeField]
	private CircularMotionModule CircularMotionModule;

	[SerializeField]
	private ParticleSystem HairPTFX;

	[SerializeField]
	private Renderer HairRenderer;

	[SerializeField]
	private AraTrail SwordTrail;

	[SerializeField]
	private MeshRenderer SwordRenderer;

	[SerializeField]
	private ParticleSystem SwordOnPTFX;

	[SerializeField]
	private ChargeUpFX LightningChargeUpPTFX;

	[SerializeField]
	private PooledPTFX LightningFirePTFX;

	[SerializeField]
	private GameObject LightningStrikeObj;

	/// <summary>
	/// Index 0 serves ranks below 2 and index 1 serves rank 2 and up, so the array needs two
	/// entries once rank 2 is reached.
	/// </summary>
	[SerializeField]
	private ProjectilePool[] AngelHomingBeamPoolArray;

	[SerializeField]
	private ProjectilePool AngelFrenzyBeamPool;

	[SerializeField]
	private DamageCollider SlashCollider;



	[SerializeField]
	private SoundData SlashImpactSound;

	[SerializeField]
	private ParticleSystem PoweredUpPTFX;

	/*******************************/
	// PRIVATE
	/*******************************/
	private Vector3 FlightPosVelRef;
	/// <summary>
	/// Smoothing time for the SmoothDamp toward the follow target; ranged attacks raise the target
	/// to 6 to slow the companion down.
	/// </summary>
	private const float BasicFollowDuration = 2.2f;
	private const float ForwardOffset = 1.5f;
	/// <summary>
	/// Largest depth distance along PersonalForward between a target and PlayerAlignedPosition that
	/// FindTarget accepts.
	/// </summary>
	private const float AttackLimitZ = 2f;
	/// <summary>
	/// Three impact effects used as a ring buffer, indexed by SlashImpactCurrent.
	/// </summary>
	private PooledPTFX[] SlashImpactPTFX { get; set; }
	private LightningStrike LightningStrike{ get; set; }
	private ProjectilePool BeamPool{ get; set; }
	private AngelStateType ActivityStatus { get; set; }
	private Vector2 FollowPlayerOvalElipse { get; set; }
	private bool SwordIsSlashing { get; set; }


	// PROPERTIES
	private Player Player{ get; set; }
	/// <summary>
	/// Route-space position; RunnerStage.GetPosition3D turns it into a world position each fixed
	/// step.
	/// </summary>
	private Vector3 FlightPos2D { get; set; }
	private float FollowDuration { get; set; }
	private float FollowDurationTarget { get; set; }
	/// <summary>
	/// Angle in degrees, advanced 100 per second and wrapped below 360.
	/// </summary>
	private float FollowPlayerOvalAngle { get; set; }
	// OVERRIDES
	public override Vector3 PersonalForward{ get{ return RunnerStage.MainRouteData.ForwardDir; } }
	public override Vector3 PersonalUp{ get{ return RunnerStage.MainRouteData.UpDir; } }
	private float FlightAnimX { get; set; }




	private enum AngelStateType{
		Off,
		Active,
		FadingOut
	}

	private List<int> TargetLayers { get; set; }
	private float PitchAxis { get; set; }
	/// <summary>
	/// World position before the forward offset is added; it is the centre of the melee overlap
	/// tests and the reference for the depth test in FindTarget.
	/// </summary>
	private Vector3 PlayerAlignedPosition { get; set; }



	private enum AngelFollowType{
		FollowingPlayer,
		HoldingPosition,
		MissileFrenzy
	}
	private AngelFollowType FollowType { get; set; }

	/// <summary>
	/// Track the body's movement between sword-trail updates so the trail points can be shifted by
	/// the same amount.
	/// </summary>
	private Vector3 ParentPos { get; set; }
	private Vector3 PosDifference { get; set; }
	private int SlashImpactCurrent { get; set; }
	/// <summary>
	/// Seconds between ranged-attack checks: 3.6 normally, 3.2 when powered up.
	/// </summary>
	private float ShotInterval { get; set; }
	private bool IsPoweredUp { get; set; }

	int _RankCurrent;
	/// <summary>
	/// Setting a rank kills and destroys every projectile of the current pool, then selects pool 0
	/// for ranks 0–1 or pool 1 for rank 2 and up, and initiates it.
	/// </summary>
	private int RankCurrent {
		get{ return _RankCurrent; }
		set{
			
			// Set current rank
			if (BeamPool != null)
				BeamPool.KillAndDestroyAllProjectiles();

			int poolPreference = 0;
			if (value >= 2)
				poolPreference = 1;
			BeamPool = AngelHomingBeamPoolArray [poolPreference];
			BeamPool.Initiate(RunnerStage, true);
		}
	}

	/*******************************/
	// INIT
	/*******************************/
	public void Initiate(RunnerStage runnerStage, Player player){ 
		
		// General
		RunnerStage = runnerStage;
		Player = player;

		ChargeUpLight.Initiate();

		MeshFX.Initiate(runnerStage.ReferenceHolder);

		// Ignore inertia
		RB.interpolation = RigidbodyInterpolation.None;

		// Movement
		FollowPlayerOvalElipse = new Vector2 (0.5f, 1f);

		// Layers a collider must be on before FindTarget will pick it.
		TargetLayers = RunnerStage.ReferenceHolder.EnemyHitLayers;

		AngelFrenzyBeamPool.Initiate(RunnerStage, true);


		// Hidden until Appear; RoutineFade then scales the sword in.
		HairRenderer.enabled = false;
		SwordRenderer.enabled = false;
		MeshFX.IsVisible = false;
		// Set Up PTFX
		SlashImpactPTFX = new PooledPTFX[3];
		// Created once and reused in rotation by slash hits; RoutineRemove destroys them.
		for (int i = 0; i < SlashImpactPTFX.Length; i++){

			SlashImpactPTFX [i] = Instantiate(SlashImpactObj).GetComponent<PooledPTFX>();
			SlashImpactPTFX [i].Initiate(null, RunnerStage);
		}

		//Lightning strike
		LightningChargeUpPTFX.BaseInitiate(RunnerStage);
		// The strike is created outside the pools, so RoutineRemove removes it by hand.
		LightningStrike = Instantiate(LightningStrikeObj).GetComponent<LightningStrike>();
		LightningStrike.InitiateNonPooled(runnerStage, AttackerType.Player);

		// Registered here and unregistered in RoutineRemove, so the two calls stay paired.
		RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.AngelMissileImpact, true);

		// IsVisible is still false at this point, so no powered-up effect plays yet; Appear plays
		// it.
		PowerUp(CurrentGameData.IsPoweredUp);
	}

	/// <summary>
	/// Lightning damage grows by 5 per rank, e.g. rank 3 gives 25 + 15 = 40. This is the only place
	/// BeamPool is assigned, and Hide and the homing volley both use BeamPool.
	/// </summary>
	public void UpdateRank(int rank){

		LightningStrike.DamageCollider.Damage = 25 + rank * 5;

		RankCurrent = rank;
	}

	/// <summary>
	/// The chosen flag also reaches RoutineFiring, which picks lightning over a beam volley when it
	/// is set.
	/// </summary>
	public void PowerUp(bool powerUp){

		IsPoweredUp = powerUp;

		if (powerUp){

			SlashCollider.Damage = SlashDamagePoweredUp;
			ShotInterval = 3.2f;

			if (IsVisible)
				PoweredUpPTFX.Play();
		}
		else{
			SlashCollider.Damage = SlashDamageNormal;
			ShotInterval = 3.6f;
		}
	}

	/// <summary>
	/// Does nothing; Initiate, Appear and RoutineFade switch the renderers and dissolve themselves.
	/// </summary>
	protected override void SetVisibility(bool isVisible){ }

	public void Appear(){

		// Interpolation stays off while the body jumps to the player so the teleport is not
		// smoothed; it is turned back on once placement is finished.
		RB.interpolation = RigidbodyInterpolation.None;
		ActivityStatus = AngelStateType.Active;

		FollowType = AngelFollowType.FollowingPlayer;
		IsVisible = true;
		HairRenderer.enabled = true;
		HairPTFX.Play();

		Animator.enabled = true;
		PlayAnim(Constants.AnimationStates.Fly, 0f);

		SoundPlayer.PlaySound(AppearSound);

		FollowDuration = BasicFollowDuration;
		FollowDurationTarget = BasicFollowDuration;
		CircularMotionModule.EnableCircularMotion(1f, ForwardOffset);

		FlightPos2D = Player.Position;
		Position3D = RunnerStage.GetPosition3D (FlightPos2D);
		transform.position = Position3D;
		AxisPosition = RunnerStage.GetAxisPos (Position3D, PersonalUp, PersonalRight);

		FacingDir = Player.FacingDir;
		ForceFacingDir(Player.FacingDir);

		UpdateRotation();
		transform.rotation = Rotation;

		SwordRenderer.enabled = true;

		// Seeds the SmoothDamp velocity 5 units per second against the facing, so the companion
		// starts by drifting back behind the player.
		FlightPosVelRef = new Vector3 (-FacingDir * 5f, 0f, 0f);

		FlightAnimX = -1f;
		Animator.SetFloat("DirX", FlightAnimX);

		// Overrides the route-based rotation just computed; the fixed loop replaces it on its
		// first step.
		transform.rotation = Player.Rotation;
		RB.interpolation = RigidbodyInterpolation.Interpolate;

		// The movement, animation, start-up and fade routines run side by side and all stop on
		// ActivityStatus.
		StartCoroutine(RoutineUpdateFixed ());
		StartCoroutine (RoutineUpdate ());
		StartCoroutine(RoutineStartUp ());
		StartCoroutine(RoutineFade (true));

		if (IsPoweredUp)
			PoweredUpPTFX.Play();
	}


	public void Hide(){

		if (IsVisible){
			
			// The IsVisible guard makes repeated calls harmless; only the first one starts a
			// fade-out.
			IsVisible = false;

			EnableChargeUp (false);
			BeamPool.KillAllProjectiles();

			StopSlash();
			SwordOnPTFX.Stop();
			LightningChargeUpPTFX.Stop();

			PoweredUpPTFX.Stop();

			// FadingOut ends RoutineFiring right away but keeps both movement loops running while
			// the dissolve plays.
			ActivityStatus = AngelStateType.FadingOut;
			CircularMotionModule.EnableCircularMotion(0f, 1f);
			StartCoroutine(RoutineFade(false));
		}
	}

	// ROUTINES
	IEnumerator RoutineFade(bool com){

		// com true fades in and false fades out over 0.75 s. The normalized timer only advances
		// while Stage.CanUpdate, so a paused stage freezes the fade. Example: halfway through a
		// fade-out, state = 0.5, so the hair alpha is 0.25 and the sword scale is the eased value
		// of 0.5.
		float timer = 0f;
		float duration = 0.75f;
		MeshFX.Dissolver.Dissolve (!com, duration);

		float state = 0f;
		float easeState = 0f;
		while (timer < 1f){
			if (Stage.CanUpdate){

				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				state = timer;
				if (!com)
					state = 1-timer;

				HairRenderer.material.SetColor("_TintColor", new Color(1f, 1f, 1f, state * 0.5f));

				easeState = Calculations.GetEaseValue(state, EaseType.EaseInOutSine);

				// Update sword scale
				SwordRenderer.transform.localScale = new Vector3(easeState, easeState, easeState);
			}
			yield return null;
		}

		// Only a fade-out ends in Off, which is what ends RoutineUpdate and RoutineUpdateFixed.
		if (!com){
			SwordRenderer.enabled = false;
			HairPTFX.Stop();
			HairRenderer.enabled = false;
			RB.interpolation = RigidbodyInterpolation.None;
			Animator.enabled = false;
			ActivityStatus = AngelStateType.Off;
		}
	}

	public void Remove(){
		Hide();
		StartCoroutine(RoutineRemove());
	}
	/// <summary>
	/// The 2.5 s wait outlasts the 0.75 s fade-out that Hide starts, so objects are destroyed after
	/// the dissolve ends.
	/// </summary>
	IEnumerator RoutineRemove(){

		yield return new WaitForSeconds(2.5f);

		LightningStrike.Remove();

		for (int i = 0; i < SlashImpactPTFX.Length; i++)
			Destroy(SlashImpactPTFX[i].gameObject);

		Destroy(AngelFrenzyBeamPool.gameObject);
		for (int i = 0; i < AngelHomingBeamPoolArray.Length; i++)
			Destroy(AngelHomingBeamPoolArray[i].gameObject);

		RunnerStage.ObjectPool.RemovePTFXPool(PooledPTFXType.AngelMissileImpact);

		Destroy(gameObject);
	}

	/// <summary>
	/// Waits 1.2 s of unpaused time before firing starts, and gives up if the companion is hidden
	/// first.
	/// </summary>
	IEnumerator RoutineStartUp(){

		float timer = 0f;
		float duration = 1.2f;
		while (timer < 1f && ActivityStatus == AngelStateType.Active){
			if (Stage.CanUpdate)
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
			yield return null;
		}

		if (ActivityStatus == AngelStateType.Active)
			StartCoroutine (RoutineFiring ()); 
	}

	/// <summary>
	/// FollowDuration moves 8 per second toward its target, so going from 2.2 to 6 takes about
	/// 0.475 s. FlightAnimX is the route velocity times FacingDir times 0.4, clamped, so 2.5 units
	/// per second forward already gives 1.
	/// </summary>
	IEnumerator RoutineUpdate(){

		float swivelSpeedRef = 0f;

		while (ActivityStatus == AngelStateType.Active || ActivityStatus == AngelStateType.FadingOut){
			if (Stage.CanUpdate){

				if (FollowDuration != FollowDurationTarget)
					FollowDuration = Mathf.MoveTowards(FollowDuration, FollowDurationTarget, Time.deltaTime * 8f);

				FlightAnimX = Mathf.Clamp(FlightPosVelRef.x * FacingDir * 0.4f, -1f, 1f);
				Animator.SetFloat("DirX", FlightAnimX);

				SwivelAngle = Mathf.SmoothDamp(SwivelAngle, SwivelAngleTarget, ref swivelSpeedRef, 0.275f);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Steps once per physics update through RunnerStage.YieldFixedUpdate. At 100 degrees per
	/// second the oval orbit completes every 3.6 s. HoldingPosition sets no target, so the last
	/// target position is kept.
	/// </summary>
	IEnumerator RoutineUpdateFixed(){

		Vector3 targetFlightPos = Vector3.zero;

		float catchUpVel = 0f;
		float catchUpVelRef = 0f;
		Vector2 missileFrenzyTargetPoint = new Vector2(-5f, 0f);

		// Update vars
		while (ActivityStatus == AngelStateType.Active || ActivityStatus == AngelStateType.FadingOut){
			if (Stage.CanUpdate){

				FollowPlayerOvalAngle += Time.deltaTime * 100f;
				if (FollowPlayerOvalAngle >= 360f)
					FollowPlayerOvalAngle -= 360f;
				
				Vector2 ovalPosition = Calculations.GetPointAroundOval(ForwardOffset + 0.5f, -FollowPlayerOvalAngle, FollowPlayerOvalElipse);

				switch (FollowType){

				case AngelFollowType.FollowingPlayer:
					// Player position, pushed 2 units (ForwardOffset + 0.5) behind the facing
					// direction, plus the oval point in x and along PersonalUp.
					targetFlightPos = RunnerStage.Player.Position 
						+ (Vector3.right * (ovalPosition.x + (ForwardOffset+0.5f) * -FacingDir)) 
						+ (PersonalUp * ovalPosition.y);
					break;

				case AngelFollowType.MissileFrenzy:
					targetFlightPos = (Vector3)missileFrenzyTargetPoint;
					break;
				}

				// catchUpVel eases toward the camera speed over 0.75 s. The gap is subtracted
				// along the camera axis, so a speeding camera leaves the companion behind, and the
				// gap closes to zero at a steady speed.
				catchUpVel = Mathf.SmoothDamp(catchUpVel, RunnerStage.CamSpeedFinal, ref catchUpVelRef, 0.75f);
				FlightPos2D -= RunnerStage.CameraAxisDir  * (RunnerStage.CamSpeedFinal - catchUpVel) * Time.deltaTime;
				FlightPos2D = Vector3.SmoothDamp(FlightPos2D, targetFlightPos, ref FlightPosVelRef, FollowDuration); 

				PlayerAlignedPosition = RunnerStage.GetPosition3D (FlightPos2D) + CircularMotionModule.UpdateCircularMotion (PersonalUp, PersonalRight);
				// PersonalForward times ForwardOffset adds the depth offset on top of the
				// circular-motion offset.
				Position3D = PlayerAlignedPosition + PersonalForward * ForwardOffset;

				AxisPosition = RunnerStage.GetAxisPos (Position3D, PersonalUp, PersonalRight);

				RB.MovePosition(Position3D);
				UpdateRotation();
				RB.MoveRotation(Rotation);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// State machine: 0 waits for ShotInterval, 1 searches every 0.3 s, 10 slashes, 15 casts
	/// lightning, 20–21 fire a homing volley, 30–31 run the missile frenzy. timer measures time
	/// spent in the current state.
	/// </summary>
	IEnumerator RoutineFiring(){

		int state = 0;
		float timer = 0f;

		// Search targets
		float targetCheckInterval = 0.3f;
		HitCollider targetHitCollider = null;

		float firingTimer = 0f;

		float updateTurnCounter = 0f;

		bool poweredUp = false;

		float slowDownFollowDuration = 6f;

		// Missile Frenzy
		float camSpeedMissileFrenzy = 10f;
		int missileFrenzyVolleySize = 6;
		int missileFrenzyCount = 0;
		float missileFireInterval = 0.12f;
		float missileVolleyInterval = 1.9f;
		int frenzyTurretCount = 0;
		int frenzySpiralDir = 1;
		float frenzyMissileAngleLimit = 30f;

		while (ActivityStatus == AngelStateType.Active){
			if (Stage.CanUpdate){

				// The companion only turns to match the player after 0.4 s of mismatch. FacingDir
				// 0, held during attacks, is exempt.
				if (FacingDir != Player.FacingDir && FacingDir != 0){
					updateTurnCounter += Time.deltaTime;
					if (updateTurnCounter >= 0.4f)
						SetFacingDir(Player.FacingDir);
				}
				else if (updateTurnCounter > 0f)
					updateTurnCounter = 0f;
				
				timer += Time.deltaTime;

				switch (state){

				// Slash cooldown
				case 0:
				case 1:
					if (state == 0){
						firingTimer += Time.deltaTime;
						if (firingTimer >= ShotInterval){
							firingTimer = 0f;

							// Check for attacks
							if (Player.PlayerControl.AutoMovementMode == AutoMovmentMode.Off){
								// Presetting timer to the check interval makes the first search
								// run on this same frame.
								timer = targetCheckInterval;
								state++;
							}
						}
					}
					if (state == 1 && timer >= targetCheckInterval){
						timer = 0f;
						targetHitCollider = FindTarget();

						// Target Firing
						if (targetHitCollider != null){

							if (IsPoweredUp == true)
								poweredUp = true;
							else 
								poweredUp = false;

							// On the powered path the lightning itself fires from the Cast1
							// animation event (AE_AttackHit case 1). State 15 only waits
							// ForwardOffset seconds (1.5) before returning to follow.
							if (poweredUp == true){
								FollowDurationTarget = slowDownFollowDuration;
								PlayAnimForced(Constants.AnimationStates.Enemy.Cast1, 0f);
								LightningChargeUpPTFX.Play();

								SetFacingDir(0);
								FollowType = AngelFollowType.HoldingPosition;

								state = 15;
							}
							else{

								EnableChargeUp(true);
								FollowDurationTarget = slowDownFollowDuration;
								state = 20;
							}
						}
					}

					// Check melee attack
					if ((state == 0 || state == 1) && EnemyCloseEnoughToMeleeAttack()){
						timer = 0f;
						SetFacingDir(0);
						FollowType = AngelFollowType.HoldingPosition;
						PlayAnimForced(Constants.AnimationStates.AerialAttack, 0f);
						SwordOnPTFX.Play();
						state = 10;
					}
					else if (state == 0 || state == 1) {
						// Check missile frenzy
						if (RunnerStage.CamSpeed > camSpeedMissileFrenzy){
							FollowType = AngelFollowType.MissileFrenzy;
							frenzyTurretCount = 0;
							timer = 0f;
							state = 30;
						}
					}
					break;

				// 1 Slash finish cooldown
				case 10:
					// After 1.1 s, firingTimer is capped so the next ranged check comes at most
					// 0.5 s later, e.g. 3.5 with a 3.6 interval becomes 3.1.
					if (timer >= 1.1f){
						FollowType = AngelFollowType.FollowingPlayer;
						if (firingTimer > ShotInterval - 0.5f)
							firingTimer = ShotInterval - 0.5f;
						SetFacingDir(Player.FacingDir);
						timer = 0f;
						state = 0;
					}
					break;

				// 2 Lightning Charge Up
				case 15:
					if (timer >= ForwardOffset){
						FollowType = AngelFollowType.FollowingPlayer;
						SetFacingDir(Player.FacingDir);
						FollowDurationTarget = BasicFollowDuration;
						timer = 0f;
						state = 0;
					}
					break;

				// 2 Firing
				case 20:
					// Each turret pulls one projectile; a null pull skips that turret, so a volley
					// can be partial or empty.
					if (timer >= 0.45f){
						EnableChargeUp(false);

						if (targetHitCollider == null)
							targetHitCollider = FindTarget();

						if (targetHitCollider != null && targetHitCollider.Parent.IsAlive){

							SoundPlayer.PlaySound(FireBeamBarrageSound, CentralPoint);

							Projectile proj;
							for (int i = 0; i < TurretArray.Length; i++){
								proj = BeamPool.PullProjectile();
								if (proj != null){
									Transform turretTrans = TurretArray[i];
									proj.Fire(turretTrans.transform.position, turretTrans.transform.forward, PersonalForward, turretTrans, AttackerType.Player);
									proj.InitiateAngelHoming(targetHitCollider);
								}
							}
						}
						timer = 0f;
						state++;
					}
					break;

				// 3 Fire Cooldown
				case 21:
					// After 0.4 s the slower follow set for charging is restored.
					if (timer >= 0.4f){
						FollowDurationTarget = BasicFollowDuration;
						timer = 0f;
						state = 0;
					}
					break;

				// 3 Missile Frenzy Charge Up
				case 30:

					// A volley starts after 1.9 s only when more than two colliders are in view.
					// Otherwise the frenzy ends once camera speed drops below 10, and exactly 10
					// keeps it waiting. Presetting firingTimer makes the first missile fire on the
					// first frame of state 31.
					if (timer >= missileVolleyInterval && RunnerStage.HitCollidersInView.Count > 2){
						timer = 0f;
						missileFrenzyCount = 0;
						firingTimer = missileFireInterval;
						EnableChargeUp(true);
						SoundPlayer.PlaySound(FireBeamBarrageSound, CentralPoint);
						state++;
					}
					else{
						if (RunnerStage.CamSpeed < camSpeedMissileFrenzy){
							FollowType = AngelFollowType.FollowingPlayer;
							timer = 0f;
							firingTimer = 0f;
							state = 0;
						}
					}

					break;

				// 3 Missile Frenzy Firing
				case 31:

					// One missile every 0.12 s, so a six-missile volley takes about 0.72 s. Each
					// aims along route right times FacingDir, rotated randomly within ±30° about
					// the route forward, and the spiral direction flips only when a projectile was
					// actually fired.
					firingTimer += Time.deltaTime;
					if (firingTimer >= missileFireInterval){
						firingTimer = 0f;

						Transform targetTrans = TurretArray[frenzyTurretCount];

						Projectile frenzyProj = AngelFrenzyBeamPool.PullProjectile();
						if (frenzyProj != null){

							Vector3 targetPos = RunnerStage.GetFlattenedZPosition(targetTrans.transform.position, PersonalForward);
							Vector3 lookVector =  Quaternion.AngleAxis(UnityEngine.Random.Range(-frenzyMissileAngleLimit, frenzyMissileAngleLimit), MainRouteForward) * MainRouteRight * FacingDir;

							frenzyProj.AutoSpiralDir = frenzySpiralDir;
							frenzyProj.Fire(targetPos, lookVector, PersonalForward, targetTrans, AttackerType.Player);

							frenzySpiralDir = -frenzySpiralDir;
						}

						frenzyTurretCount++;
						if (frenzyTurretCount == TurretArray.Length)
							frenzyTurretCount = 0;

						missileFrenzyCount++;
						if (missileFrenzyCount == missileFrenzyVolleySize){
							EnableChargeUp(false);
							missileFrenzyCount = 0;
							timer = 0f;
							state = 30;
						}
					}
					break;
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// True if any collider within 1.5 units of PlayerAlignedPosition carries a HitCollider with
	/// DefenceLevel 0 and lock-on enabled.
	/// </summary>
	private bool EnemyCloseEnoughToMeleeAttack(){
		
		Collider[] colliders = Physics.OverlapSphere(PlayerAlignedPosition, 1.5f, RunnerStage.ReferenceHolder.LayerMaskEnemyHit);

		if (colliders != null && colliders.Length > 0){

			HitCollider temp;
			foreach (Collider col in colliders){
				
				temp = col.GetComponent<HitCollider>();
				if (temp){
					if (temp.DefenceLevel == 0 && temp.LockOnLevel == LockOnLevel.On)
						return true;
				}
			}
		}

		return false;
	}



	// PUBLIC METHODS
	public override void SetFacingDir(int dir){

		// Swivel target is 55° per unit of direction: 1 gives 55, -1 gives -55, and 0 gives 0.
		FacingDir = dir;
		SwivelAngleTarget = dir * 55f;
	}

	/// <summary>
	/// Snaps the swivel so there is no SmoothDamp turn.
	/// </summary>
	public override void ForceFacingDir(int dir){

		SetFacingDir(dir);
		SwivelAngle = SwivelAngleTarget;
	}

	/// <summary>
	/// Yaw is 90° minus the swivel, so facing 0 gives 90°, 1 gives 35° and -1 gives 145°.
	/// </summary>
	public override void UpdateRotation () {

		Rotation = RunnerStage.MainRouteData.Rotation * Quaternion.AngleAxis(90f - SwivelAngle, Vector3.up);
	}

	/// <summary>
	/// Keeps candidates on target layers that have lock-on, zero defence and are not destructible,
	/// lie within 14 horizontal and 8 vertical axis units, are within 2 in depth, and are more than
	/// 1.5 ahead in the facing direction (any side when FacingDir is 0). healthPref starts at 50
	/// and becomes the HP of each pick, and the last passing candidate wins. Example: a pick with
	/// HP 50 sets healthPref to 50, then a later one with HPMax 40 and HP 20 (sum 60) replaces it.
	/// </summary>
	HitCollider FindTarget(){

		int healthPref = 50;
		HitCollider targetHitCollider = null;

		float forwardOffset = ForwardOffset;
		float horAxisLimit = 14f;
		float vertAxisLimit = 8f;

		float horLag;
		float vertLag;

		foreach (HitCollider hitCol in RunnerStage.HitCollidersInView){

			if (TargetLayers.Contains (hitCol.Collider.gameObject.layer) && hitCol.Parent.HPMax + hitCol.Parent.HP > healthPref && hitCol.LockOnLevel == LockOnLevel.On && hitCol.DefenceLevel == 0 && !hitCol.Parent.IsDestructible){

				
				Vector3 axisPos = RunnerStage.GetAxisPos (hitCol.CentralPoint, PersonalUp, PersonalRight);

				horLag = Mathf.Abs(AxisPosition.x - axisPos.x);
				vertLag = Mathf.Abs(AxisPosition.y - axisPos.y);
				if (horLag < horAxisLimit && vertLag < vertAxisLimit){

					if (FacingDir == 1 && axisPos.x > AxisPosition.x + forwardOffset ||
						FacingDir == -1 && axisPos.x < AxisPosition.x - forwardOffset){
						if (Mathf.Abs(Vector3.Dot (PersonalForward, hitCol.CentralPoint - PlayerAlignedPosition)) < AttackLimitZ){

							healthPref = hitCol.Parent.HP;
							targetHitCollider = hitCol;
						}
					}
					else if (FacingDir == 0 &&  Mathf.Abs(Vector3.Dot (PersonalForward, hitCol.CentralPoint - PlayerAlignedPosition)) < AttackLimitZ){

						healthPref = hitCol.Parent.HP;
						targetHitCollider = hitCol;
					}
				}
			}
		}

		return targetHitCollider;
	}

	/// <summary>
	/// The light and sound are triggered once per particle system in the array, so n systems play
	/// the sound n times, and an empty array does nothing.
	/// </summary>
	private void EnableChargeUp(bool com){

		foreach (ParticleSystem ptfx in ChargeUpPTFXArray){
			if (com){
				ptfx.Play();
				ChargeUpLight.Play();
				SoundPlayer.PlaySound(ChargeUpSound, CentralPoint);
			}
			else{
				ptfx.Stop();
				ChargeUpLight.Stop();
			}
		}
	}

	/// <summary>
	/// Animation events: 0 is the slash hit and 1 is the lightning release; both are ignored unless
	/// Active.
	/// </summary>
	public override void AE_AttackHit(int i){

		if (ActivityStatus == AngelStateType.Active){
			switch (i){

			// Slash
			case 0: 
				// Uses the same 1.5-unit sphere as the melee check, so whatever triggered the
				// attack can be hit.
				bool hitSomething = false;

				Collider[] colliders = Physics.OverlapSphere(PlayerAlignedPosition, 1.5f, RunnerStage.ReferenceHolder.LayerMaskEnemyHit);

				if (colliders != null && colliders.Length > 0){

					Vector3 impactPos;
					Vector3 dir;

					HitCollider temp;
					foreach (Collider col in colliders){

						temp = col.GetComponent<HitCollider>();
						if (temp){
							
							// The impact effect sits 1.3 units from the companion's centre toward
							// the target, and only successful hits use a ring slot.
							dir = Calculations.GetDirBetween2Vectors(CentralPoint, temp.CentralPoint);
							impactPos = CentralPoint + dir * 1.3f;
							if (SlashCollider.Collision(temp, impactPos, dir) == HitResultType.Success){
								SlashImpactPTFX[SlashImpactCurrent].Go(impactPos, Quaternion.LookRotation(dir));
								SlashImpactCurrent++;

								if (SlashImpactCurrent == SlashImpactPTFX.Length)
									SlashImpactCurrent = 0;

								hitSomething = true;
							}
						}
					}
				}

				// One sound and one camera shake per slash, however many colliders were hit.
				if (hitSomething){
					SoundPlayer.PlaySound(SlashImpactSound, CentralPoint);
					RunnerStage.ShakeCamera (0.115f, 0.15f);
				}
				break;

			// Lightning
			case 1:

				// A failed search still stops the charge effect, and no strike is fired.
				LightningChargeUpPTFX.Stop();

				HitCollider targetCol = FindTarget();
				if (targetCol != null){

					// Falls back to the collider's own transform when the parent has no central
					// point.
					Transform targetTrans = targetCol.Parent.CentralPointTrans;
					if (targetTrans == null)
						targetTrans = targetCol.Collider.transform;

					LightningStrike.SetupSplineTarget(Turret, targetTrans, RunnerStage.MainRouteForward);
					LightningStrike.FireStrikeLightning(true, true);
				}
				break;
			}
		}
	}

	public override void AE_AnimEvent(int i){
		base.AE_AnimEvent(i);
	}

	/*******************************/
	// Attack
	/*******************************/
	public override void AE_SlashStart(int i){

		// Records the current position so UpdateTrailPoints measures movement from the start of
		// the slash.
		if (ActivityStatus == AngelStateType.Active){

			SwordIsSlashing = true;

			ParentPos = transform.position;
			PosDifference = Vector3.zero;
			SoundPlayer.PlaySound(SlashSound, CentralPoint);

			SwordTrail.emit = true;
			// This handler is removed in RoutineStopSlashDelay.
			SwordTrail.onUpdatePoints += UpdateTrailPoints;
		}
	}
	public override void AE_SlashFinish(int i){
		StopSlash();
	}

	/// <summary>
	/// The SwordIsSlashing guard makes StopSlash a no-op outside a slash, so Hide can call it
	/// freely.
	/// </summary>
	private void StopSlash(){

		if (SwordIsSlashing){
			SwordIsSlashing = false;
			SwordTrail.emit = false;
			SwordOnPTFX.Stop();

			StartCoroutine(RoutineStopSlashDelay());
		}
	}

	/// <summary>
	/// Stays subscribed until the trail has drained, so the remaining points keep moving with the
	/// body.
	/// </summary>
	IEnumerator RoutineStopSlashDelay(){

		while (SwordTrail.points.Count > 0)
			yield return null;

		SwordTrail.onUpdatePoints -= UpdateTrailPoints;
	}

	/// <summary>
	/// Shifts every trail point by the body's movement since the last call, so the trail follows
	/// the companion; e.g. after a move of 0.2 to the right, each point moves 0.2 to the right.
	/// </summary>
	void UpdateTrailPoints () {

		if (Stage.CanUpdate){
			
			PosDifference = transform.position - ParentPos;
			for (int i = 0; i < SwordTrail.points.Count; i++) {
				AraTrail.Point point = SwordTrail.points [i];
				point.position += PosDifference;
				SwordTrail.points [i] = point;
			}
			ParentPos = transform.position;
		}
	}
}
