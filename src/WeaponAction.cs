/*
 * Provides the shared behaviour of a player weapon action: references handed in by Initiate, an
 * ActionState that decides when the action can be interrupted or can accept a buffered follow-up,
 * and energy spending. FirePressed starts an action and sets a cooldown in ShotCounter.
 * UpdateNonFixed counts that cooldown down, moves the state through its buffer and interrupt
 * windows, and returns it to Off at zero. Switching ActionState to Off or to
 * InProgressCanBeInterrupted_AnyAction calls WeaponManager.TriggerBufferedAction, so those
 * transitions are where queued actions run. Subclasses change behaviour by overriding the mode and
 * timing properties and the empty virtual hooks.
 */
using UnityEngine;

public class WeaponAction : MonoBehaviour
{
	protected enum ChargeUpStateType
	{
		NotCharging,
		Charging,
		FullyCharged,
		AfterUnleash
	}

	WeaponActionState _ActionState;
	/// <summary>
	/// Side effects run only on an actual change, so assigning the current state again does
	/// nothing. Off goes through the overridable SwitchedToOff, becoming interruptible by any
	/// action triggers the buffered action at once, and other states have no side effect.
	/// </summary>
	public WeaponActionState ActionState
	{
		get
		{
			return _ActionState;
		}
		set
		{
			if (_ActionState != value)
			{
				_ActionState = value;

				switch (value)
				{
					case WeaponActionState.Off:
						SwitchedToOff();
						break;
					case WeaponActionState.InProgress:
						break;
					case WeaponActionState.InProgressCanBeInterrupted_AnyAction:
						WeaponManager.TriggerBufferedAction();
						break;
				}
			}
		}
	}
	/// <summary>
	/// By default, returning to Off lets the manager run a buffered action.
	/// </summary>
	protected virtual void SwitchedToOff()
	{
		WeaponManager.TriggerBufferedAction();
	}


	protected RunnerStage RunnerStage { get; set; }
	protected Player Player { get; set; }
	/// <summary>
	/// These shortcuts dereference RunnerStage, Player or WeaponManager on each access, so they
	/// work only after Initiate.
	/// </summary>
	protected SoundPlayer SoundPlayer { get { return RunnerStage.SoundPlayer; } }
	protected PlayerWeaponManager WeaponManager { get; set; }
	protected WeaponData WeaponData { get; set; }
	protected WeaponBaseData WeaponBaseData { get { return WeaponData.BaseData; } }
	protected ObjectPoolManager ObjectPool { get { return RunnerStage.ObjectPool; } }
	protected CurrentGameData CurrentGameData { get { return RunnerStage.CurrentGameData; } }
	protected PlayerModuleManager ModuleManager { get { return Player.ModuleManager; } }

	/// <summary>
	/// These always read the manager's current DestroyerWeapon, so they follow weapon changes.
	/// </summary>
	protected DestroyerWeapon DestroyerWeapon { get { return WeaponManager.DestroyerWeapon; } }
	protected Transform DestroyerTurretTransform { get { return WeaponManager.DestroyerWeapon.TurretTrans; } }
	protected Vector3 DestroyerTurretPoint { get { return WeaponManager.DestroyerWeapon.TurretPoint; } }
	protected Transform MissileBayTransform { get { return WeaponManager.DestroyerWeapon.MissileHangTrans; } }
	protected Vector3 BombBayPoint { get { return MissileBayTransform.transform.position; } }


	protected PersonalEnergyBar PersonalEnergyBar { get { return RunnerStage.PlayerHUD.PersonalEnergyBar; } }


	public bool ShouldFire { get; set; }
	protected virtual bool UsesSingleShots
	{
		get
		{
			return false;
		}
	}
	protected virtual bool CanInterruptSelf
	{
		get
		{
			return false;
		}
	}


	protected TargetingSystemModule TargetingSystem { get; set; }
	public bool WeaponIsBoomeranging { get; set; }


	/// <summary>
	/// -1 means no rank has been applied, so SetRank skips UndoPreviousRank.
	/// </summary>
	protected int RankCurrent { get; set; }


