/*
 * Animates a boss made of an array of body bones plus an upper and lower jaw: the bones wriggle,
 * aim toward the target and bend sideways. In this code UpdateRotation is called from
 * RoutineWriggle, so the angles that RoutineReach smooths show only while the wriggle loop runs;
 * both loops stop when CanUpdate goes false. ChangeWriggle and OpenJaws restart named coroutines
 * so that only one of each runs at a time. The death sequence ends by calling the virtual
 * SpawnItem and Finish, which subclasses fill in.
 */
using System.Collections;
using UnityEngine;

public class ShipBursterBase : Character
{
	[SerializeField] private Transform[] BodyBoneArray;

	[SerializeField] private Transform JawBoneUpper;
	private const float JawUpperClosedAngle = -3.47f;
	private const float JawUpperOpenAngle = -45f;

	[SerializeField] private Transform JawBoneLower;
	private const float JawLowerClosedAngle = 9.64f;
	private const float JawLowerOpenAngle = 65f;

	[SerializeField] protected SoundData[] VocalSoundArray;
	protected const int VOCAL_SLOT_EMERGE = 0;
	protected const int VOCAL_SLOT_FIRE_BEAM = 1;
	protected const int VOCAL_SLOT_FIRE_WORMS = 2;
	protected const int VOCAL_SLOT_DEATH = 3;

	[SerializeField] private ParticleSystem DeathPTFX;
	[SerializeField] private PooledPTFX NeckSprayPTFX;

	protected const float RotDurationDefault = 0.35f;
	protected const float RotDurationFiring = 1.9f;
	private float RotationAngleVel;
	private float SideBendAngleVel;

	/// <summary>
	/// Packs the three wriggle targets into one value, because StartCoroutine by name passes a
	/// single argument.
	/// </summary>
	private struct WriggleChangeData
	{
		public float ChangeDuration;
		public float WriggleVolumeTarget;
		public float WriggleSpeedTarget;

		public WriggleChangeData(float wriggleVolume, float wriggleSpeed, float changeDuration)
		{
			WriggleVolumeTarget = wriggleVolume;
			WriggleSpeedTarget = wriggleSpeed;
			ChangeDuration = changeDuration;
		}
	}

	private const string ROUTINE_CHANGE_WRIGGLE = "RoutineChangeWriggle";
	private const string ROUTINE_OPEN_JAW = "RoutineOpenJaw";

	/// <summary>
	/// The head is the second-to-last bone, and RoutineDeath also uses the third-to-last, so the
	/// array needs at least three bones.
	/// </summary>
	protected Transform HeadBone { get { return BodyBoneArray[BodyBoneArray.Length - 2]; } }
	protected override bool AddsToKillCount { get { return true; } }

	protected System.Collections.Generic.List<Entity> ProjectileList { get; set; }

	protected float RotDuration { get; set; }
	protected bool CanUpdate { get; set; }
	protected Vector3 BasePosition { get; set; }
	private Quaternion BaseRotation { get; set; }
	private Quaternion RotationOffset { get; set; }

	private float RotationAngle { get; set; }
	protected float RotationAngleTarget { get; set; }

	private float SideBendAngle { get; set; }
	protected float SideBendAngleTarget { get; set; }
	protected float SideBendDuration { get; set; }

	private float WriggleVolume { get; set; }
	private float WriggleSpeed { get; set; }
	private float[] WriggleAngleOffset { get; set; }

	private float JawOpenVolume { get; set; }

