/*
 * Rapid-fire weapon with a spinning barrel. Holding fire spins the barrel up and requests a new
 * shot whenever the shot counter is back at zero, with each shot scattered slightly around the
 * facing direction. From rank 2, a full shot adds two side shots about 15 degrees either side. A
 * shot the base reports as not full fires a weak projectile instead. When powered up, held fire
 * also triggers the player's orbiters on their own interval. UpdateNonFixed eases the barrel spin,
 * which winds down once the action switches Off.
 */
using UnityEngine;
using System;

public class WA_Hellwraith : WeaponAction {
    // Const
    private const float AngleOffsetLimit = 2.5f;
    private const float AngleOffsetSideShotLimit = 2f;
    /// <summary>
    /// Spin-up and spin-down rates in degrees per second squared. From rest, the barrel reaches 500
    /// degrees per second in 0.5 s, and from full speed it stops in about 0.71 s.
    /// </summary>
    private const float BarrelRotAcc = 1000f;
    private const float BarrelRotDec = 700f;
    private const float BarrelRotSpeedMax = 500f;
    private const float ProjectileSpeed = 35f;
    private const float SideShotAngle = 15f;

    // Spin
    private float BarrelRotAngle { get; set; }
    private float BarrelRotSpeed { get; set; }
    private float BarrelRotSpeedTarget { get; set; }

    // Ammo
    private PooledProjectileType ShotType { get; set; }
    private PooledProjectileType SideShotType { get; set; }
    private PooledProjectileType ZeroEnergyShotType { get; set; }
    private bool HasSideShot { get; set; }

    // Overrides
    protected override float TimeCD => 0.12f;
    protected override int EnergyRequired => 17;
    protected override WeaponActionInterruptMode InterruptMode => WeaponActionInterruptMode.AlwaysInterruptable;
    protected override bool CanInterruptSelf => true;

