/*
 * Fires a fan of laser beams from the destroyer turret, switching to weak beams when the base
 * reports no power-up, and fires one mega beam when a full charge is unleashed. Initiate registers
 * six beam and impact pools, builds the charge-up visuals and two muzzle flares, and then calls
 * SetRank. SetRank chooses the fan angles and writes damage onto the pooled beams. FireShot gets
 * the powered state from base.FireShot and chooses the beam type and flare from it. Remove
 * unregisters the same six pools.
 */
using System.Collections.Generic;
using UnityEngine;

public class WA_Skysplitter_Old : WA_ChargeUp
{
    protected override float TimeCD
    {
        get
        {
            return 0.4f;
        }
    }

    protected override float AllowAllActionsToBeBufferedTimeRemaining
    {
        get
        {
            return 0.3f;
        }
    }

    protected override float AllowInterruptTimeRemaining_All
    {
        get
        {
            return 0.2f;
        }
    }

    protected override WeaponActionBufferMode BufferMode
    {
        get
        {
            return WeaponActionBufferMode.Timed_AnyAction;
        }
    }

    protected override WeaponActionInterruptMode InterruptMode
    {
        get
        {
            return WeaponActionInterruptMode.Timed;
        }
    }

    protected override bool UsesSingleShots
    {
        get
        {
            return true;
        }
    }

    protected override float ChargeDuration
    {
        get
        {
            return 1.25f;
        }
    }

    protected override int EnergyRequired
    {
        get
        {
            return 70;
        }
    }

    protected override int ChargeUpEnergyRequired
    {
        get
        {
            return 220;
        }
    }

    public override bool CanBeBuffered
    {
        get
        {
            return true;
        }
    }

    protected override bool CanInterruptSelf
    {
        get
        {
            return true;
        }
    }

    private float[] SideShotAngleArray
    {
        get;
        set;
    }

    private MuzzleFlare[] MuzzleFlareArray
    {
        get;
        set;
    }

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        // The pools must exist before SetRank, which walks their AvailableLaserBeamList.
        ObjectPool.AddPTFXPool(PooledPTFXType.SkysplitterBeamImpact, true);
        ObjectPool.AddPTFXPool(PooledPTFXType.SkysplitterBeamImpactWeak, true);
        ObjectPool.AddPTFXPool(PooledPTFXType.SkysplitterBeamImpactMega, true);
        ObjectPool.AddProjectilePool(PooledProjectileType.SkysplitterBeam, true);
        ObjectPool.AddProjectilePool(PooledProjectileType.SkysplitterMegaBeam, true);
        ObjectPool.AddProjectilePool(PooledProjectileType.SkysplitterBeamWeak, true);

        ChargeUp = RunnerStage.CreateChargeUp(WeaponManager.DestroyerWeapon.ObjArray[0], DestroyerTurretTransform, Vector3.zero);
        FullyCharged = RunnerStage.CreateChargeUp(WeaponManager.DestroyerWeapon.ObjArray[1], DestroyerTurretTransform, Vector3.zero);

        // Flare 0 is used for weak shots and flare 1 for powered ones, chosen through
        // firstPosFactor in FireShot.
        MuzzleFlareArray = new MuzzleFlare[2];

        for (int i = 0; i < MuzzleFlareArray.Length; i++)
        {
            MuzzleFlareArray[i] = Instantiate(WeaponBaseData.ObjArray[i]).GetComponent<MuzzleFlare>();
            MuzzleFlareArray[i].InitiatePooled(RunnerStage);
        }

