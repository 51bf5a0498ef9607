/*
 * Runs a hold-and-release lock-on attack. Holding fire spends 290 energy at once, slows game time,
 * and shows a movable WormTarget marker with a two-second countdown. Releasing fire, or letting
 * the countdown run out, launches the next of four reused worms from the cocoon's turret. FireHeld
 * drives a small Off/Targeting/Firing state alongside the base ActionState. RoutineCountDown can
 * end targeting by itself, and RoutineAfterLaunchDelay returns both states to Off after launch.
 * Deactivate undoes the targeting setup for both the release and cancel paths.
 */
using System.Collections;
using UnityEngine;

public class WA_WrathOfKykris : WeaponAction
{
	private const float SlowDownTimeScale = 0.15f;
	/// <summary>
	/// Seconds of Time.deltaTime that must pass before a release is accepted; Deactivate also
	/// passes it as the second argument when restoring the time scale.
	/// </summary>
	private const float MinimumReleaseTime = 0.125f;
	
	private enum TargetingState
	{
		Off,
		Targeting,
		Firing
	}

	private WrathOfKykrisCocoon Cocoon;
	/// <summary>
	/// Kept apart from ActionState: Targeting lasts from press to launch, and Firing lasts during
	/// the 0.3 s delay after launch.
	/// </summary>
	private TargetingState LockOnState { get; set; }
	private WorldCanvas WorldCanvas { get; set; }
	private MissileTarget WormTarget { get; set; }

	protected override int EnergyRequired
	{
		get
		{
			return 290;
		}
	}
	private float MinimumReleaseTimeCounter { get; set; }

	protected override WeaponActionBufferMode BufferMode
	{
		get
		{
			return WeaponActionBufferMode.NeverAllowOtherActionsToBuffer;
		}
	}
	/// <summary>
	/// With no timed cooldown, the base UpdateNonFixed skips all its ShotCounter logic, so the
	/// coroutines here are what return ActionState to Off.
	/// </summary>
	protected override WeaponActionCooldownMode CooldownMode
	{
		get
		{
			return WeaponActionCooldownMode.None;
		}
	}
	/// <summary>
	/// Lets CanBeInterruptedByAction accept this same action while it is in an interruptible state,
	/// as it is during targeting.
	/// </summary>
	protected override bool CanInterruptSelf
	{
		get
		{
			return true;
		}
	}

	
	private PTFXPool ExplosionPool { get; set; }
	private MuzzleFlare MuzzleFlare { get; set; }
	private KykrisWorm[] WormArray { get; set; }
	private int WormSlotCurrent { get; set; }