    // Orbiter
    private float OrbitalShotTimer { get; set; }
    private PlayerOrbiterController OrbiterController => this.Player.OrbiterController;

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData) {
        base.Initiate(runnerStage, player, weaponManager, weaponData);
        SetRank(weaponData.Rank);
    }

    /// <summary>
    /// Releases the pools SetRank added, including the side-shot pool only when the current rank
    /// has side shots. The argument is not used.
    /// </summary>
    protected override void UndoPreviousRank(int rankCurrent) {
        ObjectPool.RemoveProjectilePool(ShotType);
        ObjectPool.RemoveProjectilePool(ZeroEnergyShotType);
        if (HasSideShot)
            ObjectPool.RemoveProjectilePool(SideShotType);
    }

    public override void SetRank(int rank) {
        base.SetRank(rank);
        // Ranks 0 and 1 fire a single main shot, and ranks 2 and 3 add side shots. Rank 3 also
        // upgrades the main projectile.
        HasSideShot = false;
        switch (rank) {
            case 0:
                ShotType = PooledProjectileType.Hellwraith1;
                ZeroEnergyShotType = PooledProjectileType.HellwraithWeak;
                break;
            case 1:
                ShotType = PooledProjectileType.Hellwraith2;
                ZeroEnergyShotType = PooledProjectileType.HellwraithWeak;
                break;
            case 2:
                HasSideShot = true;
                ShotType = PooledProjectileType.Hellwraith2;
                SideShotType = PooledProjectileType.HellwraithSideShot;
                ZeroEnergyShotType = PooledProjectileType.HellwraithWeak;
                break;
            case 3:
                HasSideShot = true;
                ShotType = PooledProjectileType.Hellwraith3;
                SideShotType = PooledProjectileType.HellwraithSideShot;
                ZeroEnergyShotType = PooledProjectileType.HellwraithWeak;
                break;
        }
        ObjectPool.AddProjectilePool(ShotType, true);
        ObjectPool.AddProjectilePool(ZeroEnergyShotType, true);
        ObjectPool.AddProjectilePool(SideShotType, true);
    }

    protected override void SwitchedToOff() {
        base.SwitchedToOff();
        // Releasing fire does not stop the spin. Only switching Off sets the target speed to zero.
        this.BarrelRotSpeedTarget = 0.0f;
    }

    public override bool FirePressed() {
        ShouldFire = base.FirePressed();
        return ShouldFire;
    }

    public override void FireHeld(bool com) {
        // Overrides the base without calling it, and a false input does nothing here.
        if (com) {
            BarrelRotSpeedTarget = BarrelRotSpeedMax;
            // While fire is held, a new shot is requested each time the counter is at zero, giving
            // continuous fire without repeated presses.
            if (Mathf.Approximately(ShotCounter, 0f))
                ShouldFire = base.FirePressed();
            if (IsPoweredUp) {
                // The orbiter timer only advances while fire is held, and it keeps its value
                // between holds.
                OrbitalShotTimer += Time.deltaTime;
                if (OrbitalShotTimer >= OrbiterController.OrbiterFireInterval) {
                    OrbiterController.OrbiterFire();
                    OrbitalShotTimer = 0f;
                }
            }
        }
    }

    public override void UpdateNonFixed() {
        base.UpdateNonFixed();
        // MoveTowards never overshoots, so the speed settles exactly on the target.
        if (BarrelRotSpeed != BarrelRotSpeedTarget) {
            if (BarrelRotSpeed < BarrelRotSpeedTarget) {
                BarrelRotSpeed = Mathf.MoveTowards(BarrelRotSpeed, BarrelRotSpeedTarget, Time.deltaTime * BarrelRotAcc);
            } else {
                BarrelRotSpeed = Mathf.MoveTowards(BarrelRotSpeed, BarrelRotSpeedTarget, Time.deltaTime * BarrelRotDec);
            }
        }
        if (BarrelRotSpeed > 0f) {
            BarrelRotAngle += BarrelRotSpeed * Time.deltaTime;
            // One subtraction keeps the angle below 360 as long as a single frame adds less than
            // 360 degrees.
            if (BarrelRotAngle >= 360f) {
                BarrelRotAngle -= 360f;
            }
            WeaponManager.DestroyerWeapon.RotatingPartTrans.transform.localEulerAngles = new Vector3(0f, 0f, BarrelRotAngle);
        }
    }

    public override bool FireShot() {
        bool shouldFire = base.FireShot();
        WeaponManager.FireArmRecoilSmall();
        // The main shot scatters by a random angle of up to 2.5 degrees either way from the facing
        // direction.
        Vector3 shootDir = Quaternion.AngleAxis(UnityEngine.Random.Range(-AngleOffsetLimit, AngleOffsetLimit), Vector3.forward) * Player.FacingDirFixedCamera;
        if (shouldFire) {
            RunnerStage.FirePooledProjectile(ShotType, DestroyerTurretPoint, shootDir, Player.MainRouteForward, DestroyerTurretTransform, AttackerType.Player, ProjectileSpeed, true, 1f);
            if (HasSideShot) {
                // Side shots aim 15 degrees either side with up to 2 degrees of scatter, landing
                // between 13 and 17 degrees off the facing direction.
                Vector3 shootDir1 = Quaternion.AngleAxis(UnityEngine.Random.Range(-AngleOffsetSideShotLimit, AngleOffsetSideShotLimit) + SideShotAngle, Vector3.forward) * Player.FacingDirFixedCamera;
                RunnerStage.FirePooledProjectile(SideShotType, DestroyerTurretPoint, shootDir1, Player.MainRouteForward, DestroyerTurretTransform, AttackerType.Player, ProjectileSpeed, false, 1f);
                Vector3 shootDir2 = Quaternion.AngleAxis(UnityEngine.Random.Range(-AngleOffsetSideShotLimit, AngleOffsetSideShotLimit) - SideShotAngle, Vector3.forward) * Player.FacingDirFixedCamera;
                RunnerStage.FirePooledProjectile(SideShotType, DestroyerTurretPoint, shootDir2, Player.MainRouteForward, DestroyerTurretTransform, AttackerType.Player, ProjectileSpeed, false, 1f);
            }
        } else {
            RunnerStage.FirePooledProjectile(ZeroEnergyShotType, DestroyerTurretPoint, shootDir, Player.MainRouteForward, DestroyerTurretTransform, AttackerType.Player, ProjectileSpeed, true, 1f);
            Player.UsedWeakAttack();
        }
        return shouldFire;
    }

    public override void Remove() {
        // Pools are released before the base Remove runs.
        UndoPreviousRank(-1);
        base.Remove();
    }
}
