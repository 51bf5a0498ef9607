/*
 * When powered up, each shot launches one of the rank's SoulEaterWave objects. Otherwise each shot
 * fires a six-pellet spread with a blast effect. A coroutine meanwhile drops viscera projectiles
 * around the player while the power-up lasts. SetRank builds the waves, FireShot takes them from
 * SoulEaterWaveFreeList, and ReturnWave puts them back. Initiate calls SetRank before building the
 * blast effects, registering pools and starting the coroutine. Remove unregisters those pools,
 * turns off the aura and tears the waves down through UndoPreviousRank.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WA_SoulEater : WeaponAction
{
    /// <summary>
    /// Five waves are built per rank. When none are free, a powered shot launches no wave but still
    /// returns true.
    /// </summary>
    private const int WaveTotal = 5;

    private const int PelletTotal = 6;
    private const float SpreadAngle = 16f;
    private const float PelletSpeed = 20f;
    private const PooledProjectileType BlastProjectileType = PooledProjectileType.ShotgunPelletWeak;
    private const PooledPTFXType BlastImpactPTFXType = PooledPTFXType.ShotgunImpactSmall;

    /// <summary>
    /// Waves ready to launch; FireShot always takes the first one.
    /// </summary>
    private List<SoulEaterWave> SoulEaterWaveFreeList
    {
        get;
        set;
    }

    private List<SoulEaterWave> SoulEaterWaveAllList
    {
        get;
        set;
    }

    protected override float TimeCD
    {
        get
        {
            return 0.8f;
        }
    }
    protected override WeaponActionBufferMode BufferMode
    {
        get
        {
            return WeaponActionBufferMode.Timed_OtherActions;
        }
    }

    protected override WeaponActionInterruptMode InterruptMode
    {
        get
        {
            return WeaponActionInterruptMode.Timed;
        }
    }

    protected override float AllowInterruptTimeRemaining_Other
    {
        get
        {
            return 0.65f;
        }
    }

    protected override float AllowAllActionsToBeBufferedTimeRemaining
    {
        get
        {
            return 0.4f;
        }
    }

    protected override float AllowInterruptTimeRemaining_All
    {
        get
        {
            return 0.1f;
        }
    }

    protected override bool UsesSingleShots
    {
        get
        {
            return true;
        }
    }

    protected override int EnergyRequired
    {
        get
        {
            return 250;
        }
    }

    public override bool CanBeBuffered
    {
        get
        {
            return true;
        }
    }

    public PTFXPool ImpactPool
    {
        get;
        set;
    }

    /// <summary>
    /// Two blast effects are used in turn, so a new blast can start while the previous one is still
    /// playing.
    /// </summary>
    private PooledPTFX[] BlastArray
    {
        get;
        set;
    }

    private float SpreadAngleInterval
    {
        get;
        set;
    }

    private int BlastSlot
    {
        get;
        set;
    }

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        SetRank(weaponData.Rank);

        BlastArray = new PooledPTFX[2];

        for (int i = 0; i < BlastArray.Length; i++)
        {
            BlastArray[i] = Instantiate(WeaponBaseData.ObjArray[0]).GetComponent<PooledPTFX>();
        }

        // Each pass stores the same value: 16 / 3 ≈ 5.33 degrees between neighbouring pellets.
        for (int i = 0; i < PelletTotal; i++)
        {
            SpreadAngleInterval = SpreadAngle / 3f;
        }

        ObjectPool.AddProjectilePool(PooledProjectileType.SoulEaterViscera, true);
        ObjectPool.AddProjectilePool(PooledProjectileType.ShotgunPelletWeak, true);

        ObjectPool.AddPTFXPool(PooledPTFXType.SoulEaterCentralImpact, true);
        ObjectPool.AddPTFXPool(PooledPTFXType.ShotgunImpactSmall, true);

        // The coroutine runs until the player dies.
        StartCoroutine(RoutineUpdateViscera());

        // The aura is turned on here if the power-up is already active at setup; PowerUp handles
        // later activations.
        if (IsPoweredUp)
        {
            Player.PlayerFX.EnableVisceraAura(true);
        }
    }

    public override void SetRank(int rank)
    {
        base.SetRank(rank);

        ImpactPool = WeaponBaseData.PTFXPoolArray[rank];
        ImpactPool.ResetForStartOfStage();
        RunnerStage.ObjectPool.InitiatePTFXPool(ImpactPool, RunnerStage, true);

        SoulEaterWaveFreeList = new List<SoulEaterWave>();
        SoulEaterWaveAllList = new List<SoulEaterWave>();

        for (int i = 0; i < WaveTotal; i++)
        {
            // The wave prefab is ObjArray[rank + 1], because entry 0 is the blast effect used in
            // Initiate; rank 2 uses ObjArray[3].
            SoulEaterWave newSoulEaterWave = Instantiate(WeaponBaseData.ObjArray[rank + 1], Vector3.zero, Quaternion.identity).GetComponent<SoulEaterWave>();
            newSoulEaterWave.Initiate(RunnerStage, this);

            SoulEaterWaveFreeList.Add(newSoulEaterWave);
            SoulEaterWaveAllList.Add(newSoulEaterWave);
        }
    }

    public override void PowerUp()
    {
        Player.PlayerFX.EnableVisceraAura(true);
    }

    protected override void UndoPreviousRank(int rankPrevious)
    {
        base.UndoPreviousRank(rankPrevious);

        // The null checks cover a call made before any rank has created these.
        if (ImpactPool != null)
        {
            ImpactPool.Remove();
        }

        if (SoulEaterWaveAllList != null)
        {

            // Each wave is taken off the list before its Remove runs.
            while (SoulEaterWaveAllList.Count > 0)
            {
                var soulWave = SoulEaterWaveAllList[0];
                SoulEaterWaveAllList.RemoveAt(0);
                soulWave.Remove();
            }

            SoulEaterWaveAllList.Clear();

            SoulEaterWaveFreeList.Clear();
        }


    }



    public override bool FirePressed()
    {
        ShouldFire = base.FirePressed();
        return ShouldFire;
    }

    public override bool FireShot()
    {
        bool isPoweredUp = base.FireShot();

        WeaponManager.FireArmRecoilLarge();

        if (isPoweredUp)
        {
            if (SoulEaterWaveFreeList.Count > 0)
            {
                SoulEaterWave wave = SoulEaterWaveFreeList[0];
                wave.Go(DestroyerTurretPoint, Player.FacingDirFixedCamera, Player.FacingDir, DestroyerTurretTransform);
                SoulEaterWaveFreeList.RemoveAt(0);
                SoulEaterWaveAllList.Add(wave);
            }
        }
        else
        {
            Player.UsedWeakAttack();

            // Pellets start from the turret point flattened along the player's route.
            Vector3 pelletFirePoint = RunnerStage.GetFlattenedZPosition(DestroyerTurretPoint, Player.MainRouteForward);

            for (int i = 0; i < PelletTotal; i++)
            {
                // Pellet i's angle comes from GetSpacedPosition with six pellets and the 16/3°
                // spacing, applied as a rotation about the z axis of the facing direction.
                Quaternion rot = Quaternion.AngleAxis(Calculations.GetSpacedPosition(i, PelletTotal, SpreadAngleInterval), Vector3.forward);

                Vector3 pelletDir = rot * Player.FacingDirFixedCamera;

                RunnerStage.FirePooledProjectile(BlastProjectileType, pelletFirePoint, pelletDir,
                    Player.MainRouteForward, DestroyerTurretTransform, AttackerType.Player, PelletSpeed);
            }

            PooledPTFX blastFX = BlastArray[BlastSlot];
            blastFX.transform.position = DestroyerTurretPoint;
            blastFX.transform.rotation = Player.FacingDirRot;
            blastFX.Go(RunnerStage, true);

            // The slot cycles 0, 1, 0, 1 over BlastArray.
            BlastSlot++;

            if (BlastSlot == BlastArray.Length)
            {
                BlastSlot = 0;
            }
        }

        return isPoweredUp;
    }

    /// <summary>
    /// Each drop moves its origin angle on by a random 80–140 degrees, wrapped below 360, and maps
    /// it onto an ellipse 0.5 wide and 1.0 tall in the route's right and up axes. For example, 350
    /// + 100 = 450 wraps to 90.
    /// </summary>
    private IEnumerator RoutineUpdateViscera()
    {
        var timer = 0f;
        var visceraInterval = 0.18f;
        var dropOriginElipse = new Vector2(0.5f, 1.0f);

        var dropOriginAngle = Random.Range(0, 360f);
        var anglePlusMin = 80f;
        var anglePlusMax = 140f;
        var angle360 = 360f;


        var speedMin = 1f;
        var speedMax = 2f;

        // The loop ends when the player dies and fires drops only while powered up and the player
        // is in control, with auto movement off.
        while (Player.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                if (Player.PlayerControl.AutoMovementMode == AutoMovmentMode.Off)
                {
                    if (IsPoweredUp)
                    {
                        // Time builds up only while every condition holds, with one drop per 0.18
                        // seconds. The timer is not reset when a condition fails.
                        timer += Time.deltaTime;

                        if (timer >= visceraInterval)
                        {
                            dropOriginAngle += Random.Range(anglePlusMin, anglePlusMax);

                            if (dropOriginAngle >= angle360)
                            {
                                dropOriginAngle -= angle360;
                            }

                            var point = Calculations.ConvertAngleToDirection(dropOriginAngle) * dropOriginElipse;
                            var dir = Player.MainRouteRight * point.x + Player.MainRouteUp * point.y;
                            // Drops spawn 0.4 along their direction from the player, moving
                            // outward at a random speed of 1 to 2.
                            var startPoint = Player.Position3D + (dir * 0.4f);

                            RunnerStage.FirePooledProjectile(PooledProjectileType.SoulEaterViscera, startPoint, dir, RunnerStage.MainRouteForward,
                                Player.transform, AttackerType.Player, Random.Range(speedMin, speedMax));

                            timer = 0f;
                        }
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Moves a wave back to the free list so FireShot can launch it again.
    /// </summary>
    public void ReturnWave(SoulEaterWave soulEaterWave)
    {
        SoulEaterWaveAllList.Remove(soulEaterWave);
        SoulEaterWaveFreeList.Add(soulEaterWave);
    }

    public override void Remove()
    {
        base.Remove();

        ObjectPool.RemovePTFXPool(PooledPTFXType.SoulEaterCentralImpact);
        ObjectPool.RemovePTFXPool(PooledPTFXType.ShotgunImpactSmall);

        ObjectPool.RemoveProjectilePool(PooledProjectileType.SoulEaterViscera);
        ObjectPool.RemoveProjectilePool(PooledProjectileType.ShotgunPelletWeak);

        Player.PlayerFX.EnableVisceraAura(false);

        // The -1 reaches UndoPreviousRank, which clears the current rank's pool and waves.
        UndoPreviousRank(-1);
    }

}
