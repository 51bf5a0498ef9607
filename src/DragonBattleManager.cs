/// <summary>
/// Runs a boss-fight finale. It hides scene objects and switches music and mood, then plays a
/// defeat cutscene: a white-out, an exploding ship, and a spawned enemy that the player impales by
/// mashing attack. After that come a sword spin-away, a black portal fade and an ending scene with
/// a spawned ship, and finally the next scene loads. The coroutines share DefeatState and use it to
/// hand over to one another: 0 waits for the white-out, 1 is set by the fader callback, 2 follows
/// the explosion, 3 covers the impale and 4 marks the kill. RoutineCamera loops without end once
/// started and reads the Cam*Target fields, CamChangeTime and RouteAngleSpeedTargetY on each fixed
/// update, so the other routines steer the camera only by writing those values.
/// </summary>
public class DragonBattleManager : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	public DragonMechTestType TestType;

	[UnityEngine.SerializeField]
	private RunnerStage RunnerStage;

	/// <summary>
	/// HideObjects deactivates these objects once; it skips null entries and tolerates a null
	/// array.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject[] BattleStartHideArray;

	[UnityEngine.SerializeField]
	private LandingPadToken LandingPadToHide;

	[UnityEngine.SerializeField]
	private DragonMech DragonMech;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject LordVrollObj;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject WolfShipObj;

	/// <summary>
	/// StabbedVroll reparents these effects to the melee weapon, and the impale loop picks one by
	/// LordVroll.PhaseCurrent, so the array needs an entry for every phase value.
	/// </summary>
	[UnityEngine.SerializeField]
	private PooledPTFX[] BathorynPulsePTFXArray;

	[UnityEngine.SerializeField]
	public LightControl Moonlight;

	[UnityEngine.SerializeField]
	public DragonSkullShip DragonSkullShip;

	[UnityEngine.SerializeField]
	private Mood SpaceMood;

	/// <summary>
	/// Starting mood of a 5 s timed blend back to SpaceMood, which begins 1.5 s after
	/// VrollExploded.
	/// </summary>
	public Mood VrollExplodeMood;

	[UnityEngine.SerializeField]
	private MusicData IntroMusic;

	[UnityEngine.SerializeField]
	private MusicData DragonBattleMusic;

	[UnityEngine.SerializeField]
	private MusicData BattleEndMusic;

	[UnityEngine.SerializeField]
	private MusicData EndingMusic;

	[UnityEngine.SerializeField]
	private UnityEngine.Transform DragonSkullBattleCentre;

	[UnityEngine.SerializeField]
	private UnityEngine.Transform LordVrollBurstToPointTrans;

	[UnityEngine.SerializeField]
	private UnityEngine.Transform PlayerDashFromPointTrans;

	[UnityEngine.SerializeField]
	private MovementTrigger PreDragonSkullMovementTrigger;

	/// <summary>
	/// Entries are triggered by index: 0 before the dash, 1 after the kill, 2 when the portal opens
	/// and 3 after the portal, so at least four are required.
	/// </summary>
	[UnityEngine.SerializeField]
	private TextTrigger[] VrollKillTextTriggerArray;

	/// <summary>
	/// Used as fixed shots through GetCamPointData, at indices 0 to 5, so six cameras are required.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.Camera[] CameraArray;

	/// <summary>
	/// Its Damage is overwritten when the impale starts, so any serialized value is replaced.
	/// </summary>
	[UnityEngine.SerializeField]
	private DamageCollider VrollImpaleDamage;

	public ProjectilePool HomingShotPool;

	[UnityEngine.SerializeField]
	private PlayerToken PlayerToken;

	[UnityEngine.SerializeField]
	private Area DragonArea;

	[UnityEngine.SerializeField]
	private Area SpaceArea;

	/// <summary>
	/// Matches the DefeatState value that StabbedVroll sets while the impale loops run.
	/// </summary>
	private const int VROLL_IMPALE_STATE = 3;

	private const int VROLL_KILL_STATE = 4;

	[UnityEngine.SerializeField]
	public int DeathScreenSideTest = 1;

	/// <summary>
	/// The camera targets below only seed RoutineCamera when it starts; the defeat and impale
	/// routines then overwrite them at runtime.
	/// </summary>
	[UnityEngine.SerializeField]
	private float CamDepthTarget = 15f;

	[UnityEngine.SerializeField]
	private float CamFoVTarget = 40f;

	[UnityEngine.SerializeField]
	private float CamRotOffsetTargetX;

	[UnityEngine.SerializeField]
	private float CamRotOffsetTargetY;

	[UnityEngine.SerializeField]
	private UnityEngine.Vector2 CamViewOffsetTarget;

	private LordVroll LordVroll { get; set; }

	private Player Player => RunnerStage.Player;

	private RouteData MainRouteData => RunnerStage.MainRouteData;

	private bool ObjectsAreHidden { get; set; }

	private bool HasStartedPlayingMusic { get; set; }

	private bool HasAddedHomingShotPool { get; set; }

	/// <summary>
	/// Goes 0 → 1 (white-out done) → 2 (explosion) → 3 (impale) → 4 (enemy no longer alive); loops
	/// poll it to know when to move on.
	/// </summary>
	private int DefeatState { get; set; }

	/// <summary>
	/// Smooth time in seconds for every SmoothDamp in RoutineCamera except the focus point; a
	/// smaller value means a faster approach.
	/// </summary>
	private float CamChangeTime { get; set; }

	private float CamDepth { get; set; }

	private float CamFoV { get; set; }

	private float CamRotOffsetX { get; set; }

	private float CamRotOffsetY { get; set; }

	private UnityEngine.Vector2 CamViewOffset { get; set; }

	/// <summary>
	/// The live focus point chases this value with a fixed 0.75 s smooth time, not CamChangeTime.
	/// </summary>
	private UnityEngine.Vector3 CamFocusPointTarget { get; set; }

	/// <summary>
	/// Orbit speed in degrees per second; the actual speed moves toward this at 7 degrees per
	/// second each second.
	/// </summary>
	private float RouteAngleSpeedTargetY { get; set; }

	/// <summary>
	/// Eased 0 to 1 progress of the attack mashing; RoutineImpale uses it to lerp the camera
	/// rotation targets.
	/// </summary>
	private float ImpaleForceTime { get; set; }

	/// <summary>
	/// Orbit angle about the focus point, kept in [0, 360) by RoutineCamera.
	/// </summary>
	public float RouteAngleY { get; set; }

	private void Awake()
	{
		// If the intro event is already recorded, the mech is activated instantly and its intro
		// cutscene is skipped.
		if (RunnerStage.CurrentGameData.ActivatedEventListHard.Contains("DRAGON_INTRO"))
		{
			DragonMech.EnemyControl.Activate(true, SpawnType.Instant);
			DragonMech.GetComponent<DragonMechCutscene>().ET_SkipIntro();
		}
	}

	public void HideObjects()
	{
		// Guard so that repeated calls do no work after the first.
		if (!ObjectsAreHidden)
		{
			if (BattleStartHideArray != null)
			{
				foreach (UnityEngine.GameObject gameObject in BattleStartHideArray)
				{
					if (gameObject != null)
					{
						gameObject.SetActive(value: false);
					}
				}
			}
			if (LandingPadToHide != null)
			{
				// Only the landing pad's GameObject is deactivated; the token itself stays active.
				LandingPadToHide.LandingPad.gameObject.SetActive(value: false);
			}
			ObjectsAreHidden = true;
		}
	}

	public void PlayDragonBattleMusic()
	{
		// Repeated calls do not restart the battle track.
		if (!HasStartedPlayingMusic)
		{
			RunnerStage.SoundPlayer.MusicController.PlayMusic(DragonBattleMusic);
			HasStartedPlayingMusic = true;
		}
	}

	public void ET_PlayVrollIntroMusic()
	{
		RunnerStage.SoundPlayer.MusicController.PlayMusic(IntroMusic, 3f);
	}

	public void AddHomingShotPool()
	{
		// Initiate runs only once, however many times this is called.
		if (!HasAddedHomingShotPool)
		{
			HomingShotPool.Initiate(RunnerStage, false);
			HasAddedHomingShotPool = true;
		}
	}

	public void SetMoodToSpace()
	{
		RunnerStage.MoodManager.SetInitialMood(SpaceMood);
		Moonlight.IsVisible = false;
	}

	public void RemoveDragonMech()
	{
		DragonMech.RemoveInstantly();
	}

	public void StartPreDragonSkullAutoMovement()
	{
		RunnerStage.IsZeroGravityStage = true;
		PreDragonSkullMovementTrigger.Trigger(RunnerStage);
		// With BunkerBuster equipped, the same auxiliary is set again 2.5 s later with a
		// weapon-level update.
		if (RunnerStage.CurrentGameData.EquippedAuxiliary == AuxiliaryType.BunkerBuster)
		{
			StartCoroutine(RoutineSwapBunkerBusterType());
		}
	}

	private System.Collections.IEnumerator RoutineSwapBunkerBusterType()
	{
		yield return new UnityEngine.WaitForSeconds(2.5f);
		Player.WeaponManager.SetAuxiliary(AuxiliaryType.BunkerBuster, updateOverallWeaponLevel: true);
	}

	public void JumpedIntoSpace()
	{
		// Same auxiliary re-set as StartPreDragonSkullAutoMovement, applied at once instead of
		// after a delay.
		RunnerStage.IsZeroGravityStage = true;
		if (RunnerStage.CurrentGameData.EquippedAuxiliary == AuxiliaryType.BunkerBuster)
		{
			Player.WeaponManager.SetAuxiliary(AuxiliaryType.BunkerBuster, updateOverallWeaponLevel: true);
		}
	}

	public void RunVrollDefeatSequence()
	{
		PlayVrollKillMusic();
		// Flags the menu system as busy for the cutscene before the coroutine starts.
		RunnerStage.UISystem.MenuBusy = true;
		StartCoroutine(RoutineVrollDefeat());
	}

	private System.Collections.IEnumerator RoutineVrollDefeat()
	{
		PlayerAutoMovement playerAutoMovement = Player.PlayerControl.PlayerAutoMovement;
		CamStage camStage = RunnerStage.CamStage;
		// The fader calls WhiteOutFinished once the fade is done, which releases the wait loop below.
		Fader fader = RunnerStage.UISystem.CreateFader(new FaderData(FaderColour.White, 0f, 1f, 0.5f, useScaledTime: true, WhiteOutFinished, null, 0, 0f));
		// Polls each frame until WhiteOutFinished sets DefeatState to 1, so the setup below
		// happens while the screen is fully white.
		while (DefeatState == 0)
		{
			yield return null;
		}
		DragonSkullShip.SetupForExplosion(0);
		playerAutoMovement.VK_SetToStartPoint(PlayerDashFromPointTrans.transform.position);
		Player.EnableAssistants(false);
		// The camera starts orbiting the battle centre at -25 degrees per second; RoutineCamera
		// copies the current targets as its starting values, so nothing blends on the first frame.
		CamChangeTime = 0.7f;
		CamFocusPointTarget = DragonSkullBattleCentre.transform.position;
		RouteAngleSpeedTargetY = -25f;
		StartCoroutine(RoutineCamera());
		yield return new UnityEngine.WaitForSeconds(0.1f);
		// Fades back from white over 0.5 s, 0.1 s after the orbit begins.
		fader.Fade(new FaderData(FaderColour.White, 1f, 0f, 0.5f, useScaledTime: true, null, null, 0, 0f));
		DragonSkullShip.SetupForExplosion(1);
		yield return new UnityEngine.WaitForSeconds(1.5f);
		DragonSkullShip.FlashBeforeExplode();
		yield return new UnityEngine.WaitForSeconds(0.5f);
		// CamChangeTime of 5 s makes depth and FoV drift slowly toward 5 and 65 while the ship
		// explodes.
		DefeatState = 2;
		CamChangeTime = 5f;
		CamDepthTarget = 5f;
		CamFoVTarget = 65f;
		DragonSkullShip.Explode();
		// Bathoryn is equipped at rank 3 for the cutscene, then EquippedMelee in game data is
		// written back, so the stored choice stays the player's own.
		MeleeType meleeType = RunnerStage.CurrentGameData.EquippedMelee;
		Player.WeaponManager.SetMelee(MeleeType.Bathoryn, updateOverallWeaponLevel: true);
		Player.WeaponManager.MeleeAction.SetRank(3);
		RunnerStage.CurrentGameData.EquippedMelee = meleeType;
		Player.RemoveFacingTarget();
		Player.ForceFacingDirAndSetRotation(1);
		UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate(LordVrollObj, DragonSkullShip.CentralPoint, DragonSkullShip.transform.rotation);
		LordVroll = gameObject.GetComponent<LordVroll>();
		LordVroll.EnemyControl.InitiateEnemyControl(RunnerStage);
		LordVroll.BurstFromShip(this, DragonSkullShip.CentralPoint, LordVrollBurstToPointTrans.transform.position);
		// The 6 s timer counts whether or not Stage.CanUpdate is true; only the focus update on
		// LordVroll is gated.
		float timer = 0f;
		while (timer < 6f)
		{
			timer += UnityEngine.Time.deltaTime;
			if (Stage.CanUpdate)
			{
				CamFocusPointTarget = LordVroll.CentralPoint;
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		// Each target and its live value are set equal, so the shot cuts instead of blending. The
		// exception is the view offset, which starts at (-4, 0) and eases to zero over the 1 s
		// CamChangeTime.
		CamFocusPointTarget = LordVrollBurstToPointTrans.transform.position - UnityEngine.Vector3.right * 0.6f;
		CamDepthTarget = 3f;
		CamDepth = CamDepthTarget;
		CamFoVTarget = 65f;
		CamFoV = CamFoVTarget;
		CamRotOffsetTargetX = 35f;
		CamRotOffsetX = CamRotOffsetTargetX;
		CamRotOffsetTargetY = -10f;
		CamRotOffsetY = CamRotOffsetTargetY;
		CamViewOffset = new UnityEngine.Vector2(-4f, 0f);
		CamViewOffsetTarget = UnityEngine.Vector2.zero;
		RouteAngleSpeedTargetY = -35f;
		CamChangeTime = 1f;
		LordVroll.StartRotatingWithCamera();
		CamTargetPointData camTargetPointData = GetCamPointData(CameraArray[0]);
		// The cinematic camera jumps to shot 0, then blends to shot 1 over 2 s with an ease-out.
		camStage.SetFromCamTargetPointInstant(camTargetPointData, alsoShiftWeightToCinematicCamInstantly: true);
		playerAutoMovement.VK_ReadyBlade();
		VrollKillTextTriggerArray[0].Trigger(RunnerStage);
		CamTargetPointData to = GetCamPointData(CameraArray[1]);
		camStage.TransitionBetweenCamTargets(camTargetPointData, to, 2f, EaseType.EaseOutSine);
		yield return new UnityEngine.WaitForSeconds(1.5f);
		// Resets the orbit to RoutineCamera's starting angle of 90 before weight shifts away from
		// the cinematic camera over 1.8 s.
		RouteAngleY = 90f;
		camStage.ShiftWeightToCinematicCam(toCinematicCam: false, 1.8f);
		camStage.CameraMode = CameraMode.Cinematic;
		yield return new UnityEngine.WaitForSeconds(0.3f);
		// The player dashes to 1.5 units left of the burst point over 1.3 s.
		playerAutoMovement.VK_DashToStabPoint(this, LordVrollBurstToPointTrans.transform.position - UnityEngine.Vector3.right * 1.5f, 1.3f);
	}

	private void PlayVrollKillMusic()
	{
		// The current track fades over 0.3 s as the battle-end track is requested.
		RunnerStage.SoundPlayer.MusicController.FadeOutMusic(0.3f);
		RunnerStage.SoundPlayer.MusicController.PlayMusic(BattleEndMusic);
	}

	/// <summary>
	/// Builds a synthetic route through the focus point each fixed update and rolls it by
	/// RouteAngleY, so the camera orbits that point. The camera's state is forced straight into the
	/// motion module, not left to normal route following.
	/// </summary>
	private System.Collections.IEnumerator RoutineCamera()
	{
		CamStage camStage = RunnerStage.CamStage;
		camStage.ResetCameraOffsets();
		camStage.CameraMode = CameraMode.Cinematic;
		// Setting IsRunning false stops normal stage running; RoutineAfterPortal sets it true
		// again.
		RunnerStage.IsRunning = false;
		CamRouteTraveller camRouteTraveller = RunnerStage.MainRouteTraveller;
		CamMotionModule mm = camStage.MM;
		// Speed starts at its target, so there is no ramp at first. A later change from -25 to -35
		// takes about 10 / 7 ≈ 1.43 s to reach.
		float routeAngleSpeedY = RouteAngleSpeedTargetY;
		float routeAngleMaxY = 360f;
		// The base rotation looks along world right, and RouteAngleY rolls the route about that
		// forward axis.
		UnityEngine.Quaternion rotBase = UnityEngine.Quaternion.LookRotation(UnityEngine.Vector3.right);
		// Captured once, so the synthetic route stays at this distance for as long as it runs.
		float distanceAlongRoute = RunnerStage.DistanceAlongRoute;
		RouteAngleY = 90f;
		CamDepth = CamDepthTarget;
		float camDepthVel = 0f;
		CamFoV = CamFoVTarget;
		float fovVel = 0f;
		CamRotOffsetX = CamRotOffsetTargetX;
		float camRotOffsetXVel = 0f;
		CamRotOffsetY = CamRotOffsetTargetY;
		float camRotOffsetYVel = 0f;
		CamViewOffset = CamViewOffsetTarget;
		UnityEngine.Vector2 camViewOffsetVelRef = UnityEngine.Vector2.zero;
		UnityEngine.Vector3 focusPoint = CamFocusPointTarget;
		UnityEngine.Vector3 camFocusPointVelRef = UnityEngine.Vector3.zero;
		while (true)
		{
			if (Stage.CanUpdate)
			{
				UnityEngine.Quaternion quaternion = rotBase * UnityEngine.Quaternion.AngleAxis(RouteAngleY, UnityEngine.Vector3.forward);
				camRouteTraveller.RouteData = new RouteData(focusPoint, UnityEngine.Vector2.right, quaternion, distanceAlongRoute);
				// Camera rotation is the route rotation turned -90 degrees about up, then yawed by
				// CamRotOffsetX and pitched by CamRotOffsetY.
				UnityEngine.Quaternion tpRot = quaternion * UnityEngine.Quaternion.AngleAxis(-90f, UnityEngine.Vector3.up) * UnityEngine.Quaternion.AngleAxis(CamRotOffsetX, UnityEngine.Vector3.up) * UnityEngine.Quaternion.AngleAxis(CamRotOffsetY, UnityEngine.Vector3.right);
				camRouteTraveller.CamRouteData = new CamRouteData(CamViewOffset, CamViewOffset, 0f, quaternion, tpRot, CamDepth, CamFoV, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
				routeAngleSpeedY = UnityEngine.Mathf.MoveTowards(routeAngleSpeedY, RouteAngleSpeedTargetY, UnityEngine.Time.deltaTime * 7f);
				RouteAngleY += routeAngleSpeedY * UnityEngine.Time.deltaTime;
				// Wraps once per step. For example, an angle of 0.2 with a step of -0.5 gives
				// -0.3, which becomes 359.7; this holds because each step is far smaller than 360.
				if (RouteAngleY >= routeAngleMaxY)
				{
					RouteAngleY -= routeAngleMaxY;
				}
				else if (RouteAngleY < 0f)
				{
					RouteAngleY += routeAngleMaxY;
				}
				CamRotOffsetX = UnityEngine.Mathf.SmoothDamp(CamRotOffsetX, CamRotOffsetTargetX, ref camRotOffsetXVel, CamChangeTime);
				CamRotOffsetY = UnityEngine.Mathf.SmoothDamp(CamRotOffsetY, CamRotOffsetTargetY, ref camRotOffsetYVel, CamChangeTime);
				CamViewOffset = UnityEngine.Vector2.SmoothDamp(CamViewOffset, CamViewOffsetTarget, ref camViewOffsetVelRef, CamChangeTime);
				CamDepth = UnityEngine.Mathf.SmoothDamp(CamDepth, CamDepthTarget, ref camDepthVel, CamChangeTime);
				CamFoV = UnityEngine.Mathf.SmoothDamp(CamFoV, CamFoVTarget, ref fovVel, CamChangeTime);
				// The focus point uses a fixed 0.75 s smooth time, so cuts in CamChangeTime do not
				// affect how fast the camera re-centres.
				focusPoint = UnityEngine.Vector3.SmoothDamp(focusPoint, CamFocusPointTarget, ref camFocusPointVelRef, 0.75f);
				mm.ForceRotationAndTarget(tpRot);
				mm.ForceDepth(CamDepth);
				mm.ForceFOV(CamFoV);
				mm.ForcePosition(mm.GetPositionFromFocusPoint(focusPoint));
				// Refreshes the screen after forcing the camera, because normal stage running is
				// off.
				RunnerStage.UpdateScreen();
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Snapshots a scene camera's position, rotation and field of view as a shot for CamStage; time
	/// defaults to 0.
	/// </summary>
	private CamTargetPointData GetCamPointData(UnityEngine.Camera cam, float time = 0f)
	{
		return new CamTargetPointData(cam.transform.position, 0f, cam.transform.rotation, cam.fieldOfView, time);
	}

	private void WhiteOutFinished(Fader fader)
	{
		// Fader callback that releases the wait loop in RoutineVrollDefeat.
		DefeatState = 1;
	}

	public void StabbedVroll()
	{
		// Pulse effects move to the weapon's origin, rotated -90 degrees about X, so they fire
		// from the sword.
		UnityEngine.Vector3 localEulerAngles = new UnityEngine.Vector3(-90f, 0f, 0f);
		foreach (PooledPTFX pooledPTFX in BathorynPulsePTFXArray)
		{
			pooledPTFX.transform.SetParent(Player.WeaponManager.MeleeWeapon.transform);
			pooledPTFX.transform.localPosition = UnityEngine.Vector3.zero;
			pooledPTFX.transform.localEulerAngles = localEulerAngles;
		}
		RunnerStage.CreateFlashFade(FaderColour.Red, 0.25f, 0.15f);
		LordVroll.Impaled();
		// Setting 3 keeps both routines started below looping until the kill sets 4.
		DefeatState = 3;
		StartCoroutine(RoutineImpale());
		StartCoroutine(RoutineImpaleInput());
	}

	private System.Collections.IEnumerator RoutineImpale()
	{
		// Shake and stop share this ID, so only this shake is stopped when the loop ends.
		string shakeID = "IMPALE";
		RunnerStage.ShakeCamera(0.05f, 0f, shakeID);
		// The camera swings from the targets held on entry toward (-40, -20) in proportion to
		// ImpaleForceTime, and a 0.2 s CamChangeTime makes it follow quickly.
		float camRotOffsetStartX = CamRotOffsetTargetX;
		float camRotOffsetStartY = CamRotOffsetTargetY;
		CamChangeTime = 0.2f;
		float camRotOffsetTargetX = -40f;
		float camRotOffsetTargetY = -20f;
		while (DefeatState == 3)
		{
			if (Stage.CanUpdate)
			{
				CamRotOffsetTargetX = UnityEngine.Mathf.Lerp(camRotOffsetStartX, camRotOffsetTargetX, ImpaleForceTime);
				CamRotOffsetTargetY = UnityEngine.Mathf.Lerp(camRotOffsetStartY, camRotOffsetTargetY, ImpaleForceTime);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		RunnerStage.StopCameraShake(shakeID);
	}

	private System.Collections.IEnumerator RoutineImpaleInput()
	{
		PlayerInputManager playerInputManager = RunnerStage.InputManager;
		// Starts at the 0.04 s gap so the first press counts at once; later presses count only
		// 0.04 s apart, at most 25 per second.
		float counter = 0.04f;
		int maxInputs = 45;
		float forcePerPress = 1f / (float)maxInputs;
		// Ceil guarantees 45 hits are enough. For example, HPMax 1000 gives ceil(22.2) = 23 per
		// hit, and 45 × 23 = 1035 ≥ 1000.
		VrollImpaleDamage.Damage = UnityEngine.Mathf.CeilToInt((float)LordVroll.HPMax / (float)maxInputs);
		float timer = 0f;
		float punchTimer = 0f;
		// If no counted press arrives within punchLimit seconds, the enemy's punch is enabled. The
		// limit shrinks from 2.2 s toward 0.6 s as progress rises; at progress 0.5 it is 1.4 s.
		float punchTimerLimitLow = 2.2f;
		float punchTimerLimitHigh = 0.6f;
		float punchLimit = punchTimerLimitLow;
		float punchFinalTimer = 0f;
		// punchFinalTimer never resets, so after 9 s the punch is re-enabled every frame, and each
		// counted press clears it only until the next frame.
		float punchFinalLimit = 9f;
		RunnerStage.UISystem.TextManager.ShowHitAttackRepeatedly();
		while (DefeatState == 3 && Player.IsAlive)
		{
			if (Stage.CanUpdate)
			{
				counter += UnityEngine.Time.deltaTime;
				punchTimer += UnityEngine.Time.deltaTime;
				punchFinalTimer += UnityEngine.Time.deltaTime;
				if (punchTimer >= punchLimit || punchFinalTimer >= punchFinalLimit)
				{
					LordVroll.EnablePunch(true);
				}
				if (counter >= 0.04f && playerInputManager.AttackWasPressed && Player.IsAlive)
				{
					counter = 0f;
					// Each press adds 1/45, capped at 1, and is then eased with EaseInOutSine.
					timer = UnityEngine.Mathf.MoveTowards(timer, 1f, forcePerPress);
					ImpaleForceTime = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
					punchLimit = UnityEngine.Mathf.Lerp(punchTimerLimitLow, punchTimerLimitHigh, ImpaleForceTime);
					BathorynPulsePTFXArray[LordVroll.PhaseCurrent].Go(RunnerStage, true);
					LordVroll.StabHit(VrollImpaleDamage);
					punchTimer = 0f;
					LordVroll.EnablePunch(false);
					if (!LordVroll.IsAlive)
					{
						DefeatState = 4;
					}
				}
			}
			yield return null;
		}
		RunnerStage.UISystem.TextManager.CancelHitAttackRepeatedly();
		// The finishing setup runs only if the player survived: HUD hidden, camera pushed in close
		// with a wide FoV, player moved back to the dash-from point, enemy pushed away and the
		// sword reattached.
		if (Player.IsAlive)
		{
			RunnerStage.PlayerHUD.HideHUD();
			CamChangeTime = 1f;
			CamDepthTarget = 2f;
			CamFoVTarget = 80f;
			CamRotOffsetTargetX = 60f;
			CamRotOffsetTargetY = 0f;
			Player.RestoreAnimationState(0.3f);
			RunnerStage.PlayerControl.MoveToDestination(new PlayerMoveToDestinationData(PlayerDashFromPointTrans.gameObject, UnityEngine.Vector2.zero, MovementEventSpeedType.Normal, MovementEventAxisType.All, null, true), false);
			LordVroll.PushAway();
			VrollKillTextTriggerArray[1].Trigger(RunnerStage);
			StartCoroutine(RoutineCorrectSwordPosition());
		}
	}

	public void VrollExploded()
	{
		// Slows the orbit to -5 degrees per second while the sword spins away, the mood recovers
		// and the game-completion event runs.
		RouteAngleSpeedTargetY = -5f;
		StartCoroutine(RoutineBathorynSpinAway());
		StartCoroutine(RoutineRestoreMood());
		RunnerStage.RunGameCompletionEvent();
	}

	private System.Collections.IEnumerator RoutineRestoreMood()
	{
		yield return new UnityEngine.WaitForSeconds(1.5f);
		RunnerStage.MoodManager.ChangeMoodTimed(VrollExplodeMood, SpaceMood, 5f, EaseType.EaseInOutSine);
	}

	private System.Collections.IEnumerator RoutineCorrectSwordPosition()
	{
		MeleeWeapon bathoryn = RunnerStage.Player.WeaponManager.MeleeWeapon;
		// SetParent keeps the sword's world pose, so the lerp below starts from where the sword is
		// now and reaches the fixed chest-relative pose in 0.4 s.
		bathoryn.transform.SetParent(LordVroll.ChestBone);
		UnityEngine.Vector3 startLocalPosition = bathoryn.transform.localPosition;
		UnityEngine.Vector3 startLocalEulerAngle = bathoryn.transform.localEulerAngles;
		UnityEngine.Vector3 endLocalPosition = new UnityEngine.Vector3(0.085f, 0.95f, 0f);
		UnityEngine.Vector3 endLocalEulerAngle = new UnityEngine.Vector3(0f, 0f, -200f);
		float timer = 0f;
		float duration = 0.4f;
		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / duration);
				bathoryn.transform.localPosition = UnityEngine.Vector3.Lerp(startLocalPosition, endLocalPosition, timer);
				bathoryn.transform.localEulerAngles = UnityEngine.Vector3.Slerp(startLocalEulerAngle, endLocalEulerAngle, timer);
			}
			yield return null;
		}
	}

	private System.Collections.IEnumerator RoutineBathorynSpinAway()
	{
		MeleeWeapon bathoryn = RunnerStage.Player.WeaponManager.MeleeWeapon;
		if (bathoryn.PTFX != null)
		{
			bathoryn.PTFX.Stop();
		}
		// The rotation point is detached and the sword parented to it, so rotating and moving the
		// point carries the sword.
		UnityEngine.Transform spinPointTrans = bathoryn.RotationPointTrans;
		spinPointTrans.transform.SetParent(null);
		bathoryn.transform.SetParent(spinPointTrans);
		float spinSpeed = 190f;
		// Moves along -X at 1.9 units per second. Spin speed follows speed × -110, clamped to
		// [-300, 200]; at the start 209 is clamped to 200.
		float speed = -1.9f;
		float distanceTravelled = 0f;
		UnityEngine.Vector3 bathorynStartPoint = bathoryn.transform.position;
		int state = 0;
		float timer = 0f;
		while (state < 3)
		{
			if (Stage.CanUpdate)
			{
				spinPointTrans.transform.Rotate(UnityEngine.Vector3.right, spinSpeed * UnityEngine.Time.deltaTime, UnityEngine.Space.World);
				float moveThisFrame = speed * UnityEngine.Time.deltaTime;
				spinSpeed = UnityEngine.Mathf.Clamp(speed * -110f, -300f, 200f);
				distanceTravelled += moveThisFrame;
				spinPointTrans.transform.position = bathorynStartPoint + UnityEngine.Vector3.right * distanceTravelled;
				switch (state)
				{
				case 0:
					// At 1.9 units per second, reaching -8.5 takes about 4.5 s; then the portal
					// opens.
					if (distanceTravelled <= -8.5f)
					{
						VrollKillTextTriggerArray[2].Trigger(RunnerStage);
						LordVroll.OpenPortal();
						state++;
					}
					break;
				case 1:
				{
					// Accelerates toward +4 at 0.6 per second each second while still moving left,
					// and at 1.2 once moving right; the reversal from -1.9 takes about 3.2 s.
					float acceleration = 0.6f;
					if (speed > 0f)
					{
						acceleration = 1.2f;
					}
					speed = UnityEngine.Mathf.MoveTowards(speed, 4f, UnityEngine.Time.deltaTime * acceleration);
					if (distanceTravelled >= 2f)
					{
						LordVroll.EruptPortal();
						bathoryn.IsVisible = false;
						state++;
					}
					break;
				}
				case 2:
					timer += UnityEngine.Time.deltaTime;
					// One second after the portal erupts, a 1.5 s black fade starts and the loop
					// ends, leaving PortalFaderFinished to continue the sequence.
					if (timer >= 1f)
					{
						RunnerStage.UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 1.5f, useScaledTime: true, PortalFaderFinished, null, 0, 0f));
						state++;
					}
					break;
				}
			}
			yield return null;
		}
	}

	private void PortalFaderFinished(Fader fader)
	{
		// Passes the fader on so RoutineAfterPortal can fade back in from black.
		StartCoroutine(RoutineAfterPortal(fader));
	}

	public void JumpToWolfShipScene()
	{
		// Sets up the state the kill sequence would have left, then enters the ending with a null
		// fader, so no fade-in happens.
		RunnerStage.UISystem.MenuBusy = true;
		Moonlight.IsVisible = false;
		Player.WeaponManager.MeleeWeapon.IsVisible = false;
		Player.SetPosition3D(PlayerDashFromPointTrans.transform.position);
		Player.EnableAssistants(false);
		RunnerStage.PlayerControl.AutoMovementMode = AutoMovmentMode.FreeMovementWithCollision;
		RunnerStage.PlayerHUD.HideHUD();
		SetMoodToSpace();
		StartCoroutine(RoutineAfterPortal(null));
	}

	private System.Collections.IEnumerator RoutineAfterPortal(Fader fader)
	{
		RunnerStage.SoundPlayer.MusicController.PlayMusic(EndingMusic);
		CamStage camStage = RunnerStage.CamStage;
		CamTargetPointData camData = GetCamPointData(CameraArray[2]);
		camStage.SetFromCamTargetPointInstant(camData, alsoShiftWeightToCinematicCamInstantly: true);
		// Deactivates the skull ship and re-enables stage running, which RoutineCamera had turned
		// off, before the wolfship is spawned.
		DragonSkullShip.EnemyControl.Activate(false, SpawnType.Instant);
		RunnerStage.IsRunning = true;
		UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate(WolfShipObj);
		Wolfship wolfship = gameObject.GetComponent<Wolfship>();
		wolfship.Initiate(RunnerStage);
		yield return new UnityEngine.WaitForSeconds(0.1f);
		// With no fader, as from JumpToWolfShipScene, the screen is never faded and the ending
		// simply shows.
		if (fader != null)
		{
			fader.Fade(new FaderData(FaderColour.Black, 1f, 0f, 1f, useScaledTime: true, null, null, 0, 0f));
		}
		yield return new UnityEngine.WaitForSeconds(0.4f);
		// After the wolfship is placed at its ending position, the shot pans from camera 2 to
		// camera 3 over 4.5 s.
		wolfship.SetEndingPosition(this, PlayerDashFromPointTrans);
		CamTargetPointData to = GetCamPointData(CameraArray[3]);
		camStage.TransitionBetweenCamTargets(camData, to, 4.5f, EaseType.EaseInOutSine);
		VrollKillTextTriggerArray[3].Trigger(RunnerStage);
	}

	public void EndingLookUpAtWolfship()
	{
		// Starts from camera 3, matching where RoutineAfterPortal's pan ends.
		CamTargetPointData from = GetCamPointData(CameraArray[3]);
		CamTargetPointData to = GetCamPointData(CameraArray[4]);
		RunnerStage.CamStage.TransitionBetweenCamTargets(from, to, 2f, EaseType.EaseInOutSine);
	}

	public void EndingWolfshipFlyAway()
	{
		CamTargetPointData from = GetCamPointData(CameraArray[4]);
		CamTargetPointData to = GetCamPointData(CameraArray[5]);
		RunnerStage.CamStage.TransitionBetweenCamTargets(from, to, 4.5f, EaseType.EaseInOutSine);
		// The next scene loads 6 s later, 1.5 s after the 4.5 s pan to camera 5 ends.
		StartCoroutine(RoutineFinish());
	}

	private System.Collections.IEnumerator RoutineFinish()
	{
		yield return new UnityEngine.WaitForSeconds(6f);
		RunnerStage.GoToNextScene();
	}
}
