/*
 * Adds chain lightning to the melee strike. On a critical hit, three lightning strikes spread from
 * the hit point in directions 120 degrees apart around a randomly turned origin. SetRank rebuilds
 * the origin and its three child direction transforms under the camera plane and sets the random
 * reach range. Initiate registers the lightning pool after base setup, and Remove destroys the
 * origin and unregisters the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class WA_TherionsFist : WA_MeleeStrike
{
    private Transform[] LightningOriginTransformArray
    {
        get;
        set;
    }

    private GameObject LightningOrigin
    {
        get;
        set;
    }

    private float LightningDistanceMin
    {
        get;
        set;
    }

    private float LightningDistanceMax
    {
        get;
        set;
    }

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        ObjectPool.AddProjectilePool(PooledProjectileType.TherionsFistLightning, false);
    }

    public override void SetRank(int rank)
    {
        base.SetRank(rank);

        // The previous rank's origin is destroyed first, so rank changes do not pile up objects.
        RemoveLightningOrigins();

        LightningOrigin = new GameObject("lightning dir base");
        LightningOrigin.transform.SetParent(RunnerStage.CameraPlaneRB.transform);

        var lightningInterval = 3;

        // Reach grows with rank: 3.5–6.8 at rank 0 and 5.6–11.3 at rank 3.
        LightningDistanceMin = 3.5f + (rank * 0.7f);
        LightningDistanceMax = 6.8f + (rank * 1.5f);

        var angleIncrease = 360f / lightningInterval;

        LightningOriginTransformArray = new Transform[lightningInterval];

        for (int i = 0; i < LightningOriginTransformArray.Length; i++)
        {
            GameObject lightngingBase = new GameObject("fist lightning dir " + i.ToString());
            lightngingBase.transform.SetParent(LightningOrigin.transform);
            lightngingBase.transform.localPosition = Vector3.zero;
            // The children sit at 0, 120 and 240 degrees about the local x axis.
            lightngingBase.transform.localEulerAngles = new Vector3(i * angleIncrease, 0, 0);
            LightningOriginTransformArray[i] = lightngingBase.transform;
        }
    }

    public override void CriticalHit(Entity entityHit, Vector3 hitPoint)
    {
        base.CriticalHit(entityHit, hitPoint);

        LightningOrigin.transform.position = hitPoint;
        // A random spin about x changes where the three strikes point on every critical hit.
        LightningOrigin.transform.localEulerAngles = new Vector3(Random.Range(0f, 360f), 90, 0);

        for (int i = 0; i < LightningOriginTransformArray.Length; i++)
        {
            var strike = RunnerStage.ProjectilePoolDictionary[PooledProjectileType.TherionsFistLightning].PullLightningStrike();

            // When the pool returns null, that strike is skipped and the others still fire.
            if(strike != null)
            {
                // Damage is 40 plus 10 per rank, so rank 3 deals 70.
                strike.DamageCollider.Damage = 40 + (RankCurrent * 10);

                strike.SetupSplines(LightningOriginTransformArray[i], RunnerStage.MainRouteForward);

                // The entity that took the critical hit is ignored by the strike.
                strike.EntityToIgnore = entityHit;
                strike.MaxDistance = Random.Range(LightningDistanceMin, LightningDistanceMax);
                strike.FireStrikeLightning(false, true, 0.4f);
            }
        }
    }

    private void RemoveLightningOrigins()
    {
        if (LightningOrigin != null)
        {
            Destroy(LightningOrigin);
        }
    }

    public override void Remove()
    {
        base.Remove();

        RemoveLightningOrigins();
        ObjectPool.RemoveProjectilePool(PooledProjectileType.TherionsFistLightning);
    }
}
