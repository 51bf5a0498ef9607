/*
 * A pooled walking enemy that follows a spline path and may throw one blade at the player per
 * spawn. SpiderSetup stores per-spawn state, including the generator, the path, the firing
 * permission and the animation speed, and then hands movement to the spline module. While the
 * spider is walking, UpdateFixed runs the movement callback and every 0.15 s checks line of sight,
 * distance and position along the path before it calls FireBlade. After a successful throw,
 * HasFired blocks further attempts until RestoreFromPool clears it. Death may play a sound,
 * explodes the spider and returns it to the pool after the 1.5 s delay that InitiatePooled
 * creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Spider : Character
{
    [SerializeField] private EnemySplineMovementModule SplineMovementModule;
    
    [SerializeField] private Collider TerrainCollider;

    [SerializeField] private Vector3 Gravity;

    [SerializeField] private SoundData[] DeathSoundArray;

    private const float JumpForce = 7.5f;

    private const float AttackAttemptInterval = 0.15f;

    private const float LeapAngleMax = 85f;

    /// <summary>
    /// Firing is barred within this distance of either end of a non-looping path; a 50-unit path
    /// gives EndDistanceLimit 46, so the spider may fire only between 4 and 46.
    /// </summary>
    private const float CanFireEndDistanceLimit = 4f;

    private const float BaseAnimationWalkSpeed = 1.8f;

    /// <summary>
    /// Converts movement speed into the "Gsp" animator value; a speed of 3 gives 1.665.
    /// </summary>
    private const float AnimationSpeedMultiplier = 0.555f;

    private bool IsGrounded { get; set; }

    protected SpiderMovementType MovementType { get; set; }

    private SpiderGenerator SpiderGenerator { get; set; }

    protected override bool AutoReturnToPool => false;

    private SplinePath SplinePath { get; set; }
    
    public override Vector3 PersonalRight { get; set; }   

    private float AttackAttemptCounter { get; set; }

    /// <summary>
    /// Reuses JumpForce's 7.5 as both the line-of-sight range and the firing distance;
    /// SpiderChampion overrides it with 10.
    /// </summary>
    protected virtual float FireDistanceToPlayerMin => JumpForce;
    
    private int BounceCount { get; set; }

    private Vector3 GravityV3 { get; set; }

    private bool CanFire { get; set; }

    private YieldInstruction ReturnToPoolDelay { get; set; }   

    private float EndDistanceLimit { get; set; }

    protected bool HasFired { get; set; }
    
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }

    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);

        // One WaitForSeconds is built per pooled object and reused by every death coroutine
        // instead of being allocated on each death.
        ReturnToPoolDelay = new WaitForSeconds(1.5f);

        IsVisible = false;
    }

    public override void RestoreFromPool()
    {
        // Re-arms the one-shot blade so a reused spider can throw again.
        HasFired = false;
        
        base.RestoreFromPool();
    }

    /// <summary>
    /// Does nothing; this class sends itself back to the pool through EnemyControl.ReturnToPool.
    /// </summary>
    public override void GoPooled() { }

    /// <summary>
    /// This must run before the spider updates, because UpdateFixed reads SplinePath and
    /// EndDistanceLimit, which are set here.
    /// </summary>
    public virtual void SpiderSetup(SpiderGenerator spiderGenerator, SplinePath splinePath, Transform planarTrans, float speed, bool canFire, float distanceAlongPath)
    {
        SpiderGenerator = spiderGenerator;

        CanFire = canFire;

        SplinePath = splinePath;

        AttackAttemptCounter = 0f;

        EndDistanceLimit = SplinePath.PathLength - CanFireEndDistanceLimit;

        MovementType = SpiderMovementType.Walking;

        // Interpolation is off while the spline module places the body and back on afterwards, so
        // the first frame is not blended from the body's previous position.
        RB.interpolation = RigidbodyInterpolation.None;

        PersonalForward = MainRouteForward;

        PersonalRight = MainRouteRight;

        PersonalUp = MainRouteUp;
        
        Animator.SetFloat("Gsp", speed * AnimationSpeedMultiplier);

        // A random normalized start time puts spiders spawned together out of step in their walk
        // cycles.
        Animator.Play(Constants.AnimationStates.Walk, -1, Random.value);
              
        SplineMovementModule.SetupSplineMovement(this, splinePath, speed, 0f, 
            distanceAlongPath, false, null, true);

        IsGrounded = true;

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    protected override void InActiveViewForFirstTime()
    {
        base.InActiveViewForFirstTime();
        
        SpiderGenerator.SpiderCameIntoView();
    }

    public override void UpdateFixed()
    {
        base.UpdateFixed();

        switch (MovementType)
        {
            case SpiderMovementType.Walking:
                FixedUpdateFunction?.Invoke();                

                if (CanFire && !HasFired)
                {
                    // The timer advances only while firing is allowed and no blade has been thrown
                    // yet.
                    AttackAttemptCounter += Time.deltaTime;

                    if (AttackAttemptCounter >= AttackAttemptInterval)
                    {
                        if (EnemyControl.HasLineOfSightToTarget(CentralPoint, FireDistanceToPlayerMin))
                        {
                            float distanceToPlayer = Vector3.Distance(TurretPoint, RunnerStage.Player.CentralPoint);
                        
                            if(distanceToPlayer < FireDistanceToPlayerMin)
                            {
                                // On a looping path the spider may fire anywhere; otherwise it
                                // must be inside the window between both end margins.
                                if (SplinePath.Loop || (SplineMovementModule.DistanceAlongPath > CanFireEndDistanceLimit
                                        && SplineMovementModule.DistanceAlongPath < EndDistanceLimit))
                                {
                                    FireBlade(distanceToPlayer);
                                }
                            }
                        }

                        // The timer resets after every check, whether or not the spider fired, so
                        // checks run about every 0.15 s instead of every fixed step.
                        AttackAttemptCounter = 0f;
                    }
                }
                break;
        }
    }   

    protected virtual void FireBlade(float distanceToPlayer)
    {
        // Aims at the player's centre plus a lead offset that depends on the projectile's speed
        // and distance.
        Vector3 targetOffset = RunnerStage.GetOffsetBasedOnProjectileSpeed(ProjectileSpeed, distanceToPlayer, 0f);

        Vector3 targetPosition = RunnerStage.Player.CentralPoint + targetOffset;

        Vector3 targetDir = Calculations.GetDirBetween2Vectors(TurretPoint, targetPosition);

        Vector3 fireDir = transform.up;
        
        float maxRotationChange = LeapAngleMax * Mathf.Deg2Rad;

        // Turns from the spider's up vector toward the target by at most 85° (about 1.48 rad); the
        // large magnitude limit leaves the vector's length unconstrained.
        fireDir = Vector3.RotateTowards(fireDir, targetDir, maxRotationChange, float.MaxValue);

        fireDir = RunnerStage.GetFlattenedZDir(fireDir, PersonalForward);

        Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.SpiderBlade, TurretPoint, fireDir, PersonalForward, Turret, 
            AttackerType.Enemy, ProjectileSpeed);

        // If the pool returns no projectile, HasFired stays false and the next attempt tries
        // again; on success the first mesh is hidden.
        if (projectile != null)
        {
            HasFired = true;

            MeshFX.MeshList[0].Renderer.enabled = false;
        }        
    }
    
    private void UpdateLeap()
    {
        RB.AddForce(Gravity, ForceMode.Acceleration);
    }    

    public override void RemoveInstantly()
    {
        base.RemoveInstantly();

        RemoveSpiderInstantly();
    }

    /// <summary>
    /// Overridable removal step; SpiderChampion destroys the object here instead of pooling it.
    /// </summary>
    protected virtual void RemoveSpiderInstantly()
    {
        EnemyControl.ReturnToPool();

        IsVisible = false;
    }

    protected override void UnregisterPooled()
    {
        base.UnregisterPooled();

        SpiderGenerator = null;

        BounceCount = 0;

        // Turns off the terrain collider and makes the body kinematic, so a pooled spider no
        // longer takes part in physics.
        TerrainCollider.gameObject.SetActive(false);

        RB.isKinematic = true;
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        SpiderDeath();
        
        Explode();
        
        ExplodingPartManager.Explode(RunnerStage, SwivelTrans.transform.position, damageData, false);

        IsVisible = false;        
    }

    protected virtual void SpiderDeath()
    {
        if (Random.value > 0.5f)
        {
            // Plays a sound on about half of deaths; the integer Random.Range excludes its upper
            // bound, so every entry can be chosen, and the array needs at least one entry.
            SoundPlayer.PlaySound(DeathSoundArray[Random.Range(0, DeathSoundArray.Length)], CentralPoint);
        }        

        StartCoroutine(RoutineReturnToPoolDelay());
    }

    private IEnumerator RoutineReturnToPoolDelay()
    {
        yield return ReturnToPoolDelay;

        EnemyControl.ReturnToPool();
    }

    /// <summary>
    /// UpdateFixed acts only on Walking; SpiderChampion sets Death on unregister, which stops
    /// walking, movement and firing.
    /// </summary>
    protected enum SpiderMovementType
    {
        Walking, Death
    }
}
