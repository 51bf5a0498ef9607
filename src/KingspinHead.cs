/*
 * Drives one rotating head of the Kingspin boss. The boss creates it, updates it and tells it when
 * to charge, fire and flame. Its colliders stay off until Go, and Go must run before any firing,
 * because it creates the flamethrower and the spiral shot list. Shots are pooled projectiles whose
 * spawn point and direction are flattened against the parent's forward. Spiral flames are tracked
 * until they are unregistered, so a dying head can kill its live ones. On death the head stops its
 * effects, flashes for 1.8 s, then explodes, drops a power-up and swaps to a wrecked mesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KingspinHead : Character
{
    [SerializeField]
    private LightControl HeadLight;

    [SerializeField]
    private MeshFilter MeshFilter;

    [SerializeField]
    private Mesh DestroyedMesh;

    [SerializeField]
    private GameObject FlamethrowerObj;

    [SerializeField]
    private ParticleSystem ExplodePTFX;

    [SerializeField]
    private ChargeUpFX[] ChargeUpArray;

    [SerializeField]
    private ParticleSystem HeavyDamagePTFX;

    [SerializeField]
    private PooledPTFX DeathLoopPTFX;

    private Flamethrower Flamethrower
    {
        get;
        set;
    }

    /// <summary>
    /// Live spiral flame shots fired by this head. Entries are removed when a shot unregisters.
    /// </summary>
    private List<Entity> SpiralFlameShotList
    {
        get;
        set;
    }

    private Kingspin Parent
    {
        get;
        set;
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // The head can't be hit between spawn and the start of the fight.
        EnableAllColliders(false);
    }

    public void Go(Kingspin parent)
    {
        Parent = parent;
        // Each head gets its own flamethrower, aimed from its Turret. It ignores the boss's
        // terrain collider.
        Flamethrower = Instantiate(FlamethrowerObj).GetComponent<Flamethrower>();
        Flamethrower.Initiate(RunnerStage, Turret, AttackerType.Enemy, Parent.IgnoreColliderArray);
        foreach (ChargeUpFX chargeUpFX in ChargeUpArray)
        {
            chargeUpFX.BaseInitiate(RunnerStage);
        }
        AddPhases(0.3f);
        SpiralFlameShotList = new List<Entity>();
        HeadLight.Initiate();
        HeadLight.FadeInLight(0.3f);
        EnableAllColliders(true);
    }

    /// <summary>
    /// type indexes ChargeUpArray. The boss uses 0 for plasma and bombs and 1 for the flamethrower,
    /// so the array needs at least two entries.
    /// </summary>
    public void ChargeUp(bool play, int type)
    {
        if (play)
        {
            ChargeUpArray[type].Play();
        }
        else
        {
            ChargeUpArray[type].Stop();
        }
    }

    /// <summary>
    /// type selects the projectile: 0 plasma, 1 flak missile, 2 spiralling flame. For type 2 only
    /// the sign of shotSpeed matters here: above zero spirals one way, and zero or below the other
    /// way.
    /// </summary>
    public void FireShot(int type, float shotSpeed, bool playSound)
    {
        Vector3 flattenedZPosition = RunnerStage.GetFlattenedZPosition(TurretPoint, Parent.PersonalForward);
        Vector3 flattenedZDir = RunnerStage.GetFlattenedZDir(TurretDir, Parent.PersonalForward);
        switch (type)
        {
            case 0:
                RunnerStage.FirePooledProjectile(PooledProjectileType.GreenPlasmaShot, flattenedZPosition, flattenedZDir, Parent.PersonalForward, Turret, AttackerType.Enemy, shotSpeed, playSound, Parent.IgnoreColliderArray, 1f);
                break;
            case 1:
                RunnerStage.FirePooledProjectile(PooledProjectileType.WalkerFlakMissile, flattenedZPosition, flattenedZDir, Parent.PersonalForward, Turret, AttackerType.Enemy, shotSpeed, playSound, Parent.IgnoreColliderArray, 1f);
                break;
            case 2:
                {
                    Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.SpirallingGreenFlame, flattenedZPosition, flattenedZDir, Parent.PersonalForward, Turret, AttackerType.Enemy, shotSpeed, playSound, Parent.IgnoreColliderArray, 1f);
                    // Skipped when the pool returns no usable projectile.
                    if ((bool)projectile)
                    {
                        if (shotSpeed > 0f)
                        {
                            projectile.AutoSpiralDir = 1;
                        }
                        else
                        {
                            projectile.AutoSpiralDir = -1;
                        }
                        // The callback removes the shot from the list once it unregisters, so the
                        // list holds only live shots.
                        projectile.EntityUnregisteredFunction = SpiralShotDestroyed;
                        SpiralFlameShotList.Add(projectile);
                    }
                    break;
                }
        }
    }

    public void FireFlamethrower(bool playSound)
    {
        Flamethrower.ActivateFlame(true, playSound);
    }

    public void StopFlamethrower()
    {
        Flamethrower.ActivateFlame(false, true);
    }

    private void SpiralShotDestroyed(Entity spiralShot)
    {
        if (SpiralFlameShotList.Contains(spiralShot))
        {
            SpiralFlameShotList.Remove(spiralShot);
        }
    }

    protected override void SetPhase(int phase)
    {
        base.SetPhase(phase);
        if (phase == 1)
        {
            HeavyDamagePTFX.Play();
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        foreach (ChargeUpFX chargeUpFX in ChargeUpArray)
        {
            chargeUpFX.Stop();
        }
        if (SpiralFlameShotList.Count > 0)
        {
            // Works on a copy, because killing a shot can run SpiralShotDestroyed, which removes
            // entries from the list during the loop.
            List<Entity> list = new List<Entity>(SpiralFlameShotList);
            foreach (Entity item in list)
            {
                item.Kill(default(DamageData));
            }
        }
        Flamethrower.ActivateFlame(false, true);
        HeadLight.FadeOutLight(0.4f);
        HeavyDamagePTFX.Stop();
        DeathLoopPTFX.Go(RunnerStage);
        StartCoroutine(RoutineDeath());
    }

    private IEnumerator RoutineDeath()
    {
        MeshFX.DamageFlash(0);
        yield return new WaitForSeconds(1.8f);
        MeshFX.StopDamageFlash();
        DeathLoopPTFX.Stop(0.2f);
        Explode();
    }

    /// <summary>
    /// Runs 1.8 s after death. The object itself stays until the boss's RoutineDeath destroys it.
    /// </summary>
    public override void Explode()
    {
        base.Explode();
        ExplodePTFX.Play();
        HeavyDamagePTFX.Play();
        RunnerStage.CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);
        SoundPlayer.PlaySound(ExplodeSound, CentralPoint);
        RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, CentralPoint, Quaternion.identity);
        Vector3 flattenedZPosition = RunnerStage.GetFlattenedZPosition(CentralPoint, MainRouteForward);
        Vector3 flattenedZDir = RunnerStage.GetFlattenedZDir(base.transform.up, MainRouteForward);
        // The power-up bursts out along the head's up direction, flattened to the route plane, at
        // speed 3.
        RunnerStage.SpawnPooledItem(PooledItemType.PowerUp, null, flattenedZPosition, MainRouteData.Rotation, flattenedZDir * 3f, FindScreenType.Off, usesNewMovementType: true, ItemMovementType.BurstOut);
        RunnerStage.ShakeCamera(0.15f, 0.25f);
        MeshFilter.mesh = DestroyedMesh;
    }
}
