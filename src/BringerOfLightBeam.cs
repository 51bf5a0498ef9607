/*
 * Extends the laser beam so its length is cut off just past the screen edge, at terrain, and at
 * the nearest hit collider that cannot be penetrated, and so it deals periodic damage to
 * everything it overlaps. Touching such a tough collider sets a flag, and the per-frame update
 * reads that flag to launch pooled pulses every quarter second from a ring of ten. PulseSetup must
 * run before any pulse is launched or moved. ClearPulses removes the pulses and turns that
 * behaviour off.
 */
using System.Collections.Generic;
using UnityEngine;

public class BringerOfLightBeam : LaserBeam
{
    /// <summary>
    /// Length added past a tough collider's hit distance, so the beam ends 0.2 units beyond where
    /// the sweep touched it.
    /// </summary>
    private const float CollisionLengthExtra = 0.2f;
    private const float PulseInterval = 0.25f;
    /// <summary>
    /// Distance past the screen edge, measured along the beam, that the beam may still reach.
    /// </summary>
    private const float OffscreenExtraDistance = 2f;

    /// <summary>
    /// Recomputed on every hit pass: first cleared, then set when a non-penetrable, non-projectile
    /// collider shortens the beam.
    /// </summary>
    public bool InContactWithToughEnemy { get; set; }

    protected override bool IsBringerOfLightBeam => true;

    /// <summary>
    /// Used as a ring buffer. PulseCurrent indexes the next pulse to launch.
    /// </summary>
    private LaserBeamPulse[] PulseArray { get; set; }
    private int PulseCurrent { get; set; }
    private Player Player => RunnerStage.Player;
    private float PulseTimer { get; set; }
    private bool HasPulses { get; set; }


    /// <summary>
    /// Creates ten pulse instances from the prefab and initiates each with the stage. The update
    /// ignores pulses until HasPulses is set here.
    /// </summary>
    public void PulseSetup(GameObject pulseObj)
    {
        HasPulses = true;

        PulseArray = new LaserBeamPulse[10];
        for (int i = 0; i < PulseArray.Length; i++)
        {
            var pulse = Instantiate(pulseObj).GetComponent<LaserBeamPulse>();
            pulse.Initiate(RunnerStage);
            PulseArray[i] = pulse;
        }
    }

    /// <summary>
    /// With no array set up, the loop is skipped and only the flag and field are reset.
    /// </summary>
    public void ClearPulses()
    {
        if (PulseArray != null)
        {
            for (int i = 0; i < PulseArray.Length; i++)
            {
                PulseArray[i].Remove();
            }
        }

        PulseArray = null;
        HasPulses = false;
    }

    /// <summary>
    /// PulseTimer keeps growing while no tough enemy is touched, so the first contact after a pause
    /// launches a pulse at once. If Go returns false, the index stays put and the same pulse is
    /// retried 0.25 seconds later, because the timer resets either way. Every pulse's position is
    /// updated each frame, whether or not there is contact.
    /// </summary>
    protected override void BringerOfLightBeamUpdate(float fadedOutMultiplier)
    {
        if (HasPulses)
        {
            PulseTimer += Time.deltaTime;
            if (PulseTimer >= PulseInterval)
            {
                if (InContactWithToughEnemy)
                {
                    if (PulseArray[PulseCurrent].Go(this))
                    {
                        PulseCurrent++;
                        // Wraps after the last slot, e.g. index 9 goes to 10 and then back to 0.
                        if (PulseCurrent == PulseArray.Length)
                        {
                            PulseCurrent = 0;
                        }
                    }

                    PulseTimer = 0;
                }
            }

            for (int i = 0; i < PulseArray.Length; i++)
            {
                PulseArray[i].UpdatePos(this, fadedOutMultiplier);
            }
        }
    }

    public HitCollider ToughHitCollider { get; set; }

