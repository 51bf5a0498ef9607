/*
 * Renders a laser beam as extruded cylinder meshes along a spline, and handles its collision,
 * timed damage, particles, light and sound. Initiate and InitiatePooled set the attacker and layer
 * masks, then pick one of three collision functions: one that stops at the nearest target and
 * damages it, one that damages every entity along the beam, and one that does no damage and
 * reports sight hits. Fire starts RoutineUpdate, which every frame follows the connected
 * transform, pulses the radius, grows the length, lets the collision function shorten it, and
 * rebuilds the meshes and effects. When IsFiring becomes false, the routine fades the beam out and
 * then returns it to its pool or destroys it. Non-continuous beams never set IsFiring, so they
 * begin fading on their first update.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class LaserBeam : MonoBehaviour 
{
    #region Enums & Structs

    [Serializable]
    public enum DamageTickIntervalType
    {
        Normal,
        Rapid
    }

    /// <summary>
    /// StartCoroutine by name passes a single argument, so the three routine parameters are bundled
    /// into this struct.
    /// </summary>
    private struct BeamUpdateData
    {
        public bool PlaySound;
        public bool FlattenPosAndDir;
        public float AngleOffset;

        public BeamUpdateData(bool playSound, bool flattenPosAndDir, float angleOffset)
        {
            this.PlaySound = playSound;
            this.FlattenPosAndDir = flattenPosAndDir;
            this.AngleOffset = angleOffset;
        }
    }
    #endregion

    #region Public Funcs
    /// <summary>
    /// Called by the non-damaging collision function when it hits the player body or shield layer.
    /// It is cleared when the beam returns to its pool.
    /// </summary>
    public FunctionLaserBeam LaserSightFoundTargetFunction {get;set;}
    #endregion

    #region Public Vars
    /// <summary>
    /// Continuous beams grow in length, pulse, loop a sound and last until stopped. Otherwise the
    /// beam is drawn at full range at once and fades over FadeDuration.
    /// </summary>
    public bool IsContinuous = true;
    public MuzzleFlare MuzzleFlare;
    public LaserCollisionType CollisionType;

    public LaserBeamLayer[] BeamLayerArray;
    public LaserBeamPTFX[] PTFX;

    public PooledPTFX TerrainImpactPTFX;
    public PooledPTFXReference ImpactPTFXRef;

    public float TerrainCollisionOffsetZ;

    public LaserWaterCollisionType WaterCollisionType;
    public PooledPTFX BasePTFX;
    public float BasePTFXForwardOffset;
    public PooledPTFX HeadPTFX;
    public PooledPTFX WaterSplashPTFX;
    public float HeadPTFXEndOffset;

    /// <summary>
    /// Damage applies only while the fade multiplier is above this value. With 0.5 and a
    /// FadeDuration of 0.3, damage stops 0.15 s into the fade.
    /// </summary>
    public float DamageAlphaLimit = 0.5f;
    public bool IsPenetrative;

    public bool StopBeamAtScreen;

    public bool DestroyWhenFinished;

    /// <summary>
    /// BeamRadiusStart is the starting value of the radius growth fraction. BeamRadiusFinish is the
    /// value that fraction reaches at the end of the fade.
    /// </summary>
    public float BeamRadiusStart = 0.2f;
    public float BeamRadiusFinish = 1.0f;
    public float BeamRadius = 0.25f;
    public float BeamRadiusGrowthDuration = 0.5f;
    /// <summary>
    /// This is the length of the tapered start section, clamped between 0.02 and the current beam
    /// length.
    /// </summary>
    public float BeamRadiusGrowthDistance = 1.0f;
    public float BeamRadiusCapDistance = 0.5f;
    /// <summary>
    /// Scales the final radius. It is reset to 1 in InitiatePrivate and when the beam returns to
    /// its pool.
    /// </summary>
    public float BeamRadiusMultiplier {get;set;}
    public float BeamRange = 10.0f;
    public float BeamGrowthSpeed = 10.0f;
    public float PulseDuration = 0.15f;

    public ShakeInstruction ShakeScreenOnFireInstruction;
    public bool ShakesScreenOnFire = true;
    public bool ShakesScreenWhilstFiring;
    public ShakeInstruction ShakeScreenWhilstFiringInstruction;
    public bool FollowsCamAfterDisconnecting = true;
    /// <summary>
    /// The pulse swings the radius between this fraction of full size and full size.
    /// </summary>
    [Range(0f,1f)] public float PulseRadiusMultiplier = 0.8f;
    public float FadeDuration = 0.3f;
    public bool AutoDisconnectWhenFadingOut;

    public FlickeringLight Light;
    private float LightZOffset {get;set;}

    public SoundData BeamFireSound;
    public SoundData BeamLoopSound;
    public bool UseDistanceVolume = true;
    private SoundLooper BeamSoundLooper {get;set;}

    private bool _IsFiring;
    /// <summary>
    /// StartedFiring runs only when the value actually changes, so setting the same value twice
    /// does not stop the particles twice.
    /// </summary>
    public bool IsFiring
    {
        get
        {
            return _IsFiring;
        }
        set
        {
            if (_IsFiring != value)
            {
                _IsFiring = value;
                StartedFiring(value);
            }
        }
    }
    /// <summary>
    /// This is the source of the origin and rotation. While it is null, the beam stays where it is,
    /// optionally drifting with the camera, and it is forced out of firing.
    /// </summary>
    private Transform ConnectedTrans {get;set;}

    public DamageCollider DamageCollider;
    public float DamageRayRadiusMultiplier = 0.8f;
    public float TerrainRayRadiusMultiplier = 0.5f;
    protected RunnerStage RunnerStage {get;set;}

    protected bool IsPooled {get;set;}
    private ProjectilePool ProjectilePool {get;set;}

    public Function EnergyUsedFunction {get;set;}

    protected int AttackLayerMask {get;set;}
    private List<int> HitLayers {get;set;}
    /// <summary>
    /// True from Fire until RoutineUpdate finishes. It separates a restart from a fresh fire and
    /// decides how Remove behaves.
    /// </summary>
    private bool IsActive {get;set;}

    public DamageTickIntervalType DamageTickType;
    /// <summary>
    /// 0.12 s gives about 8 damage ticks per second, and the rapid 0.04 s gives 25.
    /// </summary>
    protected const float DamageTickIntervalNormal = 0.12f;
    protected const float DamageTickIntervalRapid = 0.04f;

    public bool UsesBloom;
    public BloomExplosionData BloomData;
    #endregion

    #region Private Functions
    private FunctionLaserBeamCollision LaserCollisionFunction {get;set;}
    #endregion

    #region Private Variables
    /// <summary>
    /// The routine is started and stopped by this name, so that Fire can stop a running instance.
    /// </summary>
    private const string ROUTINE_UPDATE = "RoutineUpdate";

    /// <summary>
    /// There is one extruder per entry in BeamLayerArray, and index i refers to the same layer in
    /// both arrays.
    /// </summary>
    private Extrusion.CylinderEXS[] ShapeArray {get;set;}
    private List<Collider> IgnoreColliderList {get;set;}
    private AttackerType AttackerType {get;set;}
    public Vector3 Origin {get;set;}
    public Vector3 Dir {get;set;}
    public Quaternion Rotation {get;set;}
    public float BeamLength {get;set;}
    private bool IsBeingRemoved {get;set;}
    private int NonDamageHitLayerMask {get;set;}
    private bool IsHittingWater {get;set;}
    protected float DamageTickCounter {get;set;}
    private float DamageTickInterval {get;set;}
    /// <summary>
    /// Subclasses return true to have BringerOfLightBeamUpdate called every frame.
    /// </summary>
    protected virtual bool IsBringerOfLightBeam => false;
    #endregion

    #region Private Functions
    /// <summary>
    /// Non-player beams copy the connected transform's rotation, or, when flattening, its forward
    /// direction flattened against the route. With no transform, they keep their last rotation.
    /// Player beams that flatten use the player's facing rotation pitched by angleOffset degrees
    /// about the x axis. The head and base effects are turned to match in every case.
    /// </summary>
    private void UpdateRotation(bool flattenPosAndDir, float angleOffset)
    {
        if (AttackerType != AttackerType.Player)
        {
            if (ConnectedTrans != null)
            {
                if (!flattenPosAndDir)
                {
                    Rotation = ConnectedTrans.transform.rotation;
                }
                else
                {
                    Rotation = Quaternion.LookRotation(RunnerStage.GetFlattenedZDir(ConnectedTrans.transform.forward, RunnerStage.MainRouteData.ForwardDir));
                }
            }
        }
        else
        {
            if (flattenPosAndDir)
            {
                Rotation = RunnerStage.Player.FacingDirRot * Quaternion.AngleAxis(angleOffset, Vector3.right);
            }
            else if (ConnectedTrans != null)
            {
                Rotation = ConnectedTrans.transform.rotation;
            }
        }

        if (HeadPTFX)
        {
            HeadPTFX.transform.rotation = Rotation;
        }

        if (BasePTFX)
        {
            BasePTFX.transform.rotation = Rotation;
        }
    }
    #endregion

    #region Initiate
    public void InitiatePooled(ProjectilePool projectilePool, RunnerStage runnerStage, AttackerType attackerType)
    {
        // Marking the beam as pooled makes RoutineUpdate hand it back to ProjectilePool when the
        // beam finishes, instead of destroying it.
        IsPooled = true;
        ProjectilePool = projectilePool;
        if (MuzzleFlare)
        {
            MuzzleFlare.InitiatePooled(runnerStage);
        }

        HitLayers = runnerStage.ReferenceHolder.GetHitLayers(attackerType);
        InitiatePrivate(runnerStage, attackerType);
    }

    public void Initiate(RunnerStage runnerStage, AttackerType attackerType)
    {
        HitLayers = runnerStage.ReferenceHolder.GetHitLayers(attackerType);
        InitiatePrivate(runnerStage, attackerType);
    }

    protected virtual void InitiatePrivate(RunnerStage runnerStage, AttackerType attackerType)
    {
		// Both initiate paths end here, and this must run before Fire, because it builds
		// ShapeArray and the collision function that RoutineUpdate calls.
		RunnerStage = runnerStage;
        AttackerType = attackerType;
        BeamRadiusMultiplier = 1f;
        if (Light != null)
        {
            Light.Initiate();
            LightZOffset = Light.transform.localPosition.z;
        }

        if (WaterSplashPTFX != null)
        {
            // The splash effect is unparented so it can stay at the water hit point, away from the
            // beam.
            WaterSplashPTFX.transform.SetParent(null);
        }

        AttackLayerMask = RunnerStage.ReferenceHolder.GetAttackLayerMask(attackerType);
        if (DamageCollider)
        {
            // With a damage collider, penetrative beams hit everything along their length, and all
            // other beams stop at the nearest target.
            if (!IsPenetrative)
            {
                LaserCollisionFunction = new FunctionLaserBeamCollision(UpdateHitAll);
            }
            else
            {
                LaserCollisionFunction = new FunctionLaserBeamCollision(UpdateHitAllPenetrating);
            }

            switch (DamageTickType)
            {
                case DamageTickIntervalType.Normal:
                    DamageTickInterval = DamageTickIntervalNormal;
                    break;
                case DamageTickIntervalType.Rapid:
                    DamageTickInterval = DamageTickIntervalRapid;
                    break;
            }
        }
        else
        {
            // Beams without damage cast once against targets and terrain together, and stop at
            // whichever they hit first.
            NonDamageHitLayerMask = AttackLayerMask | RunnerStage.ReferenceHolder.LayerMaskBasicTerrain;
            LaserCollisionFunction = new FunctionLaserBeamCollision(UpdateHitAllWithoutDamage);
        }

        foreach (LaserBeamPTFX laserBeamPTFX in PTFX)
        {
            laserBeamPTFX.Initiate(IsContinuous);
            if (IsContinuous)
            {
                // Continuous particle systems are reparented to the camera plane body, which is
                // why they are destroyed separately when the beam goes away.
                laserBeamPTFX.PTFX.transform.SetParent(RunnerStage.CameraPlaneRB.transform);
            }
        }

        // The extruders are set up once here. Fire only refreshes their texture scale.
        ShapeArray = new Extrusion.CylinderEXS[BeamLayerArray.Length];
        for (int i = 0; i < ShapeArray.Length; i++)
        {
            ShapeArray[i] = new Extrusion.CylinderEXS();
            ShapeArray[i].CylinderSetup(BeamLayerArray[i].CylinderSides);
            ShapeArray[i].TextureMode = Extrusion.TextureMode.Distance;
        }
    }
    #endregion

    #region Fire
    public void InitiateAndFire(RunnerStage runnerStage, Transform connectedTrans, AttackerType attackerType = AttackerType.Enemy, bool playSound = true, bool flattenPosAndDir = false, float angleOffset = 0f, List<Collider> ignoreColliderList = null)
    {
        InitiatePrivate(runnerStage, attackerType);
        Fire(connectedTrans, 1f, playSound, flattenPosAndDir, angleOffset, ignoreColliderList);
    }

    /// <summary>
    /// Calls made while the beam is still firing are ignored, so they change neither the target nor
    /// the damage multiplier. A beam that is fading, where IsActive is true and IsFiring is false,
    /// can be fired again. That skips the shake and fire sound and restarts the routine.
    /// </summary>
    public void Fire(Transform connectedTrans, float damageMultiplier = 1, bool playSound = true, bool flattenPosAndDir = false, float angleOffset = 0f, List<Collider> ignoreColliderList = null)
    {
        if (!IsFiring)
        {
            for (int i = 0; i < ShapeArray.Length; i++)
            {
                ShapeArray[i].TextureScale = BeamLayerArray[i].TextureScale;
            }

            if (Light)
            {
                Light.Light.enabled = true;
                Light.Light.intensity = 0f;
            }

            if (UsesBloom)
            {
                RunnerStage.CamStage.CamFX.BloomExplosion(BloomData);
            }

            IgnoreColliderList = ignoreColliderList;

            if (DamageCollider)
            {
                DamageCollider.DamageMultiplier = damageMultiplier;
            }

            ConnectedTrans = connectedTrans;

            // The shake and fire sound play only when the beam was fully inactive, and only if
            // playSound is true.
            if (!IsActive)
            {
                if (ShakesScreenOnFire && playSound)
                {
                    RunnerStage.ShakeCamera(ShakeScreenOnFireInstruction.Magnitude, ShakeScreenOnFireInstruction.Duration);
                }

                if (ShakesScreenWhilstFiring && playSound)
                {
                    RunnerStage.ShakeCamera(ShakeScreenWhilstFiringInstruction);
                }

                if (BeamFireSound && playSound)
                {
                    if (UseDistanceVolume)
                    {
                        RunnerStage.SoundPlayer.PlaySound(BeamFireSound, ConnectedTrans.transform.position);
                    }
                    else
                    {
                        RunnerStage.SoundPlayer.PlaySound(BeamFireSound);
                    }
                }
            }

            if (IsActive)
            {
                // The running routine is stopped by name. The new one starts again from zero
                // length and full opacity.
                StopCoroutine(ROUTINE_UPDATE);
            }

            IsActive = true;

            // Only continuous beams enter the firing state. A non-continuous beam runs with
            // IsFiring false and fades out right away.
            if (IsContinuous)
            {
                IsFiring = true;
            }

            StartCoroutine(ROUTINE_UPDATE, new BeamUpdateData(playSound,  flattenPosAndDir, angleOffset));

            foreach (LaserBeamPTFX ptfx in PTFX)
            {
                ptfx.PTFX.Play();
            }
        }
    }

    /// <summary>
    /// Clearing the transform leaves the beam where it is, drifting with the camera if
    /// FollowsCamAfterDisconnecting is set, while it fades.
    /// </summary>
    public void StopAndDisconnect()
    {
        ConnectedTrans = null;
        IsFiring = false;
    }

    public void Stop()
    {
        IsFiring = false;
    }

    /// <summary>
    /// When firing stops, the beam and base particle systems stop emitting. Subclasses can add to
    /// this.
    /// </summary>
    protected virtual void StartedFiring(bool isFiring)
    {
        if (!isFiring)
        {
            foreach (LaserBeamPTFX ptfx in PTFX)
            {
                ptfx.PTFX.Stop();
            }

            if (BasePTFX)
            {
                BasePTFX.Stop();
            }
        }
    }

    #endregion

    #region Update
    

    private System.Collections.IEnumerator RoutineUpdate(BeamUpdateData beamUpdateData)
    {
        bool playSound = beamUpdateData.PlaySound;
        bool flattenPosAndDir = beamUpdateData.FlattenPosAndDir;
        float angleOffset = beamUpdateData.AngleOffset;
        // The rotation must be set before the muzzle flare and Dir read it.
        UpdateRotation(flattenPosAndDir, angleOffset);

        if (MuzzleFlare)
        {
            // ConnectedTrans must be non-null when the routine starts, because its position is
            // read here and at the origin below.
            MuzzleFlare.Go(ConnectedTrans, ConnectedTrans.transform.position, Rotation, RunnerStage);
        }

        BeamLength = 0f;
        float radiusDecimal = BeamRadiusStart;
        float radiusMulti = 0f;

        List<List<SplineNode>> splineNodeList = new List<List<SplineNode>>();
        for (int i = 0; i < ShapeArray.Length; i++)
        {
            splineNodeList.Add(new List<SplineNode>());
        }

        float pulseTime = 0f;
        int pulseDir = 1;
        int growthNodeTotal = 5;
        float[] growthNodeDistanceArray = new float[growthNodeTotal];
        float[] growthNodeRadiusArray = new float[growthNodeTotal];
        float[] capRadiusArray = new float[growthNodeTotal];

        // With five nodes, the step is 0.25, giving distances 0, 0.25, 0.5, 0.75 and 1. The start
        // radius eases out from 0 up to 1, which flares the beam open. The cap radius uses 1 -
        // dist, so it falls from 1 to 0 and rounds off the tip.
        float division = 1f / (growthNodeTotal - 1);
        for (int i = 0; i < growthNodeDistanceArray.Length; i++)
        {
            float dist = division * i;
            growthNodeDistanceArray[i] = dist;
            growthNodeRadiusArray[i] = Calculations.GetEaseValue(dist, EaseType.EaseOutQuad);
            capRadiusArray[i] = Calculations.GetEaseValue(1f - dist, EaseType.EaseOutCirc);
        }

        Origin = ConnectedTrans.transform.position;
        Dir = Rotation * Vector3.forward;
        Vector3 hitSurfaceNormal = Vector3.up;
        float fadedOutMultiplier = 1f;
        bool hasStoppedMuzzleFlare = false;
        float pulseMultiplier = 1f;
        bool isCollidingWithWall = false;
        int hitLayer = 0;

        if(IsContinuous)
        {
            if (BeamLoopSound != null && playSound)
            {
                if (BeamSoundLooper == null)
                {
                    // The looper is created once and kept for later fires.
                    BeamSoundLooper = RunnerStage.CreateSoundLooper(BeamLoopSound, ConnectedTrans.transform, UseDistanceVolume, true);
                }
                BeamSoundLooper.FadeIn(0.1f);
            }

            if (HeadPTFX)
            {
                HeadPTFX.transform.position = Origin;
                HeadPTFX.Go(RunnerStage,true);
            }

            if (BasePTFX)
            {
                BasePTFX.transform.position = Origin + Dir * BasePTFXForwardOffset;
                BasePTFX.Go(RunnerStage, true);
            }
        }
        else
        {
            // Non-continuous beams drop their transform, so they stay at the origin where they
            // fired.
            ConnectedTrans = null;
        }

		while (fadedOutMultiplier > 0f)
        {
            if (Stage.CanUpdate)
            {
                if (ConnectedTrans != null)
                {
                    // This condition reduces to IsFiring || !AutoDisconnectWhenFadingOut. The beam
                    // keeps following its transform while firing, and also while fading unless
                    // auto-disconnect is set.
                    if (IsFiring || (!IsFiring && !AutoDisconnectWhenFadingOut))
                    {
                        Origin = ConnectedTrans.transform.position;
                        Dir = Rotation * Vector3.forward;
                        if (flattenPosAndDir)
                        {
                            Origin = RunnerStage.GetFlattenedZPosition(Origin, RunnerStage.MainRouteData.ForwardDir);
                            Dir = RunnerStage.GetFlattenedZDir(Dir, RunnerStage.MainRouteData.ForwardDir);
                        }
                    }
                    else if (FollowsCamAfterDisconnecting)
                    {
                        Origin += RunnerStage.CameraVelocity * Time.deltaTime;
                    }
                }
                else
                {
                    if (FollowsCamAfterDisconnecting)
                    {
                        Origin += RunnerStage.CameraVelocity * Time.deltaTime;
                    }

                    // A beam with no transform is forced out of firing, which starts the fade
                    // below.
                    if (IsFiring)
                    {
                        IsFiring = false;
                    }
                }

                if (!IsFiring)
                {
                    // The fade runs from 1 to 0 over FadeDuration. With 0.3, that is 0.3 s.
                    fadedOutMultiplier = Mathf.MoveTowards(fadedOutMultiplier, 0f, Time.deltaTime / FadeDuration);
                    // Bloom and the muzzle flare stop once, when the fade passes halfway.
                    if (IsContinuous && !hasStoppedMuzzleFlare && fadedOutMultiplier < 0.5f)
                    {
                        if (UsesBloom)
                        {
                            RunnerStage.CamStage.CamFX.StopBloom(BloomData.Id);
                        }

                        if (MuzzleFlare)
                        {
                            MuzzleFlare.Stop();
                        }
                        hasStoppedMuzzleFlare = true;
                    }
                }

                if (IsContinuous)
                {
                    // pulseTime ping-pongs between 0 and 1, taking PulseDuration each way. With
                    // 0.15, one full pulse lasts 0.3 s.
                    if (pulseDir == 1)
                    {
                        pulseTime = Mathf.MoveTowards(pulseTime, 1f, Time.deltaTime / PulseDuration);
                        if (Mathf.Approximately(pulseTime, 1f))
                        {
                            pulseDir = -1;
                        }
                    }
                    else 
                    {
                        pulseTime = Mathf.MoveTowards(pulseTime, 0f, Time.deltaTime / PulseDuration);
                        if (Mathf.Approximately(pulseTime, 0f))
                        {
                            pulseDir = 1;
                        }
                    }

                    float multiDecimal = Calculations.GetEaseValue(pulseTime, EaseType.EaseInOutSine);
                    // pulseMultiplier ranges from PulseRadiusMultiplier up to 1. With 0.8, the
                    // radius pulses between 80% and 100%.
                    pulseMultiplier = Mathf.Lerp(PulseRadiusMultiplier, 1f, multiDecimal);

                    // Only continuous beams keep re-reading their rotation. Non-continuous beams
                    // keep the rotation they had when fired.
                    UpdateRotation(flattenPosAndDir, angleOffset);
                }

                // At full opacity, the growth fraction rises from BeamRadiusStart to 1 over
                // BeamRadiusGrowthDuration with an ease-out. For example, from 0.2 with a duration
                // of 0.5, that takes 0.4 s.
                if (Mathf.Approximately(fadedOutMultiplier, 1f))
                {
                    radiusDecimal = Mathf.MoveTowards(radiusDecimal, 1f, Time.deltaTime / BeamRadiusGrowthDuration);
                    radiusMulti = Calculations.GetEaseValue(radiusDecimal, EaseType.EaseOutSine);
                    if (!IsContinuous && Mathf.Approximately(radiusDecimal, 1f))
                    {
                        IsFiring = false;
                    }
                }
                else 
                {
                    // During the fade, the fraction moves from 1 to BeamRadiusFinish as the fade
                    // progresses. With the default of 1.0 the radius holds steady, and smaller
                    // values shrink it.
                    float fadeM = 1f - fadedOutMultiplier;
                    radiusDecimal = Mathf.Lerp(1f, BeamRadiusFinish, fadeM);
                    radiusMulti = Calculations.GetEaseValue(radiusDecimal, EaseType.EaseInOutSine);
                }

                // For example, 0.25 radius × 1 growth × 0.8 pulse × 1 multiplier gives a radius of
                // 0.2.
                float beamRadius = BeamRadius * radiusMulti * pulseMultiplier * BeamRadiusMultiplier;

                if (IsContinuous)
                {
                    // Continuous beams extend at BeamGrowthSpeed units per second up to BeamRange.
                    // With 10 for both, full range takes 1 s.
                    BeamLength = Mathf.MoveTowards(BeamLength, BeamRange, Time.deltaTime * BeamGrowthSpeed);
                }
                else
                {
                    BeamLength = BeamRange;
                }

                // The collision function can only shorten the length, to the first hit it accepts.
                // hitLayer reports what was struck.
                BeamLength = LaserCollisionFunction(Origin, Dir, BeamLength, beamRadius, fadedOutMultiplier, out hitLayer, out hitSurfaceNormal);

                // The terrain impact effect is started and stopped only when the hit switches
                // between terrain and anything else.
                if(!isCollidingWithWall)
                {
                    if(hitLayer == Constants.Layers.Terrain)
                    {
                        isCollidingWithWall = true;
                        if (TerrainImpactPTFX != null)
                        {
                            TerrainImpactPTFX.Go(RunnerStage, true);
                        }
                    }
                }
                else
                {
                    if(hitLayer != Constants.Layers.Terrain)
                    {
                        isCollidingWithWall = false;
                        if (TerrainImpactPTFX != null)
                        {
                            TerrainImpactPTFX.Stop();
                        }
                    }
                }

                foreach (List<SplineNode> sn in splineNodeList)
                {
                    sn.Clear();
                }

                // Growth Nodes - At Beginning of Beam
                int node = 0;
                // The tapered start covers this distance. It can never be longer than the beam, or
                // shorter than 0.02.
                float distance = Mathf.Clamp(BeamRadiusGrowthDistance, 0.02f, BeamLength);
                float cumDist = 0f;

                for (int i = 0; i < growthNodeTotal; i++)
                {
                    float dist = 0f;
                    Vector3 pos = Origin + Dir * distance * growthNodeDistanceArray[i];

                    if (i > 0)
                    {
                        // All layers share node positions, so distances are measured against layer
                        // 0.
                        dist = Vector3.Distance(pos, splineNodeList[0][node - 1].Position);
                        cumDist += dist;
                    }

                    for (int l = 0; l < BeamLayerArray.Length; l++)
                    {
                        splineNodeList[l].Add(new SplineNode(node, pos, Rotation, beamRadius * growthNodeRadiusArray[i] * BeamLayerArray[l].RadiusMultiplier, dist, cumDist));
                    }

                    node++;
                }

                // The length is kept at least as long as the taper, so the end cap never starts
                // behind the start nodes.
                BeamLength = Mathf.Clamp(BeamLength, cumDist, Mathf.Infinity);

                Vector3 start = Origin + Dir * BeamLength;

                // This adds the straight run from the last start node to the cap. Every cap node
                // is then given this same cumulative distance.
                cumDist += Vector3.Distance(start, splineNodeList[0][node - 1].Position);

                // Growth Nodes - At End of Beam
                for (int i = 0; i < growthNodeTotal; i++)
                {
                    // The cap reaches one beam radius past the end point. With a radius of 0.2,
                    // the nodes sit at +0, 0.05, 0.1, 0.15 and 0.2.
                    Vector3 pos = start + Dir * beamRadius * growthNodeDistanceArray[i];
                    float dist = Vector3.Distance(pos, splineNodeList[0][node - 1].Position);

                    for (int l = 0; l < BeamLayerArray.Length; l++)
                    {
                        splineNodeList[l].Add(new SplineNode(node, pos, Rotation, beamRadius * capRadiusArray[i] * BeamLayerArray[l].RadiusMultiplier, dist, cumDist));
                    }

                    node++;
                }

                for (int i = 0; i < BeamLayerArray.Length; i++)
                {
                    BeamLayerArray[i].UpdateColour(pulseTime, fadedOutMultiplier);
                    // Each layer's mesh is rebuilt from scratch every frame from its own node
                    // list.
                    BeamLayerArray[i].MeshFilter.mesh = ShapeArray[i].GenerateMesh(splineNodeList[i], true, Dir);
                }

                if (Light)
                {
                    Light.UpdateIntensity(pulseTime, fadedOutMultiplier);
                }

                // The particle shapes are stretched to the clipped length, and their emission is
                // scaled by it.
                UpdatePTFX(Origin, Dir, Rotation, BeamLength, beamRadius);

                if (HeadPTFX)
                {
                    HeadPTFX.transform.position = Origin + Dir * (BeamLength + HeadPTFXEndOffset);
                }

                if (BasePTFX)
                {
                    BasePTFX.transform.position = Origin + Dir * BasePTFXForwardOffset;
                }

                if (isCollidingWithWall)
                {
                    // The impact effect is placed at the clipped end of the beam.
                    UpdateTerrainCollision(Origin + Dir * BeamLength, Dir, hitSurfaceNormal);
                }

                if(IsBringerOfLightBeam)
                {
                    BringerOfLightBeamUpdate(fadedOutMultiplier);
                }
            }

            yield return null;
        }

        if (TerrainImpactPTFX != null)
        {
            TerrainImpactPTFX.Stop();
        }

        ConnectedTrans = null;

        if (BeamSoundLooper != null && playSound)
        {
            BeamSoundLooper.FadeOut(FadeDuration);
        }

        if (HeadPTFX)
        {
            HeadPTFX.Stop();
        }

        if (Light)
        {
            Light.Light.enabled = false;
        }

        if (ShakesScreenWhilstFiring && playSound)
        {
            RunnerStage.StopCameraShake(ShakeScreenWhilstFiringInstruction.ShakeID);
        }

        if(IsHittingWater)
        {
            IsHittingWater = false;
            WaterSplashPTFX.Stop();
        }

        IsActive = false;

        // Pooled beams go back to their pool. Other beams are destroyed only if
        // DestroyWhenFinished is set or Remove was called. Otherwise they stay in place, ready to
        // Fire again.
        if (IsPooled)
        {
            LaserSightFoundTargetFunction = null;
            BeamRadiusMultiplier = 1f;
            ProjectilePool.ReturnLaser(this);
        }
        else if (DestroyWhenFinished || IsBeingRemoved)
        {
            foreach (LaserBeamPTFX ptfx in PTFX)
            {
                // The particle objects are destroyed separately, 1.5 s later, because continuous
                // ones were reparented away from this object.
                Destroy(ptfx.PTFX.gameObject, 1.5f);
            }

            RemoveSplashFX();

            if (BeamSoundLooper != null)
            {
                Destroy(BeamSoundLooper.gameObject, 0.3f);
            }
            Destroy(gameObject);
        }
    }

    protected virtual void BringerOfLightBeamUpdate(float fadedOutMultiplier)
    {

    }

    /// <summary>
    /// Subclasses can override this. The base version only moves the terrain impact effect to the
    /// hit point.
    /// </summary>
    protected virtual void UpdateTerrainCollision(Vector3 terrainHitPoint, Vector3 beamDir, Vector3 hitSurfaceNormal)
    {
        if(TerrainImpactPTFX)
        {
            TerrainImpactPTFX.transform.position = terrainHitPoint;
            TerrainImpactPTFX.transform.rotation = Rotation;
        }
    }

    /// <summary>
    /// Repeat calls are ignored. An active beam is marked and stopped, so the routine destroys it
    /// once the fade ends. An inactive beam is destroyed immediately.
    /// </summary>
    public void Remove()
    {
        if (!IsBeingRemoved)
        {
            if(IsActive)
            {
                IsBeingRemoved = true;
                Stop();
            }
            else
            {
                RemoveSplashFX();
                Destroy(this.gameObject);
            }
        }
    }
    
    
    private void RemoveSplashFX()
    {
        if (WaterSplashPTFX != null)
        {
            WaterSplashPTFX.Stop();
            Destroy(WaterSplashPTFX.gameObject, 3f);
        }
    }

    private void UpdatePTFX(Vector3 origin, Vector3 dir, Quaternion rotation, float length, float radius)
    {
        foreach (LaserBeamPTFX ptfx in PTFX)
        {
            ptfx.PTFX.transform.position = origin + dir * ptfx.BeamStartOffset;
            ptfx.PTFX.transform.rotation = rotation;

            ParticleSystem.ShapeModule shapeMod = ptfx.PTFX.shape;
            shapeMod.radius = radius * ptfx.RadiusMultiplier;
            shapeMod.length = length - ptfx.BeamStartOffset;

            ParticleSystem.EmissionModule emissionMod = ptfx.PTFX.emission;
            if (IsContinuous)
            {
                // Continuous emission scales with length. For example, a length of 10 with a
                // multiplier of 2 gives 20 per second.
                emissionMod.rateOverTimeMultiplier = length * ptfx.EmissionMultiplier;
            }
            else
            {
                ParticleSystem.Burst burst = emissionMod.GetBurst(0);
                burst.count = length * ptfx.EmissionMultiplier;
                emissionMod.SetBurst(0, burst);
            }
        }

        if (Light != null)
        {
            Light.transform.position = origin + dir * LightZOffset;
        }
    }

    private float GetWaterCollision(Vector3 origin, Vector3 dir, float radius, float length)
    {
        // IgnoresWater skips the cast entirely. StoppedByWater also cuts the length at the water
        // surface, while other modes only show the splash. The splash starts once on entering
        // water and stops on leaving it.
        if(WaterCollisionType != LaserWaterCollisionType.IgnoresWater)
        {
            RaycastHit waterHit;
            if (Physics.SphereCast(origin, radius, dir, out waterHit, length, RunnerStage.ReferenceHolder.LayerMaskWater, QueryTriggerInteraction.Collide))
            {
                if (WaterCollisionType == LaserWaterCollisionType.StoppedByWater)
                {
                    length = waterHit.distance;
                }

                if(!IsHittingWater)
                {
                    WaterSplashPTFX.Go(RunnerStage, waterHit.point, Quaternion.LookRotation(Vector3.forward));
                    IsHittingWater = true;
                }

                WaterSplashPTFX.transform.position = waterHit.point;

            }
            else
            {
                if(IsHittingWater)
                {
                    WaterSplashPTFX.Stop();
                    IsHittingWater = false;
                }
            }

            return length;
        }

        return length;
    }

    private float UpdateStopBeamAtScreen(Vector3 origin, Vector3 dir, float length)
    {
        // The end is pulled back by its offset from the route point along the route's forward
        // direction. With the route point at z 0 facing +z, a beam from z 5 along -z with length 8
        // ends at z -3, so proj is 3 and the length becomes 5. If the end lies ahead of the plane,
        // proj is negative and the length grows.
        if (StopBeamAtScreen)
        {
            Vector3 hitPos = origin + (dir * length);
            Vector3 camToHit = RunnerStage.MainRouteData.Position - hitPos;
            float proj = Vector3.Dot(RunnerStage.MainRouteData.ForwardDir, camToHit);
            length -= proj;
            return length;
        }
        return length;
    }

    private float UpdateHitAll(Vector3 origin, Vector3 dir, float length, float radius, float fadeOutMultiplier, out int hitLayer, out Vector3 surfaceNormal)
    {
        bool hasHitEntity = false;
        // The tick counter advances only while the beam is opaque enough to deal damage, and only
        // a completed tick allows damage on this frame.
        if (fadeOutMultiplier > DamageAlphaLimit)
        {
            DamageTickCounter += Time.deltaTime;
            if (DamageTickCounter >= DamageTickInterval)
            {
                DamageTickCounter = 0f;
                hasHitEntity = true;
            }
        }

        hitLayer = 0;
        surfaceNormal = Vector3.up;
        // Terrain is tested with a narrower sphere than targets are. Terrain, the screen plane and
        // water can each shorten the length before targets are searched.
        float terrainRadius = radius * TerrainRayRadiusMultiplier;
        length = UpdateStopBeamAtScreen(origin, dir, length);


        RaycastHit terrainHit;
        if (CollisionType != LaserCollisionType.TargetOnly &&
            Physics.SphereCast(origin, terrainRadius, dir, out terrainHit, length, RunnerStage.ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Collide))
        {
            length = terrainHit.distance;
            surfaceNormal = terrainHit.normal;
            hitLayer = terrainHit.collider.gameObject.layer;
        }

        length = GetWaterCollision(origin, dir, radius, length);
        float damageRadius = radius * DamageRayRadiusMultiplier;

        RaycastHit[] hitArray = Physics.SphereCastAll(origin, damageRadius, dir, length, AttackLayerMask, QueryTriggerInteraction.Collide);

        float closest = Mathf.Infinity;
        bool hitOnce = false;
        HitCollider foundHit = null;
        Collider foundCollider = null;
        foreach (RaycastHit hit in hitArray)
        {
            if (IgnoreColliderList == null || !IgnoreColliderList.Contains(hit.collider))
            {
                // Hits at distance 0, such as colliders overlapping the start of the cast, are
                // skipped, as are ignored colliders. The nearest remaining hit wins.
                if (hit.distance > 0f && hit.distance < closest)
                {
                    foundCollider = hit.collider;
                    foundHit = hit.collider.GetComponent<HitCollider>();
                    closest = hit.distance;
                    hitOnce = true;
                }
            }
        }

        if (hitOnce)
        {
            if (hasHitEntity)
            {
                if (foundHit != null)
                {
                    if (fadeOutMultiplier > DamageAlphaLimit && foundHit.Parent.InHitView)
                    {
                        Vector3 point = origin + dir * closest;
                        HitResultType result = DamageCollider.Collision(foundHit, point, dir);
                        if(result == HitResultType.Success)
                        {
                            if (ImpactPTFXRef != null)
                            {
                                RunnerStage.CreatePooledPTFX(ImpactPTFXRef.PooledPTFX, point, Quaternion.LookRotation(dir));
                            }
                        }
                    }
                }

                hitLayer = foundCollider.gameObject.layer;
            }
            
            // The nearest hit shortens the beam on every frame, but damage is dealt only on tick
            // frames, and only to a HitCollider whose parent is in hit view.
            return closest;
        }

        return length;
    }

    protected virtual float UpdateHitAllPenetrating(Vector3 origin, Vector3 dir, float length, float radius, float fadeOutMultiplier, out int hitLayer, out Vector3 surfaceNormal)
    {
        hitLayer = 0;
        surfaceNormal = Vector3.up;
        length = UpdateStopBeamAtScreen(origin, dir, length);

        RaycastHit terrainHit;
        if (CollisionType != LaserCollisionType.TargetOnly && 
            Physics.SphereCast(origin, radius * TerrainRayRadiusMultiplier, dir, out terrainHit, length, RunnerStage.ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Collide))
        {
            length = terrainHit.distance;
            surfaceNormal = terrainHit.normal;
            hitLayer = terrainHit.collider.gameObject.layer;
        }

        length = GetWaterCollision(origin, dir, radius, length);

        // The length is clipped by terrain, the screen plane and water only. Targets never stop
        // this beam.
        if (fadeOutMultiplier > DamageAlphaLimit)
        {
            DamageTickCounter += Time.deltaTime;
            if (DamageTickCounter >= DamageTickInterval)
            {
                DamageTickCounter = 0f;
                List<Entity> hitEntityList = new List<Entity>();
                float damageRadius = radius * DamageRayRadiusMultiplier;

                RaycastHit[] hitArray = Physics.SphereCastAll(origin, damageRadius, dir, length, AttackLayerMask, QueryTriggerInteraction.Collide);
                foreach (RaycastHit hit in hitArray)
                {
                    if (IgnoreColliderList == null || !IgnoreColliderList.Contains(hit.collider))
                    {
                        HitCollider foundHit = hit.collider.GetComponent<HitCollider>();
                        // Each entity is damaged at most once per tick, even if several of its
                        // colliders are hit.
                        if (foundHit != null && foundHit.Parent != null && !hitEntityList.Contains(foundHit.Parent) && foundHit.Parent.InHitView)
                        {
                            hitEntityList.Add(foundHit.Parent);
                            HitResultType result = DamageCollider.Collision(foundHit, hit.point, dir);
                            if(result == HitResultType.Success)
                            {
                                if (ImpactPTFXRef != null)
                                {
                                    RunnerStage.CreatePooledPTFX(ImpactPTFXRef.PooledPTFX, hit.point, Quaternion.LookRotation(dir));
                                }
                            }
                        }
                        else if(AttackerType == AttackerType.Neutral)
                        {
                            DestructibleTerrain terrain = hit.collider.GetComponent<DestructibleTerrain>();
                            if (terrain != null)
                            {
                                terrain.ShakeStart();
                            }
                            else
                            {
                                CollapsingTower collapsingTower = hit.collider.GetComponent<CollapsingTower>();

                                if (collapsingTower != null)
                                {
                                    collapsingTower.Trigger();
                                }
                            }
                        }
                    }
                }
            }
        }

        return length;
    }


    /// <summary>
    /// A single cast against targets and terrain returns the distance to the first hit, and it
    /// reports the player body or shield to the sight callback.
    /// </summary>
    private float UpdateHitAllWithoutDamage(Vector3 origin, Vector3 dir, float length, float radius, float fadeOutMultiplier, out int hitLayer, out Vector3 surfaceNormal)
    {
        hitLayer = 0;
        surfaceNormal = Vector3.up;

        RaycastHit hit;
        if (Physics.SphereCast(origin, radius * DamageRayRadiusMultiplier, dir, out hit, length, NonDamageHitLayerMask, QueryTriggerInteraction.Collide))
        {
            hitLayer = hit.collider.gameObject.layer;
            surfaceNormal = hit.normal;
            if(LaserSightFoundTargetFunction != null)
            {
                if (hitLayer == Constants.Layers.PlayerBody || hitLayer == Constants.Layers.Shield)
                {
                    LaserSightFoundTargetFunction(this);
                }
            }
            return hit.distance;
        }
        else
        {
            return length;
        }
    }
    #endregion
}
