/*
 * Shared behaviour for two boss mechs, run as a state machine. RunActivity sets ActivityStatus and
 * starts the movement or routine for each activity, and subclasses fill in the empty hooks for
 * missiles, summons, projectiles and what follows melee. RoutineAimAndFire runs only while
 * ActivityStatus stays Firing. Melee combos move forward through animation events, which only act
 * when their index matches SlashComboCurrent and the activity is right. Sword-lock results,
 * thruster lights with the looping jet sound, and death effects are handled here too.
 * ET_EnterBattle must run before the thrusters are switched, because it creates JetSoundLoop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class AnvinAndZharn : BossMech
{
	protected const int VocalSlot_Entrance = 0;

	protected const int VocalSlot_Charge = 1;

	protected const int VocalSlot_Aim = 2;

	protected const int VocalSlot_MissileLaunch = 3;

	protected const int VocalSlot_Pain = 4;

	protected const int VocalSlot_Death = 5;

	[SerializeField]
	private FlickeringLight BackBoosterLight;

	[SerializeField]
	private FlickeringLight DownwardThrusterLight;

	[SerializeField]
	private Transform GunArmTrans;

	[SerializeField]
	private Transform HeadTrans;

	[SerializeField]
	private FlickeringLight HandLight;

	[SerializeField]
	private SoundData JetSound;

	[SerializeField]
	protected MovementBarricade Barricade;

	[SerializeField]
	protected EventTrigger DeathSpeechTrigger;

	protected AnvinZharnActivityType ActivityStatus { get; set; }

	/// <summary>
	/// Alternates between 0 and 1. It picks both the slash voice and the combo animation, and the
	/// animation events must pass the same index.
	/// </summary>
	private int SlashComboCurrent { get; set; }

	private int[] SlashComboIdArray { get; set; }

	protected virtual int VolleysPerRoundMax
	{
		get
		{
			return 0;
		}
	}

	protected SoundLooper JetSoundLoop { get; set; }

	private bool ArmRotationActive { get; set; }

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		// The sword stays hidden and the colliders stay off until the battle starts and ET_StartAI
		// turns them on.
		Sword.Initiate(runnerStage, this, null);
		Sword.IsVisible = false;
		EnableAllColliders(false);
	}

	public override void ET_EnterBattle()
	{
		base.ET_EnterBattle();
		// ActivateBackBooster fades this loop in and out, so calling it before this line would
		// find no looper.
		JetSoundLoop = RunnerStage.CreateSoundLooper(JetSound, base.transform, true, true, false);
		SlashComboIdArray = new int[]
		{
			Constants.AnimationStates.Mech.SwordCombo1,
			Constants.AnimationStates.Mech.SwordCombo2
		};
		Sword.IsVisible = true;
	}

	public override void ET_StartAI()
	{
		UpdateAxisPosition(PersonalRight, MainRouteUp);
		EnableAllColliders(true);
		StartCoroutine(RoutineArmMovement());
		RunnerStage.ObjectPool.ClearOutAllItems();
	}

	protected virtual void RunActivity(AnvinZharnActivityType activityType)
	{
		ActivityStatus = activityType;
		switch (activityType)
		{
		case AnvinZharnActivityType.Firing:
			SetMovementType(MechMovementType.FlyingAround);
			StartCoroutine(RoutineAimAndFire());
			break;
		case AnvinZharnActivityType.SwordAttack:
			SetMovementType(MechMovementType.FlyingAround);
			StartCoroutine(RoutinePositionForSwordAttack());
			break;
		case AnvinZharnActivityType.HomingMissiles:
			SetMovementType(MechMovementType.Landing);
			StartHomingMissileLanding();
			break;
		case AnvinZharnActivityType.SwordLocked:
			SetMovementType(MechMovementType.SwordLocked);
			break;
		case AnvinZharnActivityType.LostSwordLock:
			// The mech is pushed opposite to the way it faces with force 9, then switched to
			// landing movement.
			LoseSwordLock(Vector2.right * (0f - (float)FacingDir), 9f);
			SetMovementType(MechMovementType.Landing);
			break;
		case AnvinZharnActivityType.SummonUndead:
			StartSummonUndeadSequence();
			break;
		case AnvinZharnActivityType.FinalSummon:
			StartFinalSummon();
			break;
		}
	}

	protected virtual void StartHomingMissileLanding()
	{
	}

	protected virtual void StartSummonUndeadSequence()
	{
	}

	protected virtual void StartFinalSummon()
	{
	}

	public override void UpdateFixed()
	{
		base.UpdateFixed();
		// AimAngle eases toward its target by a factor of deltaTime times 5 each fixed step. At a
		// 0.02s step that covers 10% of the remaining gap.
		AimAngle = Mathf.Lerp(AimAngle, AimAngleTarget, Time.deltaTime * 5f);
	}

	private IEnumerator RoutineArmMovement()
	{
		ArmRotationActive = true;
		while (ArmRotationActive)
		{
			// The gun arm turns by the full negative aim angle and the head by half of it, both in
			// local space, every fixed step until Explode clears the flag.
			GunArmTrans.transform.Rotate(PersonalForward, 0f - AimAngle, Space.Self);
			HeadTrans.transform.Rotate(PersonalForward, AimAngle * -0.5f, Space.Self);
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	protected virtual float ShotInterval
	{
		get
		{
			return 0.85f;
		}
	}

	protected virtual int ShotRoundTotal
	{
		get
		{
			return 3;
		}
	}

	/// <summary>
	/// States: 0 waits for the interval and a firing position; 1 and 2 are the two halves of the
	/// charge, with aiming frozen in 2; 3 fires the volleys; 4 pauses between rounds; 5 straightens
	/// the aim before handing off; 6 idles. The counter only advances while the mech is not
	/// turning.
	/// </summary>
	private IEnumerator RoutineAimAndFire()
	{
		float counter = 0f;
		int state = 0;
		bool canAim = true;
		float xOffsetMin = -0.5f;
		float chargeUpDuration = 0.55f;
		float chargeUpDurationHalf = chargeUpDuration * 0.5f;
		int volleysPerRoundCount = 0;
		float shotInterval = 0.23f;
		int roundTotal = ShotRoundTotal;
		while (IsAlive && ActivityStatus == AnvinZharnActivityType.Firing)
		{
			if (Stage.CanUpdate)
			{
				if (state == 0 || state == 4 || state == 5)
				{
					TurnCheck();
				}
				if (!IsTurning)
				{
					counter += Time.deltaTime;
				}
				switch (state)
				{
				case 0:
					if (counter >= ShotInterval)
					{
						bool aimCondition = false;
						// With the offset of -0.5 and a target x of 10, a mech facing right may
						// aim while its x is below 10.5, and one facing left while its x is above
						// 9.5.
						if (FacingDir == 1)
						{
							if (AxisPosition.x < EnemyControl.TargetAxisPosition.x - xOffsetMin)
							{
								aimCondition = true;
							}
						}
						else if (AxisPosition.x > EnemyControl.TargetAxisPosition.x + xOffsetMin)
						{
							aimCondition = true;
						}
						if (aimCondition)
						{
							counter = 0f;
							state++;
							SoundPlayer.PlaySound(VocalSoundArray[2]);
							ChargeUp.Play();
						}
					}
					break;
				case 1:
					if (counter >= chargeUpDurationHalf)
					{
						counter = 0f;
						state++;
						canAim = false;
					}
					break;
				case 2:
					if (counter >= chargeUpDurationHalf)
					{
						// Starting the counter at the shot interval makes the first volley fire on
						// the next update instead of 0.23s later.
						counter = shotInterval;
						state++;
						volleysPerRoundCount = 0;
						ChargeUp.Stop();
					}
					break;
				case 3:
					if (!(counter >= shotInterval))
					{
						break;
					}
					counter = 0f;
					// Volleys come 0.23s apart. With the base VolleysPerRoundMax of 0, the state
					// goes straight to the pause, while Anvin fires 3 volleys and then the final
					// shot.
					if (volleysPerRoundCount < VolleysPerRoundMax)
					{
						Vector3 position = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
						Vector3 vector = RunnerStage.GetFlattenedZDir(TurretDir, PersonalForward);
						FireProjectile(position, vector);
						if (++volleysPerRoundCount == VolleysPerRoundMax)
						{
							FireFinalShotOfVolley(position, vector);
						}
					}
					else
					{
						state++;
					}
					break;
				case 4:
					if (counter >= 0.4f)
					{
						counter = 0f;
						// Three rounds by default: the counter goes 3 to 2 to 1 through state 0
						// again, and the third round ends in state 5.
						if (--roundTotal > 0)
						{
							CheckForActionInterupt();
							canAim = true;
							state = 0;
						}
						else
						{
							AimAngleTarget = 0f;
							state = 5;
						}
					}
					break;
				case 5:
					if (counter >= 0.45f)
					{
						counter = 0f;
						state = 6;
						RunActivityAfterFiring();
					}
					break;
				}
				if (canAim)
				{
					// The direction to the player is rotated 90 degrees toward the facing side,
					// turned into an angle and clamped between the subclass aim limits.
					Vector2 aim = Quaternion.AngleAxis(90f * FacingDir, Vector3.forward) * Calculations.GetDirBetween2Vectors(base.AxisPosition, Player.AxisPosition);
					AimAngleTarget = Mathf.Clamp(Calculations.GetAngle(aim), AimAngleLimitLower, AimAngleLimitUpper);
				}
			}
			yield return null;
		}
		AimAngleTarget = 0f;
	}

	protected virtual void FireFinalShotOfVolley(Vector3 shotPos, Vector3 shotDir)
	{
	}

	protected virtual void RunActivityAfterFiring()
	{
		RunActivity(AnvinZharnActivityType.SwordAttack);
	}

	protected virtual void FireProjectile(Vector3 shotPos, Vector3 baseShotDir)
	{
	}

	protected override void StartSwordApproach()
	{
		base.StartSwordApproach();
		SoundPlayer.PlaySound(VocalSoundArray[1]);
	}

	public override void Attack()
	{
		// The index is bumped before use, so the first attack after a reset plays index 1, then 0,
		// then 1.
		if (++SlashComboCurrent == 2)
		{
			SlashComboCurrent = 0;
		}
		SoundPlayer.PlaySound(SlashVocalSoundArray[SlashComboCurrent]);
		TurnCheck();
		PlayAnim(SlashComboIdArray[SlashComboCurrent], 0.13f);
	}

	public override MeleeWeapon GetMeleeWeaponForSwordLock
	{
		get
		{
			return Sword;
		}
	}

	public override void FinishSwordLock(bool win)
	{
		base.FinishSwordLock(win);
		if (win)
		{
			PushAway(Vector2.right * (0f - (float)FacingDir), 4f);
			StartCoroutine(RoutineRestartAttackAfterSwordLockWin());
			SetMovementType(MechMovementType.Landing);
		}
		else
		{
			RunActivity(AnvinZharnActivityType.LostSwordLock);
		}
	}

	private IEnumerator RoutineRestartAttackAfterSwordLockWin()
	{
		yield return new WaitForSeconds(0.3f);
		RestoreAnimationState(0.25f);
		RunActivity(AnvinZharnActivityType.SwordAttack);
	}

	public override void AE_AttackFinished(int i)
	{
		if (IsAlive && i == SlashComboCurrent && ActivityStatus != AnvinZharnActivityType.SwordLocked)
		{
			RestoreAnimationState(0.2f);
		}
	}

	public override void AE_ReadyForNextAttack(int i)
	{
		if (!IsAlive || i != SlashComboCurrent || ActivityStatus != AnvinZharnActivityType.SwordAttack)
		{
			return;
		}
		// Each ready event uses up one attack. The combo goes on while attacks remain and the
		// target is alive, falls back to Firing if the target is dead, and otherwise calls the
		// subclass hook.
		if (--AttackCount > 0)
		{
			if (EnemyControl.Target.IsAlive)
			{
				Attack();
			}
			else
			{
				RunActivity(AnvinZharnActivityType.Firing);
			}
		}
		else
		{
			RunNextActionAfterMeleeAttack();
		}
	}

	protected virtual void RunNextActionAfterMeleeAttack()
	{
	}

	public override void AE_SlashStart(int i)
	{
		if (IsAlive && i == SlashComboCurrent && ActivityStatus == AnvinZharnActivityType.SwordAttack)
		{
			Sword.Slash(MeleeAttackType.Normal, 1f, 1f, true);
		}
	}

	public override void AE_SlashFinish(int i)
	{
		if (IsAlive && i == SlashComboCurrent && ActivityStatus == AnvinZharnActivityType.SwordAttack)
		{
			Sword.StopSlash();
		}
	}

	public override void TurnModuleUpdate(float turnAngle)
	{
		// The turn angle is measured about PersonalUp from the route's right-facing rotation.
		Rotation = MainRouteData.RotationRight * Quaternion.AngleAxis(turnAngle, PersonalUp);
		RB.MoveRotation(Rotation);
	}

	protected override bool ClashCanResultInSwordLock
	{
		get
		{
			// A clash can become a sword lock only during a sword attack.
			return ActivityStatus == AnvinZharnActivityType.SwordAttack;
		}
	}

	protected override void RecoverFromSwordLockLoss()
	{
		RestoreAnimationState(0.35f);
	}

	public override void StartSwordLock(float weight)
	{
		// The slash is stopped and the activity set to SwordLocked before the base lock starts, so
		// slash animation events no longer match SwordAttack.
		Sword.StopSlash();
		RunActivity(AnvinZharnActivityType.SwordLocked);
		base.StartSwordLock(weight);
	}

	protected override void LoseSwordLock(Vector3 dir, float force)
	{
		base.LoseSwordLock(dir, force);
		SoundPlayer.PlaySound(VocalSoundArray[4]);
	}

	protected override void SetAllThrustersOff()
	{
		ActivateDownwardThruster(false);
		ActivateBackBooster(false);
	}

	protected override void SetThrustersForFlying()
	{
		ActivateDownwardThruster(true);
		ActivateBackBooster(false);
	}

	protected override void SetThrustersForDashAndSwordLock()
	{
		ActivateDownwardThruster(false);
		ActivateBackBooster(true);
	}

	protected override void ActivateDownwardThruster(bool com)
	{
		if (com)
		{
			DownwardThrusterLight.Play();
		}
		else
		{
			DownwardThrusterLight.Stop();
		}
	}

	protected override void ActivateBackBooster(bool com)
	{
		if (com)
		{
			BackBoosterLight.Play();
			JetSoundLoop.FadeIn(0.2f);
		}
		else
		{
			BackBoosterLight.Stop();
			JetSoundLoop.FadeOut(0.2f);
		}
	}

	protected override void ActivateFX(bool com)
	{
		base.ActivateFX(com);
		if (com)
		{
			HandLight.Play();
		}
		else
		{
			HandLight.Stop();
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		ActivateFX(false);
		RunnerStage.ShakeCamera(0.12f, 0.2f, null);
		SoundPlayer.PlaySound(VocalSoundArray[5]);
		RunnerStage.CreatePooledPTFX(PooledPTFXType.ExplosionMedium, GorePoint, Quaternion.identity);
		SoundPlayer.PlaySound(DeathSound);
		Sword.StopSlash();
		RunnerStage.CreateFlashFade(FaderColour.White, 0.25f, 0.125f);
		RestoreAnimationState(0.3f);
	}

	public override void Explode(Vector3 explodePoint)
	{
		// This ends RoutineArmMovement before the base explosion runs.
		ArmRotationActive = false;
		base.Explode(explodePoint);
	}

	protected enum AnvinZharnActivityType
	{
		None,
		Firing,
		SwordAttack,
		HomingMissiles,
		SwordLocked,
		LostSwordLock,
		SummonUndead,
		FinalSummon
	}
}