	public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
	{
		base.Initiate(runnerStage, player, weaponManager, weaponData);

		Cocoon = Instantiate(WeaponBaseData.WeaponObj, null).GetComponent<WrathOfKykrisCocoon>();
		Cocoon.Initiate(RunnerStage, Player, null);

		WorldCanvas = runnerStage.CreateWorldCanvas(WorldCanvasConnectionType.CameraCentreWithOffset);

		WormTarget = runnerStage.UISystem.CreateUIElement(weaponData.BaseData.ObjArray[0], WorldCanvas.transform, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<MissileTarget>();
		WormTarget.SetupMissileTarget(RunnerStage, WorldCanvas, true, Vector2.zero);

		MuzzleFlare = Instantiate(weaponData.BaseData.ObjArray[2]).GetComponent<MuzzleFlare>();
		MuzzleFlare.InitiatePooled(runnerStage);

		// Built once and reused round-robin, so a fifth launch reuses the first worm.
		WormArray = new KykrisWorm[4];
		for (int i = 0; i < WormArray.Length; i++)
		{
			KykrisWorm worm = Instantiate(weaponData.BaseData.ObjArray[1]).GetComponent<KykrisWorm>();
			worm.Initiate(runnerStage);
			WormArray[i] = worm;
		}

		

		SetHolderPosition();

		// Must come after WormArray is filled, because SetRank hands the explosion pool to every
		// worm.
		SetRank(weaponData.Rank);
	}

	public override void SetRank(int rank)
	{
		base.SetRank(rank);

		// The pool is picked by rank; base.SetRank has already removed the previous rank's pool
		// through UndoPreviousRank.
		ExplosionPool = WeaponBaseData.PTFXPoolArray[rank];
		ExplosionPool.ResetForStartOfStage();
		RunnerStage.ObjectPool.InitiatePTFXPool(ExplosionPool, RunnerStage, true);

		foreach (KykrisWorm worm in WormArray)
		{
			worm.ExplosionPool = ExplosionPool;
		}
	}
	protected override void UndoPreviousRank(int rankPrevious)
	{
		if (ExplosionPool != null)
		{
			ExplosionPool.Remove();
		}
	}
	/// <summary>
	/// Copies the bay's local angles while the cocoon is parented to the destroyer weapon, then
	/// moves it under the hand; SetParent keeps the world pose by default.
	/// </summary>
	void SetHolderPosition()
	{
		if (Cocoon != null)
		{
			Cocoon.transform.SetParent(DestroyerWeapon.transform);
			Cocoon.transform.position = MissileBayTransform.transform.position;
			Cocoon.transform.localEulerAngles = MissileBayTransform.transform.localEulerAngles;
			Cocoon.transform.SetParent(WeaponManager.DestroyerHandTransform);
		}
	}
	
	public override void DestroyerWeaponChanged(DestroyerType destroyerType)
	{
		SetHolderPosition();
	}
	public override void SetVisibility(bool com)
	{
		if (Cocoon != null)
		{
			Cocoon.IsVisible = com;
		}
	}

	public override void ReceiveDirectionalInput(Vector2 dir)
	{
		WormTarget.ReceiveDirectionalInput(dir);
	}

	/// <summary>
	/// Always refuses a press, so the base cooldown path never runs and the attack starts only
	/// through FireHeld.
	/// </summary>
	public override bool FirePressed()
	{
		return false;
	}

	public override void FireHeld(bool com)
	{
		base.FireHeld(com);
		if (com)
		{
			if (LockOnState == TargetingState.Off && HasEnoughEnergy)
			{
				// This state makes the base setter call WeaponManager.TriggerBufferedAction.
				ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;

				Player.Energy -= EnergyRequired;

				Player.DirectionalInputFunction = ReceiveDirectionalInput;
				LockOnState = TargetingState.Targeting;
				// Starts the marker 3 units ahead of the player, on the side it faces.
				WormTarget.ForcePosition(Player.Position + Vector3.right * Player.FacingDir * 3f);
				WormTarget.Activate(true);
				RunnerStage.SetTimeScale(SlowDownTimeScale, 0.2f);
				StartCoroutine(RoutineCountDown());
			}
		}
		else
		{
			// A release before MinimumReleaseTimeCounter reaches zero is ignored, and targeting
			// keeps running.
			if (LockOnState == TargetingState.Targeting && Mathf.Approximately(MinimumReleaseTimeCounter, 0f))
			{
				// IsActive is false if ActionState was set to Off elsewhere; then nothing launches
				// and only the lock-on state is cleared.
				if (IsActive)
				{
					ActionState = WeaponActionState.InProgress;
					LockOnState = TargetingState.Firing;

					Vector3 fireDir = Player.FacingDirV3;

					MuzzleFlare.Go(Cocoon.TurretTrans, Cocoon.TurretTrans.transform.position, Cocoon.transform.rotation, RunnerStage);
					WormArray[WormSlotCurrent].Go(RunnerStage.GetFlattenedZPosition(Cocoon.TurretTrans.transform.position, RunnerStage.MainRouteData.ForwardDir), fireDir, WorldCanvas.CameraOffset);

					// After slot 3 the index wraps to 0.
					WormSlotCurrent++;
					if (WormSlotCurrent == WormArray.Length)
					{
						WormSlotCurrent = 0;
					}

					StartCoroutine(RoutineAfterLaunchDelay());
				}
				else
				{
					LockOnState = TargetingState.Off;
				}

				Deactivate();
			}
		}
	}
	/// <summary>
	/// Advances timer from 0 to 1 over two seconds of unscaled time, so the slowdown does not
	/// stretch it. At 60 fps each frame adds about 0.0083, which takes 120 frames. The timer pauses
	/// while Stage.CanUpdate is false. If targeting is still running when the loop ends, it
	/// launches through FireHeld(false).
	/// </summary>
	IEnumerator RoutineCountDown()
	{
		float timer = 0;
		float duration = 2f;

		MinimumReleaseTimeCounter = MinimumReleaseTime;
		while (timer < 1f && IsActive && LockOnState == TargetingState.Targeting)
		{
			if (Stage.CanUpdate)
			{
				// Uses scaled Time.deltaTime, unlike the countdown timer below.
				MinimumReleaseTimeCounter = Mathf.MoveTowards(MinimumReleaseTimeCounter, 0f, Time.deltaTime);
				timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / duration);
				WormTarget.UpdateCountDown(timer);
			}

			yield return null;
		}

		if (IsActive && LockOnState == TargetingState.Targeting)
		{
			FireHeld(false);
		}
	}
	/// <summary>
	/// Holds Firing for 0.3 s of scaled time, then sets ActionState to Off, which triggers any
	/// buffered action. Ends early if the action stops being active.
	/// </summary>
	IEnumerator RoutineAfterLaunchDelay()
	{
		float counter = 0;
		float duration = 0.3f;
		while (LockOnState == TargetingState.Firing && IsActive && counter < 1f)
		{
			if (Stage.CanUpdate)
			{
				counter = Mathf.MoveTowards(counter, 1f, Time.deltaTime / duration);
			}

			yield return null;
		}

		if (IsActive)
		{
			ActionState = WeaponActionState.Off;
			LockOnState = TargetingState.Off;
		}
	}


	public override Transform GetFocusTransForLandingPadInfoLines()
	{
		return Cocoon.CentralPointTrans;
	}

	/// <summary>
	/// The base call sets Off first; targeting is undone only if a lock-on phase was running.
	/// </summary>
	public override void CancelAction()
	{
		base.CancelAction();
		if (LockOnState != TargetingState.Off)
		{
			Deactivate();
			LockOnState = TargetingState.Off;
		}
	}
	private void Deactivate()
	{
		WormTarget.Activate(false);
		Player.DirectionalInputFunction = null;
		RunnerStage.SetTimeScale(1f, MinimumReleaseTime);
		MinimumReleaseTimeCounter = 0;
	}

	public override void Remove()
	{
		base.Remove();

		Player.DirectionalInputFunction = null;

		for (int i = 0; i < WormArray.Length; i++)
		{
			Destroy(WormArray[i].gameObject);
		}
		WormArray = null;

		MuzzleFlare.Remove();

		Cocoon.Remove();
		Cocoon = null;

		Destroy(WorldCanvas.gameObject);
	}

	/// <summary>
	/// Removes only the cocoon; the worms, marker and canvas remain until Remove.
	/// </summary>
	public override void Explode(DamageData damageData)
	{
		Cocoon.Remove();
	}
}
