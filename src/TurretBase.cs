/*
 * Drives a stationary enemy turret that aims at a target point and fires on one of three schedules
 * once it is in the active view. With a ShotTimer or a UniversalTimer from its token, it fires
 * whenever that shared counter wraps around; otherwise it builds up ShotIntervalDuration seconds
 * of line of sight and then fires. Every shot goes through ChargeUpAndFire and RoutineChargeUp,
 * which stop aiming, call Fire, pause and re-enable aiming, while IsMidFiring stops a second
 * routine from starting. Subclasses fill in UpdateAim, Fire, AimingEnabled and the other virtual
 * hooks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// AimPoint is considered the target point that the turret wants to aim at

public class TurretBase : Character
{
    [SerializeField] protected Transform ItemDropPointTrans;
    [SerializeField] GameObject ChargeUpObj;
    [SerializeField] protected ChargeUpFX ChargeUp;
    bool _CanAim;

    [SerializeField] protected ParticleSystem DeathPTFX;
    [SerializeField] Collider TerrainCollision;

    [SerializeField] protected float RestingAngle;
    [SerializeField] float ShotIntervalDuration = 1.4f;
    [SerializeField] protected float ChargeUpDuration = 0.45f;
    [SerializeField] protected float AfterFiringPauseDuration = 0.4f;

    [SerializeField] protected float AimUpperLimit = 90f;
    [SerializeField] protected float AimLowerLimit = -90f;

    protected Vector3 AimPoint { get; set; }
    protected Vector3 UpDir { get; set; }
    protected Quaternion RotationOffset { get; set; }

    public bool AutomaticallyFires { get; set; }
    [SerializeField] protected bool UsesArcingShot;
    [SerializeField] protected float ArcingShotMultiplier = 1f;

    protected override bool AutomaticallyUpdateAxisPosition
    {
        get
        {
            return false;
        }
    }

    protected override bool DropItemOnExplode
    {
        get
        {
            return false;
        }
    }

    protected bool IsMidFiring { get; set; }

    public bool CanAim
    {
        get
        {
            return _CanAim;
        }
        set
        {
            if (value != _CanAim)
            {
                _CanAim = value;
                AimingEnabled(value);
            }
        }
    }

    bool UsesUniversalTimer { get; set; }
    UniversalTimer UniversalTimer { get; set; }

    float GetBoredTimer { get; set; }
    const float GetBoredDuration = 1.6f;

    public override Vector3 PersonalRight { get; set; }
    protected StageTimer ShotTimer { get; set; }
    float ShotTimerOffset { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (ChargeUpObj != null)
        {
            // A prefab in ChargeUpObj is created at the Turret; otherwise an already assigned
            // ChargeUp is just initiated, and with neither the turret fires with no charge-up
            // effect.
            ChargeUp = RunnerStage.CreateChargeUp(ChargeUpObj, Turret, Vector3.zero);
        }
        else if (ChargeUp != null)
        {
            ChargeUp.BaseInitiate(RunnerStage);
        }

        AutomaticallyFires = true;

        // Pooled turrets take their position and aim state in GoPooled instead.
        if (!IsPooled)
        {
            UpdatePositionFromToken();
            CanAim = true;

            UpDir = transform.up;
        }

        SetDefaultAimPoint();

        // The turret starts outside the active view, which also disables its colliders while it is
        // alive.
        SetInActiveView(false);
    }

    protected virtual void ForceTurretToAimPoint () { }

    protected virtual void UpdatePositionFromToken ()
    {
        PersonalUp = MainRouteUp;
        PersonalRight = MainRouteRight;

        PersonalForward = EnemyToken.transform.forward;

        transform.position = EnemyToken.transform.position;
        transform.rotation = EnemyToken.transform.rotation;

        UpdateAxisPosition(PersonalRight, MainRouteUp);

        Position3D = CentralPoint;

        if (EnemyToken.UniversalTimer)
        {
            UsesUniversalTimer = true;
            UniversalTimer = EnemyToken.UniversalTimer;
        }
        else
        {
            UsesUniversalTimer = false;
            UniversalTimer = null;
        }
    }

    public override void GoPooled()
    {
        // Caches the ShotTimer offset that RoutineAimStageTimer reads.
        GetShotTimerOffset();
        if (EnemyToken != null && EnemyToken.EnemyGroup != null)
        {
            EnemyToken.EnemyGroup.SetDeathAndUnregisterFunctions(this);
        }
        if (DeathPTFX != null)
        {
            DeathPTFX.Stop();
        }

        UpDir = transform.up;
        UpdatePositionFromToken();
        CanAim = true;
    }

    protected virtual void GetShotTimerOffset()
    {
        ShotTimerOffset = ShotTimer.GetTimerOffset;
    }

    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);

        if (TerrainCollision != null)
        {
            TerrainCollision.gameObject.SetActive(com);
        }
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        // IsMidFiring blocks a second routine if the turret re-enters view while a charge or pause
        // is still running. A ShotTimer takes priority over the token's UniversalTimer; with
        // neither, the normal interval routine runs.
        if (inView && !IsMidFiring)
        {
            if (AutomaticallyFires)
            {
                if (ShotTimer != null)
                {
                    StartCoroutine(RoutineAimStageTimer());
                }
                else if (UsesUniversalTimer == false)
                {
                    StartCoroutine(RoutineAimNormal());
                }
                else
                {
                    StartCoroutine(RoutineAimUniversalTimer());
                }
            }
        }

        if (IsAlive)
        {
            EnableAllColliders(inView);
        }
    }

    protected virtual void AimingEnabled(bool com) { }

    IEnumerator RoutineAimUniversalTimer()
    {
        // Starting 0.1 below the current value means the first frame never counts as a wrap. A
        // shot fires when the value drops below last frame's (e.g. 0.95 then 0.02) and line of
        // sight holds on that frame; a wrap without sight is missed until the next one.
        float counter = UniversalTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset) - 0.1f;

        while (IsAlive && InActiveView)
        {
            if (CanUpdate)
            {
                float value = UniversalTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset);
                if (!IsMidFiring)
                {
                    bool hasLineOfSight = EnemyControl.HasLineOfSightToTarget(CentralPoint);
                    if (hasLineOfSight)
                    {
                        UpdateAim();
                    }
                    if (value < counter && hasLineOfSight)
                    {
                        IsMidFiring = true;
                        ChargeUpAndFire();
                    }
                }
                // Updated even while firing, so a wrap during a charge does not queue a shot.
                counter = value;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Uses the same wrap detection as RoutineAimUniversalTimer, with the ShotTimer and the cached
    /// ShotTimerOffset.
    /// </summary>
    IEnumerator RoutineAimStageTimer()
    {
        float counter = ShotTimer.GetCounterFromOffset(ShotTimerOffset) - 0.1f;

        while (IsAlive && InActiveView)
        {
            if (CanUpdate)
            {
                float value = ShotTimer.GetCounterFromOffset(ShotTimerOffset);
                if (!IsMidFiring)
                {
                    bool hasLineOfSight = EnemyControl.HasLineOfSightToTarget(CentralPoint);
                    if (hasLineOfSight)
                    {
                        UpdateAim();
                    }
                    if (value < counter && hasLineOfSight)
                    {
                        IsMidFiring = true;
                        ChargeUpAndFire();
                    }
                }
                counter = value;
            }
            yield return null;
        }
    }

    protected IEnumerator RoutineAimNormal()
    {
        float counter = 0f;
        // Set at the start so SetInActiveView does not start another routine during the interval.
        IsMidFiring = true;

        while (IsAlive && counter < ShotIntervalDuration && InActiveView)
        {
            if (CanUpdate)
            {
                if (EnemyControl.HasLineOfSightToTarget(CentralPoint))
                {
                    // Only time with line of sight counts toward ShotIntervalDuration; after 1.6 s
                    // without sight, the aim returns to the resting point.
                    counter += Time.deltaTime;
                    GetBoredTimer = 0f;
                    UpdateAim();
                }
                else
                {
                    GetBoredTimer += Time.deltaTime;
                    if (GetBoredTimer >= GetBoredDuration)
                    {
                        GetBoredTimer = 0f;
                        SetDefaultAimPoint();
                    }
                }
            }
            yield return null;
        }

        if (IsAlive)
        {
            if (InActiveView)
            {
                ChargeUpAndFire();
            }
            else
            {
                // Leaving view ends the cycle without firing and turns aiming off; re-entering
                // view starts a fresh interval.
                IsMidFiring = false;
                CanAim = false;
            }
        }
    }

    protected virtual void SetDefaultAimPoint()
    {
        Vector3 dir = transform.up;
        if (!Mathf.Approximately(RestingAngle, 0f))
        {
            // RestingAngle tilts the up direction about PersonalForward; the aim point lies 20
            // units out from CentralPoint along it.
            dir = (Quaternion.AngleAxis(RestingAngle, PersonalForward)) * transform.up;
        }

        AimPoint = CentralPoint + dir * 20f;
    }

    public virtual void ChargeUpAndFire()
    {
        if (ChargeUp != null)
        {
            ChargeUp.Play();
        }

        StartCoroutine(RoutineChargeUp());
    }

    IEnumerator RoutineChargeUp()
    {
        int state = 0;
        float timer = 0f;

        // State 0 waits ChargeUpDuration and then fires with aiming off; state 1 waits
        // AfterFiringPauseDuration and then turns aiming back on. With the defaults and constant
        // sight, a normal cycle takes 1.4 + 0.45 + 0.4 = 2.25 s.
        while (IsAlive && state < 2)
        {
            if (CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= ChargeUpDuration)
                        {						
							CanAim = false;
                            if (ChargeUp != null)
                            {
                                ChargeUp.Stop();
                            }
                            Fire();
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= AfterFiringPauseDuration)
                        {
                            CanAim = true;
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }

        // Stopped again here so that a death mid-charge also ends the effect.
        if (ChargeUp != null)
        {
            ChargeUp.Stop();
        }
        IsMidFiring = false;

        // Only the normal mode is restarted here; the timer routines keep looping on their own.
        if (InActiveView && AutomaticallyFires && IsAlive && !UsesUniversalTimer && ShotTimer == null)
        {
			StartCoroutine(RoutineAimNormal());
        }
    }

    public virtual void UpdateAim()
    {
    }

    protected virtual void Fire()
    {
    }

    #region Unspawning

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

		CanAim = false;
        IsMidFiring = false;

        if (ChargeUp != null)
        {
            // Pooled turrets keep the charge-up to reuse it; others remove it.
            if (IsPooled)
            {
                ChargeUp.Stop();
            }
            else
            {
                ChargeUp.Remove();
            }
        }
    }

    #endregion

    #region Death

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, GorePoint, Quaternion.identity);
        SoundPlayer.PlaySound(ExplodeSound, CentralPoint);

        if (EnemyToken != null && EnemyToken.PooledItemRef != null)
        {
            // The item bursts out from ItemDropPointTrans with a launch vector of 1.75 along the
            // turret's up direction.
            RunnerStage.SpawnPooledItem(EnemyToken.PooledItemRef.ItemType, null, ItemDropPointTrans.transform.position, MainRouteData.Rotation, transform.up * 1.75f, FindScreenType.On, true, ItemMovementType.BurstOut, 0);
        }

        if (DeathPTFX != null)
        {
            DeathPTFX.Play();
        }

        if (ExplodingPartManager)
        {
            ExplodingPartManager.Explode(RunnerStage, transform.position, damageData);
        }

        // Pooled turrets are hidden rather than removed.
        if (IsPooled)
        {
            IsVisible = false;
        }
    }

    #endregion
}
