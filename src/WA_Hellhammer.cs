/*
 * Shotgun weapon action. Each shot fires a fan of pellets, pushes the player backwards and plays a
 * muzzle blast, then ejects shells after a short delay. Whether base.FireShot reports a full shot
 * picks one of two parallel setups: index 1 is strong (the rank's pellet type, 7 pellets,
 * rank-based speed) and index 0 is weak (5 weak pellets at speed 20). SetRank rebuilds the strong
 * setup and its pools, and UndoPreviousRank and Remove release them. The player's angel companion
 * is spawned, ranked and powered up alongside the weapon.
 */
using System.Collections;
using UnityEngine;

public class WA_Hellhammer : WeaponAction {
    private const int ShellTotal = 4;
    /// <summary>
    /// Degrees between ejected shells, giving angles 0, 8.5, 17 and 25.5 for the four shells.
    /// </summary>
    private const float ShellAngleSpacing = 8.5f;

    /// <summary>
    /// Index 0 is the weak shot and index 1 the full shot. PelletTotal, ProjectileSpeed,
    /// SpreadAngle and SpreadAngleInterval use the same indexing.
    /// </summary>
    private PooledProjectileType[] ProjectileArray;
    private YieldInstruction YieldReload { get; set; }
    protected override float TimeCD => 0.6f;
    protected override WeaponActionBufferMode BufferMode => WeaponActionBufferMode.Timed_OtherActions;
    protected override WeaponActionInterruptMode InterruptMode => WeaponActionInterruptMode.Timed;
    protected override float AllowInterruptTimeRemaining_Other => 0.45f;
    protected override float AllowAllActionsToBeBufferedTimeRemaining => 0.3f;
    protected override float AllowInterruptTimeRemaining_All => 0.1f;
    protected override bool UsesSingleShots => true;
    protected override int EnergyRequired => 130;
    public override bool CanBeBuffered => true;
    private int[] PelletTotal { get; set; }
    private float[] SpreadAngle { get; set; }
    private float[] SpreadAngleInterval { get; set; }
    /// <summary>
    /// Selects which of the two blast effect instances the next shot uses, for both the strong and
    /// weak arrays.
    /// </summary>
    private int BlastSlot { get; set; }
    private PooledProjectileType[] PelletTypeArray { get; set; }
    private PooledPTFX[] BlastArray { get; set; }
    private PooledPTFX[] BlastWeakArray { get; set; }
    private float[] ProjectileSpeed { get; set; }
    private Transform ShellEjectionTrans => DestroyerWeapon.ShellEjectionTrans;

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData) {
        base.Initiate(runnerStage, player, weaponManager, weaponData);
        GameObject gameObjectFromPool = WeaponManager.DestroyerWeapon.ObjArray[0];
        // The weak blast effects are made once here, while the strong ones are rebuilt per rank in
        // SetRank.
        BlastWeakArray = new PooledPTFX[2];
        for (int index = 0; index < BlastWeakArray.Length; ++index) {
            BlastWeakArray[index] = GameObject.Instantiate(gameObjectFromPool).GetComponent<PooledPTFX>();
        }
        // Cached so every reload coroutine reuses one WaitForSeconds instead of allocating a new
        // one.
        YieldReload = new WaitForSeconds(0.225f);
        ObjectPool.InitiateShellPool(DestroyerWeapon.ShellPool, RunnerStage);
        // Strong pellet type for each rank, indexed by rank 0 to 3 in SetRank.
        PelletTypeArray = new PooledProjectileType[] {
            PooledProjectileType.ShotgunPellet1,
            PooledProjectileType.ShotgunPellet2,
            PooledProjectileType.ShotgunPellet3,
            PooledProjectileType.ShotgunPellet4
        };
        ObjectPool.AddProjectilePool(PooledProjectileType.ShotgunPelletWeak, true);
        ObjectPool.AddPTFXPool(PooledPTFXType.ShotgunImpactSmall, true);
        Player.SpawnAngelOfDestruction(WeaponBaseData.ObjArray[0]);
        SetRank(weaponData.Rank);
    }

    public override void SetRank(int rank) {
        base.SetRank(rank);
        GameObject gameObjectFromPool = WeaponManager.DestroyerWeapon.ObjArray[rank + 1];
        BlastArray = new PooledPTFX[2];
        for (int index = 0; index < BlastArray.Length; ++index) {
            BlastArray[index] = GameObject.Instantiate(gameObjectFromPool).GetComponent<PooledPTFX>();
        }
        ProjectileArray = new PooledProjectileType[2] {
            PooledProjectileType.ShotgunPelletWeak,
            this.PelletTypeArray[rank]
        };
        ObjectPool.AddProjectilePool(ProjectileArray[1], true);
        PelletTotal = new int[2] {
            5,
            7
        };
        // Ranks below 3 load the medium impact pool, and rank 3 loads the large one.
        if (rank < 3) {
            ObjectPool.AddPTFXPool(PooledPTFXType.ShotgunImpactMedium, true);
        } else {
            ObjectPool.AddPTFXPool(PooledPTFXType.ShotgunImpactLarge, true);
        }
        float num = 0.0f;
        switch (rank) {
            case 0:
                num = 20f;
                break;
            case 1:
                num = 25f;
                break;
            case 2:
            case 3:
                num = 30f;
                break;
        }
        ProjectileSpeed = new float[2] {
            20f,
            num
        };
        SpreadAngle = new float[2] {
            16f,
            20f
        };
        // Interval is twice the spread divided by the pellet count: weak gives 16*2/5 = 6.4
        // degrees and strong gives 20*2/7 ≈ 5.71 degrees. It is passed with each pellet index to
        // GetSpacedPosition.
        SpreadAngleInterval = new float[2];
        for (int index = 0; index < PelletTotal.Length; ++index) {
            SpreadAngleInterval[index] = SpreadAngle[index] * 2f / PelletTotal[index];
        }
        Player.SetAngelOfDestructionRank(rank);
    }

    protected override void UndoPreviousRank(int rankPrevious) {
        // Tears down what SetRank built: the strong blast effects, both rank impact pools and the
        // current strong pellet pool. The weak setup is kept.
        if (this.BlastArray != null) {
            for (int index = 0; index < BlastArray.Length; ++index) {
                GameObject.Destroy(BlastArray[index].gameObject);
            }
            BlastArray = null;
        }
        ObjectPool.RemovePTFXPool(PooledPTFXType.ShotgunImpactMedium);
        ObjectPool.RemovePTFXPool(PooledPTFXType.ShotgunImpactLarge);
        ObjectPool.RemoveProjectilePool(ProjectileArray[1]);
    }

    public override bool FirePressed() {
        ShouldFire = base.FirePressed();
        return ShouldFire;
    }

    public override bool FireShot() {
        bool shouldFire = base.FireShot();
        float num = 0.0f;
        PooledPTFX pooledPtfx = null;
        int index1 = 0;
        // A full shot uses the strong setup with recoil 7. Otherwise the weak setup with recoil 5
        // is used, and the player is told a weak attack happened.
        if (shouldFire) {
            index1 = 1;
            num = 7f;
            pooledPtfx = BlastArray[BlastSlot];
        } else {
            index1 = 0;
            num = 5f;
            pooledPtfx = BlastWeakArray[BlastSlot];
            Player.UsedWeakAttack();
        }
        // Recoil pushes against the facing direction. With FacingDir 1, a full shot adds -7 to
        // VelocityExtra along x.
        Player.VelocityExtra += Vector3.right * Player.FacingDir * -num;
        WeaponManager.FireArmRecoilLarge();
        Vector3 position = RunnerStage.GetFlattenedZPosition(DestroyerTurretPoint, Player.MainRouteForward);
        for (int index2 = 0; index2 < PelletTotal[index1]; ++index2) {
            Vector3 worldDir = Quaternion.AngleAxis(Calculations.GetSpacedPosition(index2, PelletTotal[index1], SpreadAngleInterval[index1]), Vector3.forward) * Player.FacingDirFixedCamera;
            RunnerStage.FirePooledProjectile(ProjectileArray[index1], position, worldDir, Player.MainRouteForward, DestroyerTurretTransform, AttackerType.Player, ProjectileSpeed[index1], false, 1f);
        }
        // BlastSlot alternates 0, 1, 0, so back-to-back shots use different effect instances. The
        // wrap checks BlastArray's length, which equals BlastWeakArray's length of 2.
        ++BlastSlot;
        if (BlastSlot == BlastArray.Length) {
            BlastSlot = 0;
        }
        pooledPtfx.transform.position = DestroyerTurretPoint;
        pooledPtfx.transform.rotation = Player.FacingDirRot;
        pooledPtfx.Go(RunnerStage, true);
        // Each shot starts its own reload coroutine.
        StartCoroutine(RoutineReload());
        return shouldFire;
    }

    private IEnumerator RoutineReload() {
        yield return YieldReload;
        // Nothing is ejected if the player died during the 0.225 s wait, and any null shell from
        // the pool is skipped.
        if (Player.IsAlive) {
            SoundPlayer.PlaySound(DestroyerWeapon.Sound1, transform.position);
            for (int index = 0; index < 4; ++index) {
                ProjectileShell shell = DestroyerWeapon.ShellPool.PullShell();
                if (shell != null) {
                    float angle = index * WA_Hellhammer.ShellAngleSpacing;
                    // Each shell is turned by its angle about the ejection point's up axis and
                    // launched along that direction, with its body rotated a further 90 degrees.
                    Vector3 shellLaunchDirection = ShellEjectionTrans.transform.rotation * Quaternion.AngleAxis(angle, ShellEjectionTrans.transform.up) * Vector3.forward;
                    Quaternion rotation = ShellEjectionTrans.transform.rotation * Quaternion.AngleAxis(angle + 90f, ShellEjectionTrans.transform.up);
                    shell.Launch(ShellEjectionTrans.position, shellLaunchDirection, rotation);
                }
            }
        }
    }

    public override void PowerUp() {
        Player.PowerUpAngelOfDestruction();
    }

    public override void Remove() {
        base.Remove();
        // Both arrays are destroyed in one loop over BlastArray's length, which relies on both
        // holding two entries.
        for (int index = 0; index < BlastArray.Length; ++index) {
            GameObject.Destroy(BlastArray[index].gameObject);
            GameObject.Destroy(BlastWeakArray[index].gameObject);
        }
        BlastArray = null;
        BlastWeakArray = null;
        DestroyerWeapon.ShellPool.DestroyAllShells();
        ObjectPool.RemoveProjectilePool(ProjectileArray[1]);
        ObjectPool.RemoveProjectilePool(PooledProjectileType.ShotgunPelletWeak);
        ObjectPool.RemovePTFXPool(PooledPTFXType.ShotgunImpactMedium);
        ObjectPool.RemovePTFXPool(PooledPTFXType.ShotgunImpactSmall);
        Player.RemoveAngelOfDestruction();
    }
}