	protected virtual float DeathBendAngle { get { return 0f; } }

	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);

		ProjectileList = new System.Collections.Generic.List<Entity>();

		RotDuration = RotDurationDefault;
		// A 90 degree turn about -Z, applied to the target direction before RoutineReach takes its
		// angle.
		RotationOffset = Quaternion.AngleAxis(90f, -Vector3.forward);

		// BasePosition is captured before SetInitialPosition runs, so a subclass can move the body
		// away and later return it to the placed spot.
		BasePosition = transform.position;
		BaseRotation = transform.rotation;
		SetInitialPosition();
		Rotation = BaseRotation;

		// Holds the latest wriggle angle for each bone; RoutineWriggle writes it and
		// UpdateRotation reads it.
		WriggleAngleOffset = new float[BodyBoneArray.Length];
	}

	public virtual void Go()
	{
	}

	protected virtual void SetInitialPosition() { }

	protected void ChangeToStandardWriggle(float duration)
	{
		ChangeWriggle(7.5f, 0.4f, duration);
	}

	protected void ChangeWriggle(float wriggleVolume, float wriggleSpeed, float changeDuration)
	{
		// Stopping by name first keeps a single wriggle change running; the string must match the
		// method name.
		StopCoroutine(ROUTINE_CHANGE_WRIGGLE);
		StartCoroutine(ROUTINE_CHANGE_WRIGGLE, new WriggleChangeData(wriggleVolume, wriggleSpeed, changeDuration));
	}

	/// <summary>
	/// Lerps speed and volume linearly from their current values to the targets over
	/// ChangeDuration, pausing while the stage can't update.
	/// </summary>
	private IEnumerator RoutineChangeWriggle(WriggleChangeData wriggleChangeData)
	{
		float timer = 0f;

		float wriggleSpeedStart = WriggleSpeed;
		float wriggleVolumeStart = WriggleVolume;

		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / wriggleChangeData.ChangeDuration);

				WriggleSpeed = Mathf.Lerp(wriggleSpeedStart, wriggleChangeData.WriggleSpeedTarget, timer);
				WriggleVolume = Mathf.Lerp(wriggleVolumeStart, wriggleChangeData.WriggleVolumeTarget, timer);
			}

			yield return null;
		}
	}

	protected IEnumerator RoutineWriggle()
	{
		WriggleSpeed = 0.85f;
		WriggleVolume = 15f;

		// Phase offsets indexed by bone, so the bones trail one another through the wave.
		float[] wriggleOffset = new float[] { 0f, 0.2f, RotDurationDefault, 0.4f, 0.425f };

		float wriggleTime = 0f;

		while (CanUpdate)
		{
			if (Stage.CanUpdate)
			{
				// WriggleSpeed sets how fast wriggleTime advances, and WriggleVolume scales the
				// value from GetMotionTime into degrees added to each bone's Z angle.
				wriggleTime += WriggleSpeed * Time.deltaTime;
				for (int i = 0; i < BodyBoneArray.Length; i++)
				{
					WriggleAngleOffset[i] = Calculations.GetMotionTime(wriggleTime + wriggleOffset[i], EaseType.EaseInOutSine) * WriggleVolume;
				}

				UpdateRotation();
			}

			yield return null;
		}
	}

	protected IEnumerator RoutineReach()
	{
		// The aim is clamped to ±89 degrees only here; the death code sets RotationAngleTarget
		// directly, so DeathBendAngle can go past it.
		float angleLimit = 89f;

		while (CanUpdate)
		{
			if (Stage.CanUpdate)
			{
				// After death the target isn't overwritten, so the targets set by RunDeathAction
				// and RoutineDeath take effect.
				if (IsAlive)
				{
					Vector2 direction = RotationOffset * Calculations.GetDirBetween2Vectors(AxisPosition, EnemyControl.TargetAxisPosition);
					RotationAngleTarget = Mathf.Clamp(Calculations.GetAngle(direction), -angleLimit, angleLimit);
				}

				// RotDuration and SideBendDuration are SmoothDamp smoothing times, so larger
				// values make the body follow more slowly.
				RotationAngle = Mathf.SmoothDamp(RotationAngle, RotationAngleTarget, ref RotationAngleVel, RotDuration);
				SideBendAngle = Mathf.SmoothDamp(SideBendAngle, SideBendAngleTarget, ref SideBendAngleVel, SideBendDuration);
			}

			yield return null;
		}
	}

	public override void UpdateRotation()
	{
		// Each bone turns by a quarter of the negated aim angle plus its own wriggle offset; e.g.
		// RotationAngle 40 gives -10 degrees on Z for each bone.
		float angleToRotate = RotationAngle * -0.25f;

		for (int i = 0; i < BodyBoneArray.Length; i++)
		{
			if (i == 0)
			{
				// Only the first bone carries the 90 degree yaw base, and the side bend subtracts
				// from it.
				BodyBoneArray[i].transform.localEulerAngles = new Vector3(0f, 90f - SideBendAngle, angleToRotate + WriggleAngleOffset[i]);
			}
			else
			{
				BodyBoneArray[i].transform.localEulerAngles = new Vector3(0f, -SideBendAngle, angleToRotate + WriggleAngleOffset[i]);
			}
		}
	}

	protected void OpenJaws(float openVolume = 0.8f)
	{
		StopCoroutine(ROUTINE_OPEN_JAW);
		StartCoroutine(ROUTINE_OPEN_JAW, openVolume);
	}

	private IEnumerator RoutineOpenJaw(float openVolumeTarget)
	{
		float openDuration = 0.15f;
		bool shouldVibrate = true;

		// Opening takes 0.15 s and then vibrates; closing to 0 takes 0.5 s with no vibration.
		if (Mathf.Approximately(openVolumeTarget, 0f))
		{
			openDuration = 0.5f;
			shouldVibrate = false;
		}

		float openVolumeStart = JawOpenVolume;
		float timer = 0f;
		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / openDuration);
				JawOpenVolume = Mathf.Lerp(openVolumeStart, openVolumeTarget, timer);
				UpdateJaw();
			}

			yield return null;
		}

		if (shouldVibrate)
		{
			// The vibration never stops by itself. It swings between the reached value and 0.14
			// below it, 0.05 s each way, until the next OpenJaws call stops it; e.g. 0.85
			// oscillates between 0.71 and 0.85.
			float jawOpenMax = JawOpenVolume;
			float jawOpenMin = JawOpenVolume - 0.14f;
			float vibrateTimer = 1f;
			int vibrateDir = -1;
			float vibrateDuration = 0.05f;

			while (true)
			{
				if (Stage.CanUpdate)
				{
					if (vibrateDir == 1)
					{
						vibrateTimer = Mathf.MoveTowards(vibrateTimer, 1f, Time.deltaTime / vibrateDuration);

						if (Mathf.Approximately(vibrateTimer, 1f))
						{
							vibrateDir = -1;
						}
					}
					else
					{
						vibrateTimer = Mathf.MoveTowards(vibrateTimer, 0f, Time.deltaTime / vibrateDuration);

						if (Mathf.Approximately(vibrateTimer, 0f))
						{
							vibrateDir = 1;
						}
					}

					JawOpenVolume = Mathf.Lerp(jawOpenMin, jawOpenMax, vibrateTimer);
					UpdateJaw();
				}

				yield return null;
			}
		}
	}

	private void UpdateJaw()
	{
		// JawOpenVolume places each jaw between its closed and open angle; at 0.8 the lower jaw
		// sits at about 53.9 degrees.
		JawBoneLower.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(JawLowerClosedAngle, JawLowerOpenAngle, JawOpenVolume));
		JawBoneUpper.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(JawUpperClosedAngle, JawUpperOpenAngle, JawOpenVolume));
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		SoundPlayer.PlaySound(VocalSoundArray[VOCAL_SLOT_DEATH]);

		// Aim and bend ease back to zero with 1 s smoothing times while the jaws gape and the
		// wriggle grows; RoutineReach keeps smoothing toward these targets.
		RotationAngleTarget = 0f;
		RotDuration = 1f;
		SideBendAngleTarget = 0f;
		SideBendDuration = 1f;
		OpenJaws(0.95f);
		ChangeWriggle(11f, 0.9f, 1f);
		DeathPTFX.Play();

		StartCoroutine(RoutineDeath());
	}

	private IEnumerator RoutineDeath()
	{
		yield return new WaitForSeconds(2.1f);

		SoundPlayer.PlaySound(ExplodeSound);
		RunnerStage.ShakeCamera(0.2f, 0.45f, null);
		RunnerStage.SpawnPooledItem(PooledItemType.VigorOrb, null, HeadBone.transform.position, Quaternion.identity, Vector2.zero, FindScreenType.Off, false, ItemMovementType.Static);
		RunnerStage.SpawnEnergyOrbsInACircle(Constants.EnergyOrbTotalFromBoss, Constants.Player.EnergyPerOrbNormal, HeadBone.transform.position);
		RunnerStage.CreateFlashFade(FaderColour.Red, 0.5f, 0.15f);
		RunnerStage.CreatePooledPTFX(PooledPTFXType.GoreExplosionLarge, HeadBone.transform.position, Quaternion.identity);
		NeckSprayPTFX.Go(RunnerStage, true);
		ExplodingPartManager.Explode(RunnerStage, BodyBoneArray[BodyBoneArray.Length - 3].transform.position, default(DamageData), false);
		// Scaling the head to zero on X and Y hides it after the explosion.
		HeadBone.transform.localScale = new Vector3(0, 0, 1);
		MeshFX.Shaker.Shake(0.13f, 0.65f);
		// A 9 s change to a very low speed slows the rest of the body almost to a stop.
		ChangeWriggle(5f, 0.05f, 9f);
		RunnerStage.DramaticSlowDown(0.85f);
		RunnerStage.ActivateXylasRage(false);

		yield return new WaitForSeconds(0.5f);

		SpawnItem();

		yield return new WaitForSeconds(1f);
		// Bends the body toward the subclass's DeathBendAngle with a slow 3 s smoothing time.
		RotationAngleTarget = DeathBendAngle;
		RotDuration = 3f;

		// Finish waits while a dropped item floats; if SpawnItem dropped nothing, the state is
		// whatever it was before.
		while (BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
		{
			yield return null;
		}

		Finish();
	}

	protected virtual void Finish()
	{
	}

	protected virtual void SpawnItem()
	{
	}
}