	/// <summary>
	/// Remaining cooldown in seconds; it is counted down only when CooldownMode is Timed.
	/// </summary>
	protected float ShotCounter { get; set; }
	protected virtual int EnergyRequired
	{
		get
		{
			return 0;
		}
	}

	/// <summary>
	/// An EnergyRequired of 0 or less means the action costs nothing.
	/// </summary>
	protected bool UsesEnergy
	{
		get
		{
			return EnergyRequired > 0;
		}
	}
	public int GetEnergyRequired
	{
		get
		{
			return EnergyRequired;
		}
	}


	protected virtual WeaponActionCooldownMode CooldownMode
	{
		get
		{
			return WeaponActionCooldownMode.Timed;
		}
	}
	protected virtual float TimeCD
	{
		get
		{
			return 0f;
		}
	}


	protected virtual WeaponActionInterruptMode InterruptMode
	{
		get
		{
			return WeaponActionInterruptMode.CannotBeInterrupted;
		}
	}
	/// <summary>
	/// These thresholds are compared with the remaining ShotCounter in UpdateNonFixed; when the
	/// counter falls to or below one of them, its window opens.
	/// </summary>
	protected virtual float AllowInterruptTimeRemaining_All
	{
		get
		{
			return 0f;
		}
	}
	protected virtual float AllowInterruptTimeRemaining_Other
	{
		get
		{
			return 0f;
		}
	}


	protected virtual WeaponActionBufferMode BufferMode
	{
		get
		{
			return WeaponActionBufferMode.AlwaysAllowOtherActionsToBuffer;
		}
	}
	protected virtual float AllowAllActionsToBeBufferedTimeRemaining
	{
		get
		{
			return 0f;
		}
	}
	public virtual bool CanBeBuffered
	{
		get
		{
			return false;
		}
	}



	/// <summary>
	/// Any state other than Off counts as active.
	/// </summary>
	public bool IsActive
	{
		get
		{
			return ActionState != WeaponActionState.Off;
		}
	}

	protected bool IsPoweredUp
	{
		get
		{
			return CurrentGameData.IsPoweredUp;
		}
	}


	/// <summary>
	/// WeaponManager is assigned before ActionState because the setter may call
	/// WeaponManager.TriggerBufferedAction.
	/// </summary>
	public virtual void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
	{
		RunnerStage = runnerStage;
		Player = player;
		WeaponManager = weaponManager;
		WeaponData = weaponData;

		ActionState = WeaponActionState.Off;

		RankCurrent = -1;
	}
	/// <summary>
	/// Undoes the previous rank only if one was applied, then clamps the new rank. For example,
	/// rank 7 with RankMax 4 stores 4, and -1 stays -1.
	/// </summary>
	public virtual void SetRank(int rank)
	{
		if (RankCurrent >= 0)
		{
			UndoPreviousRank(RankCurrent);
		}

		RankCurrent = Mathf.Clamp(rank, -1, WeaponData.RankMax);
	}
	protected virtual void UndoPreviousRank(int rankPrevious)
	{

	}
	public virtual void Remove()
	{

	}
	public virtual void UpdateOverallDamageMultiplier()
	{

	}


