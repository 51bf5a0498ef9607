/*
 * Implements a hold-to-charge weapon action. Holding fire starts a coroutine that waits out a
 * delay, charges, and then reaches full charge. Releasing at full charge with enough energy
 * unleashes the attack. The ChargeUpState property ties this together: each change runs the exit
 * hook of the old state and the entry hook of the new one, and these hooks start and stop the two
 * effects and the player's slowed movement. After an unleash, a second coroutine holds
 * AfterUnleash for AfterUnleashTime and then turns the action Off.
 */
using System.Collections;
using UnityEngine;

public class WA_ChargeUp : WeaponAction {
    private WeaponAction.ChargeUpStateType _ChargeUpState;

    protected virtual float ChargeDelayDuration => 0.3f;
    /// <summary>
    /// The base setter discards assignments. A subclass that sets the duration at run time must
    /// override the property with real storage.
    /// </summary>
    protected virtual float ChargeDuration {
        get => 1f;
        set { }
    }
    protected virtual int ChargeUpEnergyRequired => 0;
    protected virtual float AfterUnleashTime => 0.5f;

    protected ChargeUpFX ChargeUp { get; set; }
    protected ChargeUpFX FullyCharged { get; set; }
    protected bool FireIsHeld { get; set; }
    protected virtual bool HasTimedReturnToNormal => true;
    protected virtual bool SlowDownMovementForChargeUp => true;
    protected bool ChargingIsAllowed { get; set; }
    protected WeaponAction.ChargeUpStateType ChargeUpState {
        get => _ChargeUpState;
        set {
            // Hooks run before the field is assigned, so inside StopCharging, BecameFullyCharged
            // and the others, ChargeUpState still reads the old state. Setting the same value
            // again runs no hook, and NotCharging and AfterUnleash have no hooks of their own.
            if (value != _ChargeUpState) {
                switch (_ChargeUpState) {
                    case WeaponAction.ChargeUpStateType.Charging:
                        StopCharging();
                        break;
                    case WeaponAction.ChargeUpStateType.FullyCharged:
                        StopFullCharge();
                        break;
                }
                switch (value) {
                    case WeaponAction.ChargeUpStateType.Charging:
                        StartedCharging();
                        break;
                    case WeaponAction.ChargeUpStateType.FullyCharged:
                        BecameFullyCharged();
                        break;
                }
                _ChargeUpState = value;
            }
        }
    }

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData) {
        base.Initiate(runnerStage, player, weaponManager, weaponData);
        ChargingIsAllowed = true;
    }

    protected override void ShotCounterReachedZero() {
        // Running out of shots is ignored while the trigger is held or during the post-unleash
        // window, so the action stays on for the charge or unleash coroutines.
        if (!FireIsHeld && (ChargeUpState != WeaponAction.ChargeUpStateType.AfterUnleash))
            ActionState = WeaponActionState.Off;
    }

    public override void FireHeld(bool com) {
        base.FireHeld(com);
        // Only a change in held state is acted on, and input is ignored entirely during
        // AfterUnleash. A press starts one charge coroutine. A release only clears FireIsHeld,
        // which ends that coroutine's loop on its next frame.
        if ((FireIsHeld != com) && (ChargeUpState != WeaponAction.ChargeUpStateType.AfterUnleash)) {
            FireIsHeld = com;
            if (FireIsHeld && ChargingIsAllowed)
                StartCoroutine(RoutineChargeUp());
        }
    }

    private IEnumerator RoutineChargeUp() {
        ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
        ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
        float timer = 0f;
        // The timer only advances on frames where the stage can update, so paused frames do not
        // count. With the base defaults, Charging begins 0.3 s after the press and FullyCharged 1
        // s after that, 1.3 s in total.
        while (Player.IsAlive && FireIsHeld && (Player.Energy >= ChargeUpEnergyRequired) && ChargingIsAllowed) {
            if (Stage.CanUpdate) {
                timer += Time.deltaTime;
                switch (ChargeUpState) {
                    case WeaponAction.ChargeUpStateType.NotCharging:
                        if (timer >= ChargeDelayDuration) {
                            timer = 0f;
                            ChargeUpState = WeaponAction.ChargeUpStateType.Charging;
                        }
                        break;
                    case WeaponAction.ChargeUpStateType.Charging:
                        if (timer >= ChargeDuration) {
                            timer = 0f;
                            ChargeUpState = WeaponAction.ChargeUpStateType.FullyCharged;
                        }
                        break;
                }
            }
            yield return null;
        }
        // Energy is checked again at release, so a charge that is full but no longer affordable is
        // treated as failed.
        if (Player.IsAlive && (ChargeUpState == WeaponAction.ChargeUpStateType.FullyCharged) && (Player.Energy >= ChargeUpEnergyRequired)) {
            UnleashedChargedAttack();
            StartCoroutine(RoutineAfterUnleashDelay());
        } else {
            ChargeUpFailed();
        }
    }

    private IEnumerator RoutineAfterUnleashDelay() {
        float timer = 0f;
        // The loop ends early if something else sets the action to Off or
        // InProgressAnyActionCanBeBuffered, or moves the state out of AfterUnleash. In that case
        // none of the reset below runs.
        while (Player.IsAlive && ActionState != WeaponActionState.Off && ActionState != WeaponActionState.InProgressAnyActionCanBeBuffered && (ChargeUpState == WeaponAction.ChargeUpStateType.AfterUnleash)) {
            if (Stage.CanUpdate) {
                timer += Time.deltaTime;
                if (timer >= AfterUnleashTime) {
                    ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
                    Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
                    // FireHeld ignored input during AfterUnleash, so a trigger held through the
                    // unleash would leave FireIsHeld true. Clearing it makes the next
                    // FireHeld(true) count as a new press.
                    FireIsHeld = false;
                    ActionState = WeaponActionState.Off;
                    UnleashFinished();
                }
            }
            yield return null;
        }
    }

    protected virtual void UnleashFinished() { }

    protected virtual void StartedCharging() {
        ChargeUp.Play();
        if (SlowDownMovementForChargeUp)
            Player.SetMovementSpeed(PlayerMovementSpeedType.Slow);
    }

    protected virtual void StopCharging() {
        ChargeUp.Stop();
        Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
    }

    protected virtual void BecameFullyCharged() {
        FullyCharged.Play();
        if (SlowDownMovementForChargeUp)
            Player.SetMovementSpeed(PlayerMovementSpeedType.Slow);
    }

    protected virtual void StopFullCharge() {
        FullyCharged.Stop();
        Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
    }

    protected virtual void UnleashedChargedAttack() {
        ChargeUpState = WeaponAction.ChargeUpStateType.AfterUnleash;
        Player.SetMovementSpeed(PlayerMovementSpeedType.Slow);
    }

    protected virtual void ChargeUpFailed() {
        // ActionState is turned off here only on a release mid-charge. The state change after the
        // if then runs the exit hook of whichever state was active.
        if (ChargeUpState == WeaponAction.ChargeUpStateType.Charging) {
            ActionState = WeaponActionState.Off;
            Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
        }
        ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
    }

    public override void CancelAction() {
        if (ActionState != WeaponActionState.Off) {
            base.CancelAction();
            FireIsHeld = false;
            Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
        }
        // This runs outside the if, so the charge effects are stopped even when the action was
        // already Off.
        ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
    }

    public override void Remove() {
        base.Remove();
        // Destroys the two effect objects a subclass assigned for the charging and fully charged
        // stages.
        if (ChargeUp != null)
            GameObject.Destroy(ChargeUp.gameObject);
        if (FullyCharged)
            GameObject.Destroy(FullyCharged.gameObject);
    }
}