    /// <summary>
    /// The returned length is the smallest of three limits: the screen-edge cap, the terrain hit
    /// and the nearest tough collider. The tough flags and the damage ticks are updated as side
    /// effects.
    /// </summary>
    protected override float UpdateHitAllPenetrating(Vector3 origin, Vector3 dir, float length, float radius, float fadeOutMultiplier, out int hitLayer, out Vector3 surfaceNormal)
    {
        //Calc extra distance
        var cameraPos = RunnerStage.Player.FacingDir == 1 ? RunnerStage.RoutePosition + RunnerStage.Player.MainRouteRight * RunnerStage.ScreenController.ScreenRect.xMax : RunnerStage.RoutePosition + RunnerStage.Player.MainRouteRight * RunnerStage.ScreenController.ScreenRect.xMin; ;
        // cameraPos is the route position shifted along the main route's right axis to the screen
        // rect's right edge when FacingDir is 1, and to its left edge otherwise. Projecting
        // origin-to-edge onto dir gives the edge's distance along the beam. For example, an edge
        // 12 units ahead caps the length at 14.
        var dirShifted = cameraPos - origin;
        float screenDot = Vector3.Dot(dir, dirShifted) + OffscreenExtraDistance;
        if (length > screenDot)
        {
            length = screenDot;
        }

        hitLayer = 0;
        surfaceNormal = Vector3.up;
        // Layer 0 and an up normal remain the outputs when no terrain is hit. The cast starts
        // TerrainCollisionOffsetZ along dir and uses a scaled radius.
        if (Physics.SphereCast(origin + dir * TerrainCollisionOffsetZ, radius * TerrainRayRadiusMultiplier, dir, out RaycastHit hit, length, RunnerStage.ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Ignore))
        {
            length = hit.distance;
            surfaceNormal = hit.normal;
            hitLayer = hit.collider.gameObject.layer;

            // The cast started offset from origin, so the offset is added back to measure from
            // origin. If that sum would be negative, the length is clamped to 0.
            if (length < -TerrainCollisionOffsetZ)
            {
                length = 0f;
            }
            else
            {
                length += TerrainCollisionOffsetZ;
            }
        }

        var damageRadius = radius * DamageRayRadiusMultiplier;
        InContactWithToughEnemy = false;
        ToughHitCollider = null;
        // Sweeps attack layers out to the terrain-limited length, so the loop below can shorten it
        // further.
        var raycastHitArray = Physics.SphereCastAll(origin, damageRadius, dir, length, AttackLayerMask, QueryTriggerInteraction.Ignore);
        foreach (var raycastHit in raycastHitArray)
        {
            var hitCollider = raycastHit.collider.GetComponent<HitCollider>();
            // Every closer tough hit strictly reduces length. After the loop, length is the
            // nearest tough collider's distance plus 0.2, and ToughHitCollider is that nearest
            // collider, whatever order the array is in.
            if (hitCollider && !hitCollider.CanBePenetrated && !hitCollider.Parent.IsProjectile && length > raycastHit.distance + CollisionLengthExtra)
            {
                InContactWithToughEnemy = true;
                ToughHitCollider = hitCollider;
                length = raycastHit.distance + CollisionLengthExtra;
            }
        }

        // Damage applies only while the fade multiplier exceeds DamageAlphaLimit. Each tick fires
        // once the counter reaches DamageTickIntervalNormal.
        if (fadeOutMultiplier > DamageAlphaLimit)
        {
            DamageTickCounter += Time.deltaTime;
            if (DamageTickCounter >= DamageTickIntervalNormal)
            {
                DamageTickCounter = 0f;

                EnergyUsedFunction?.Invoke();

                // Tracks entities already hit this tick, so an entity with several swept colliders
                // is damaged at most once.
                var hitList = new List<Entity>();
                foreach (var raycastHit in raycastHitArray)
                {
                    var hitCollider = raycastHit.collider.GetComponent<HitCollider>();

                    // The distance check drops colliders beyond the tough cutoff, because the
                    // sweep ran at the longer, pre-cutoff length.
                    if (hitCollider != null && hitCollider.Parent != null && !hitList.Contains(hitCollider.Parent) && hitCollider.Parent.InHitView && raycastHit.distance <= length)
                    {
                        hitList.Add(hitCollider.Parent);

                        if (DamageCollider.Collision(hitCollider, raycastHit.point, dir) == HitResultType.Success)
                        {
                            if (ImpactPTFXRef != null)
                            {
                                RunnerStage.CreatePooledPTFX(ImpactPTFXRef.PooledPTFX, raycastHit.point, Quaternion.LookRotation(dir));
                            }
                        }
                    }
                }
            }
        }

        return length;
    }
}