	/// <summary>
	/// Does nothing unless CooldownMode is Timed and cooldown remains. Take an action started with
	/// TimeCD 0.5, BufferMode NeverAllowOtherActionsToBuffer, InterruptMode Timed and
	/// AllowInterruptTimeRemaining_All 0.1. It stays InProgress for 0.4 s, then becomes
	/// InProgressCanBeInterrupted_AnyAction, which triggers a buffered action, and turns Off when
	/// the counter reaches 0.
	/// </summary>
	public virtual void UpdateNonFixed()
	{
		if (CooldownMode == WeaponActionCooldownMode.Timed)
		{
			if (ShotCounter > 0)
			{
				ShotCounter = Mathf.MoveTowards(ShotCounter, 0f, Time.deltaTime);

				// Windows open only from plain InProgress. The interrupt check runs last, so if
				// both thresholds are met in one frame the state ends as
				// InProgressCanBeInterrupted_AnyAction.
				if (ActionState == WeaponActionState.InProgress)
				{
					switch (BufferMode)
					{
						case WeaponActionBufferMode.Timed_AnyAction:
							if (ShotCounter <= AllowAllActionsToBeBufferedTimeRemaining)
							{
								ActionState = WeaponActionState.InProgressAnyActionCanBeBuffered;
							}
							break;
						case WeaponActionBufferMode.Timed_OtherActions:
							if (ShotCounter <= AllowInterruptTimeRemaining_Other)
							{
								ActionState = WeaponActionState.InProgressCanBeInterrupted_OnlyByOtherAction;
							}
							break;
					}

					if (BufferMode == WeaponActionBufferMode.Timed_AnyAction)
					{
						if (ShotCounter <= AllowAllActionsToBeBufferedTimeRemaining)
						{
							ActionState = WeaponActionState.InProgressAnyActionCanBeBuffered;
						}
					}

					if (InterruptMode == WeaponActionInterruptMode.Timed)
					{
						if (ShotCounter <= AllowInterruptTimeRemaining_All)
						{
							ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
						}
					}
				}

				// Second pass over the current state: a buffer-open state can still become
				// interruptible, and an other-action-only window narrows to self-only buffering at
				// AllowAllActionsToBeBufferedTimeRemaining.
				switch (ActionState)
				{
					case WeaponActionState.InProgress:
					case WeaponActionState.InProgressAnyActionCanBeBuffered:
						if (InterruptMode == WeaponActionInterruptMode.Timed)
						{
							if (ShotCounter <= AllowInterruptTimeRemaining_All)
							{
								ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
							}
						}
						break;
					case WeaponActionState.InProgressCanBeInterrupted_OnlyByOtherAction:
						if (ShotCounter <= AllowAllActionsToBeBufferedTimeRemaining)
						{
							ActionState = WeaponActionState.InProgressCanBufferOnlySelf;
						}
						break;
					default:
						break;
				}

				if (ActionState != WeaponActionState.Off)
				{
					// MoveTowards lands exactly on 0, so this catches the frame the cooldown ends;
					// subclasses can override ShotCounterReachedZero.
					if (Mathf.Approximately(ShotCounter, 0))
					{
						ShotCounterReachedZero();
					}
				}
			}
		}
	}
	protected virtual void ShotCounterReachedZero()
	{
		ActionState = WeaponActionState.Off;
	}

	public virtual void ReceiveDirectionalInput(Vector2 dir)
	{

	}

	/// <summary>
	/// Deducts energy only when there is enough, and otherwise returns false with energy untouched.
	/// The energy bar is updated either way, using 0 for actions that cost nothing.
	/// </summary>
	public virtual bool FireShot()
	{
		bool hasEnoughEnergy = true;

		if (UsesEnergy)
		{
			if (HasEnoughEnergy)
			{
				Player.Energy -= EnergyRequired;
			}
			else
			{
				hasEnoughEnergy = false;
			}

			PersonalEnergyBar.SetToEnoughEnergy(EnergyRequired);
		}
		else
		{
			PersonalEnergyBar.SetToEnoughEnergy(0);
		}

		return hasEnoughEnergy;
	}


	protected bool CanBeInterrupted
	{
		get
		{
			return ActionState == WeaponActionState.Off || ActionState == WeaponActionState.InProgressCanBeInterrupted_AnyAction;
		}
	}

	protected bool HasEnoughEnergy
	{
		get
		{
			return !UsesEnergy || Player.Energy >= EnergyRequired;
		}
	}