        SetRank(weaponData.Rank);
    }

    public override void SetRank(int rank)
    {
        base.SetRank(rank);

        // A rank outside 0–3 matches no case, so damage stays 0 and the angle array keeps its
        // previous value.
        int damageBeam = 0;

        // Angles are in degrees, one beam each: rank 0 fires one straight beam, and rank 3 fires
        // four beams at ±3.5 and ±20.
        switch (rank)
        {
            case 0:
                damageBeam = 40;
                SideShotAngleArray = new float[]
                {
                    0f
                };
                break;
            case 1:
                damageBeam = 25;
                SideShotAngleArray = new float[]
                {
                    3.5f,
                    -3.5f
                };
                break;
            case 2:
                damageBeam = 25;
                SideShotAngleArray = new float[]
                {
                    0f,
                    11f,
                    -11f
                };
                break;
            case 3:
                damageBeam = 25;
                SideShotAngleArray = new float[]
                {
                    3.5f,
                    -3.5f,
                    20f,
                    -20f
                };
                break;
        }

        // Weak damage is half, truncated: 40 gives 20, and 25 gives 12.
        int damageWeak = (int)(((float)damageBeam) * 0.5f);

        // Only beams in the available lists at this moment get the new damage values.
        foreach (LaserBeam laserBeam in ObjectPool.ProjectilePoolDictionary[PooledProjectileType.SkysplitterBeam].AvailableLaserBeamList)
        {
            laserBeam.DamageCollider.Damage = damageBeam;
        }

        foreach (LaserBeam laserBeam in ObjectPool.ProjectilePoolDictionary[PooledProjectileType.SkysplitterBeamWeak].AvailableLaserBeamList)
        {
            laserBeam.DamageCollider.Damage = damageWeak;
        }

        foreach (LaserBeam laserBeam in ObjectPool.ProjectilePoolDictionary[PooledProjectileType.SkysplitterMegaBeam].AvailableLaserBeamList)
        {
            // Mega beam damage rises 50 per rank: 250 at rank 0 and 400 at rank 3.
            laserBeam.DamageCollider.Damage = 250 + (rank * 50);
        }
    }

    public override bool FirePressed()
    {
        ShouldFire = false;

        // Presses are refused during the AfterUnleash state; the result is also stored in
        // ShouldFire.
        if (ChargeUpState != ChargeUpStateType.AfterUnleash)
        {
            ShouldFire = base.FirePressed();
        }

        return ShouldFire;
    }

    public override bool FireShot()
    {
        bool isPoweredUp = base.FireShot();

        var type = PooledProjectileType.SkysplitterBeam;
        int firstPosFactor = 1;

        if (isPoweredUp == false)
        {
            type = PooledProjectileType.SkysplitterBeamWeak;
            firstPosFactor = 0;
        }

        var addToRunnerStage = true;

        MuzzleFlareArray[firstPosFactor].Go(DestroyerTurretTransform, DestroyerTurretPoint, Player.FacingDirRot, RunnerStage);

        // addToRunnerStage is true for beams 0 and 1 and false from beam 2 on, because it is
        // cleared only after firing beam 1.
        for (int i = 0; i < SideShotAngleArray.Length; i++)
        {
            RunnerStage.FirePooledLaserBeam(type, DestroyerTurretTransform, 1f, addToRunnerStage, true, SideShotAngleArray[i]);

            if (i > 0)
            {
                addToRunnerStage = false;
            }
        }

        // A weak shot also fires one extra weak beam at the default angle, on top of the fan.
        if (!isPoweredUp)
        {
            RunnerStage.FirePooledLaserBeam(PooledProjectileType.SkysplitterBeamWeak, DestroyerTurretTransform, 1f, true, true);
        }

        WeaponManager.FireArmRecoilLarge();

        return isPoweredUp;
    }

    protected override void UnleashedChargedAttack()
    {
        base.UnleashedChargedAttack();

        // A full charge costs 220 energy.
        Player.Energy -= ChargeUpEnergyRequired;

        RunnerStage.FirePooledLaserBeam(PooledProjectileType.SkysplitterMegaBeam, DestroyerTurretTransform, 1f, true, false);
        WeaponManager.FireArmRecoilLarge();
    }

    public override void Remove()
    {
        base.Remove();

        ObjectPool.RemovePTFXPool(PooledPTFXType.SkysplitterBeamImpact);
        ObjectPool.RemovePTFXPool(PooledPTFXType.SkysplitterBeamImpactWeak);
        ObjectPool.RemovePTFXPool(PooledPTFXType.SkysplitterBeamImpactMega);
        ObjectPool.RemoveProjectilePool(PooledProjectileType.SkysplitterBeam);
        ObjectPool.RemoveProjectilePool(PooledProjectileType.SkysplitterMegaBeam);
        ObjectPool.RemoveProjectilePool(PooledProjectileType.SkysplitterBeamWeak);
    }

}
