/*
 * Charge-up burst attack built on WA_ChargeUp. Charging starts at once, and the player must keep
 * at least 240 energy throughout. On release at full charge, the weapon spends that energy and
 * fires a child Electroburst object. Each rank builds a fresh Electroburst from the prefab list
 * and sets a shorter charge time.
 */
using UnityEngine;

public class WA_Electroburst : WA_ChargeUp {
    protected override float TimeCD => 0.55f;
    protected override bool UsesSingleShots => false;
    /// <summary>
    /// The auto-property gives ChargeDuration real storage, so the per-rank values assigned in
    /// SetRank take effect.
    /// </summary>
    protected override float ChargeDuration { get; set; }
    protected override float ChargeDelayDuration => 0f;
    protected override int EnergyRequired => 0;
    protected override int ChargeUpEnergyRequired => 240;
    public override bool CanBeBuffered => true;
    private Electroburst Electroburst { get; set; }
    protected override float AfterUnleashTime => 0.8f;
    protected override WeaponActionBufferMode BufferMode => WeaponActionBufferMode.NeverAllowOtherActionsToBuffer;
    protected override WeaponActionInterruptMode InterruptMode => WeaponActionInterruptMode.AlwaysInterruptable;
    protected override WeaponActionCooldownMode CooldownMode => WeaponActionCooldownMode.None;
    protected override bool SlowDownMovementForChargeUp => false;

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData) {
        base.Initiate(runnerStage, player, weaponManager, weaponData);
        // ObjArray[0] and [1] are the charging and fully charged effects. From index 2 on, the
        // array holds one burst prefab per rank.
        ChargeUp = RunnerStage.CreateChargeUp(WeaponBaseData.ObjArray[0], player.transform, Vector3.zero);
        FullyCharged = RunnerStage.CreateChargeUp(WeaponBaseData.ObjArray[1], player.transform, Vector3.zero);
        SetRank(weaponData.Rank);
    }

    public override void SetRank(int rank) {
        base.SetRank(rank);
        // Any previous burst is removed first, so one exists per weapon. The new one is parented
        // to the player at zero local offset and rotation.
        if (Electroburst != null)
            Electroburst.Remove();
        GameObject gameObjectFromPool = WeaponBaseData.ObjArray[2 + rank];
        Electroburst = GameObject.Instantiate(gameObjectFromPool, Player.transform).GetComponent<Electroburst>();
        Electroburst.transform.localPosition = Vector3.zero;
        Electroburst.transform.localEulerAngles = Vector3.zero;
        Electroburst.Initiate(RunnerStage);
        // Rank 0 needs 0.8 s of charging, falling to 0.3 s at rank 3. Other rank values leave
        // ChargeDuration unchanged.
        switch (RankCurrent) {
            case 0:
                ChargeDuration = 0.8f;
                break;
            case 1:
                ChargeDuration = 0.6f;
                break;
            case 2:
                ChargeDuration = 0.45f;
                break;
            case 3:
                ChargeDuration = 0.3f;
                break;
        }
    }

    /// <summary>
    /// Returns true without calling the base FireShot.
    /// </summary>
    public override bool FireShot() {
        return true;
    }

    protected override void UnleashedChargedAttack() {
        base.UnleashedChargedAttack();
        Player.PlayAnim(Constants.AnimationStates.Burst, 0.05f);
        // Setting InProgress keeps the after-unleash coroutine running for the full 0.8 s, since
        // that coroutine stops early only on Off or InProgressAnyActionCanBeBuffered. The base
        // call still slows movement here, even though charging itself does not.
        ActionState = WeaponActionState.InProgress;
        Player.Energy -= ChargeUpEnergyRequired;
        Electroburst.Go(RunnerStage);
    }

    protected override void UnleashFinished() {
        base.UnleashFinished();
        // Blends the player back to the prior animation over 0.18 once the after-unleash window
        // ends.
        Player.RestoreAnimationState(0.18f);
    }

    public override void Remove() {
        base.Remove();
        Electroburst.Remove();
    }
}