	/// <summary>
	/// Rejects the press while a timed cooldown remains or while the state is not interruptible.
	/// Otherwise it restarts the cooldown at TimeCD and picks the starting state:
	/// AlwaysInterruptable starts interruptible, which triggers any buffered action at once.
	/// AlwaysAllowOtherActionsToBuffer starts buffer-open, and the other buffer modes start as
	/// plain InProgress.
	/// </summary>
	public virtual bool FirePressed()
	{
		if (CooldownMode == WeaponActionCooldownMode.Timed)
		{
			if (ShotCounter > 0)
			{
				return false;
			}
		}

		if (CanBeInterrupted)
		{
			if (CooldownMode == WeaponActionCooldownMode.Timed)
			{
				ShotCounter = TimeCD;
			}

			switch (InterruptMode)
			{
				case WeaponActionInterruptMode.AlwaysInterruptable:
					ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
					break;
				case WeaponActionInterruptMode.CannotBeInterrupted:
				case WeaponActionInterruptMode.Timed:
				case WeaponActionInterruptMode.AnimationTrigger:
					switch (BufferMode)
					{
						case WeaponActionBufferMode.AlwaysAllowOtherActionsToBuffer:
							ActionState = WeaponActionState.InProgressAnyActionCanBeBuffered;
							break;
						case WeaponActionBufferMode.NeverAllowOtherActionsToBuffer:
						case WeaponActionBufferMode.Timed_AnyAction:
						case WeaponActionBufferMode.Timed_OtherActions:
						case WeaponActionBufferMode.AnimationTrigger:
							ActionState = WeaponActionState.InProgress;
							break;
					}
					break;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Any of the three interruptible states accepts another action; the same action is accepted
	/// only when CanInterruptSelf is true.
	/// </summary>
	public bool CanBeInterruptedByAction(WeaponAction actionThatWantsToInterruptThis)
	{
		if (ActionState == WeaponActionState.InProgressCanBeInterrupted_AnyAction || ActionState == WeaponActionState.InProgressCanBeInterrupted_OnlyByOtherAction || ActionState == WeaponActionState.InProgressCanBufferOnlySelf)
		{
			if (actionThatWantsToInterruptThis != this || CanInterruptSelf)
			{
				return true;
			}
		}

		return false;
	}
	public bool CanBufferAction(WeaponAction actionToBuffer)
	{
		// && binds tighter than ||. So this reads: buffer-open, or interruptible by any action, or
		// other-action-only with a different action, or self-only with this same action.
		if (ActionState == WeaponActionState.InProgressAnyActionCanBeBuffered || ActionState == WeaponActionState.InProgressCanBeInterrupted_AnyAction || ActionState == WeaponActionState.InProgressCanBeInterrupted_OnlyByOtherAction && actionToBuffer != this || ActionState == WeaponActionState.InProgressCanBufferOnlySelf && actionToBuffer == this)
		{
			return true;
		}

		return false;
	}

	public virtual void FireHeld(bool com)
	{
		
	}


	public virtual void CriticalHit(Entity entityHit, Vector3 hitPoint)
	{

	}
	

	/// <summary>
	/// Empty hooks taking an int, for subclasses to override.
	/// </summary>
	public virtual void AE_AttackHit(int i)
	{
		
	}
	public virtual void AE_AttackFinished(int i)
	{
		
	}
	public virtual void AE_ReadyForNextAttack(int i)
	{
		
	}
	public virtual void AE_ReadyForNextAttackSlow(int i)
	{
		
	}
	public virtual void AE_ReadyForNextAttackFast(int i)
	{
		
	}
	public virtual void AE_SlashStart(int i)
	{
		
	}
	public virtual void AE_SlashFinish(int i)
	{
		
	}


	public virtual void SetVisibility(bool com)
	{
		
	}


	public virtual void PowerUp()
	{

	}


	public virtual void DestroyerWeaponChanged(DestroyerType destroyerType)
	{
		
	}



	public virtual void ModulesUpdated()
	{
		
	}


	/// <summary>
	/// By default the focus is the player; subclasses can point it at their own object.
	/// </summary>
	public virtual Transform GetFocusTransForLandingPadInfoLines()
	{
		return Player.CentralPointTrans;
	}


	/// <summary>
	/// Going to Off runs SwitchedToOff, so cancelling also lets a buffered action run.
	/// </summary>
	public virtual void CancelAction()
	{
		ActionState = WeaponActionState.Off;
	}
	public virtual void PlayerDied()
	{

	}
	public virtual void Explode(DamageData damageData)
	{

	}
}
