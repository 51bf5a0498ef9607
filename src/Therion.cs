/*
 * Runs a player character through a battle phase. Input methods set request flags and attack
 * state. Update advances timers and weights, FixedUpdate turns the rigidbody, and LateUpdate poses
 * spine and arm bones toward an on-screen reticle and fires any queued shot. BattleStart must run
 * first: it builds the world canvas, ground waves and pools, and BattleStartPrivate later creates
 * the reticle and sets ActionMode to Battle, which gates bone posing and directional input. Melee
 * input moves AttackCurrent between Hellwraith, Slash, ChargeUp and MegaSlash, and animation
 * events end each attack and restore aiming.
 */
using System.Collections;
using UnityEngine;

public class Therion : HumanCharacter
{
    //Serialized
    [SerializeField]
    GameObject AttackTargetObj;

    [SerializeField]
    Transform AimCentreTrans;

    [SerializeField]
    TherionBone[] SpineBoneArray;

    [SerializeField]
    Transform[] ArmBoneArraySword;

    [SerializeField]
    Transform[] ArmBoneArrayDestroyer;

    [SerializeField]
    MeleeWeapon Sword;

    [SerializeField]
    ChargeUpFX SwordChargeUp;

    [SerializeField]
    ChargeUpFX SwordFullyChargedPTFX;

    [SerializeField]
    GameObject GroundWaveObj;

    [SerializeField]
    MeshRenderer[] DestroyerRendererArray;

    //Settings
    const float RotSpeed = 11f;
    /// <summary>
    /// Degrees of arm rotation at full recoil. UpdateBones scales it by FireArmAngle, which runs
    /// from 0 to 1.
    /// </summary>
    const float RecoilAngleTarget = 12f;
    /// <summary>
    /// FireArmAngle climbs from 0 to 1 in 0.04 s and falls back in 0.09 s.
    /// </summary>
    const float RecoilDuration = 0.04f;
    const float RecoilReturnDuration = 0.09f;
    /// <summary>
    /// Seconds between shots. DestroyerHeld only requests a shot once this countdown has reached
    /// exactly 0.
    /// </summary>
    const float HellwraithTimeCD = 0.12f;
    const float HellwraithProjectileSpeed = 20f;
    /// <summary>
    /// Barrel spin change in degrees per second squared. From rest, full speed of 500 takes 0.5 s;
    /// stopping from full speed takes about 0.71 s.
    /// </summary>
    const float BarrelRotAcc = 1000f;
    const float BarrelRotDec = 700f;
    const float BarrelRotSpeedMax = 500f;
    /// <summary>
    /// UnleashMegaSlash cycles through this many pre-made GroundWave instances instead of creating
    /// new ones.
    /// </summary>
    const int GroundWaveTotal = 2;
    /// <summary>
    /// UpdateOverdrive drains the counter from 1 to 0 over this many seconds. Update also uses it
    /// as the blend rate for the aim and surface weights.
    /// </summary>
    const float OverdriveDuration = 10f;

    public override int HP
    {
        get { return this._HP; }
        // The value is clamped to 0..HPMax, and damage is reported only when the clamped value is
        // below the stored one. For example, HP 3 set to -2 stores 0 with damageTaken true, while
        // a value above HPMax reports no damage.
        set
        {
            bool damageTaken = false;
            int clampedHP = Mathf.Clamp(value, 0, this.HPMax);
            if (clampedHP < this._HP)
            {
                damageTaken = true;
            }
            this._HP = clampedHP;
            if (this.PlayerHUD != null)
                this.PlayerHUD.UpdateHP(clampedHP, damageTaken);
        }
    }


    /// <summary>
    /// Read through Stage on every access and may be null, so the HP setter checks it.
    /// </summary>
    protected PlayerHUDTherion PlayerHUD
    {
        get { return this.Stage.PlayerHUDTherion; }
    }

    TherionBattleManager TherionShooterManager { get; set; }

    public override bool IsPlayer { get { return true; } }

    public PlayerControl PlayerControl { get; set; }

    public override Vector3 PersonalRight { get; set; }

    /// <summary>
    /// Rest orientation. FixedUpdate returns to it when the surface weight is 0, and swivel yaw is
    /// applied on top of it.
    /// </summary>
    Quaternion BaseRotation { get; set; }

    enum TherionActionMode { None, Battle, Dead, Victorius }
    /// <summary>
    /// x is the rightward part and y the upward part of the aim direction, smoothed and scaled by
    /// AimWeight. They drive the AimTime animator value and the arm offsets.
    /// </summary>
    Vector2 AimDotTime { get; set; }
    Vector2 AimDotTimeTarget { get; set; }
    float AimWeight { get; set; }
    float AimWeightTarget { get; set; }
    bool IsAiming { get; set; }
    public Vector3 WorldTargetPos { get; set; }
    Vector3 TargetPositionCentre { get; set; }
    TherionTarget AttackTarget { get; set; }
    public WorldCanvas WorldCanvas { get; set; }
    /// <summary>
    /// Recoil progress from 0 to 1. RecoilDir is 1 while rising, -1 while returning and 0 when
    /// idle.
    /// </summary>
    float FireArmAngle { get; set; }
    int RecoilDir { get; set; }
    TherionActionMode ActionMode { get; set; }
    enum TherionAttackType { None, Hellwraith, Slash, ChargeUp, MegaSlash }
    TherionAttackType AttackCurrent { get; set; }
    /// <summary>
    /// A slash queued while an attack plays, after an animation event opens the window.
    /// AE_AttackFinished consumes it.
    /// </summary>
    TherionAttackType AttackBuffered { get; set; }
    int AttackAnimSlot { get; set; }
    bool NextAttackCanBeBuffered { get; set; }
    float HellwraithCounter { get; set; }
    bool DestroyerIsHeld { get; set; }
    /// <summary>
    /// Set by input and consumed in UpdateBones, so the projectile spawns after the arms are posed
    /// that frame.
    /// </summary>
    bool FireThisFrame { get; set;  }
    float BarrelRotAngle { get; set;  }
    float BarrelRotSpeed { get; set;  }
    float BarrelRotSpeedTarget { get; set;  }
    int[] AttackAnimArray { get; set; }
    bool MeleeIsHeld { get; set;  }
    /// <summary>
    /// Angle of the battle forward direction, subtracted so SurfaceRotationTarget is relative to
    /// BaseRotation.
    /// </summary>
    float BaseSwivelAngle { get; set;  }
    float SurfaceRotationWeight { get; set;  }
    float SurfaceRotationWeightTarget { get; set;  }
    float SurfaceRotationTarget { get; set;  }
    float SurfaceRotation { get; set;  }
    /// <summary>
    /// Set once the charge timer reaches 1. On release it decides between MegaSlash and returning
    /// to aiming.
    /// </summary>
    bool IsFullyCharged { get; set;  }
    GroundWave[] GroundWaveArray { get; set;  }
    int GroundWaveCurrent { get; set;  }

    [SerializeField]
    SoundData HitSound;

    [SerializeField]
    public Lightning DamageLightning;

    
    /// <summary>
    /// The coroutine is started by name so StopCoroutine with the same string can cancel a running
    /// window.
    /// </summary>
    const string ROUTINE_INVULNERABLE = "RoutineInvulnerable";
    bool InOverdriveMode { get; set; }
    float OverdriveCounter { get; set; }
    /// <summary>
    /// HP is fixed at 5, and weapons stay hidden until BattleStart shows them.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        this.HPBase = 5;
        this.HPMax = 5;
        this.BaseRotation = this.transform.rotation;
        base.Initiate(runnerStage);
        this.Position3D = this.transform.position;
        this.Sword.Initiate(runnerStage, this);
        // Replaces the sword's hit callback with its Therion handler.
        this.Sword.HitFunction = this.Sword.TherionHitFunction;
        
        this.Sword.SetAsProjectileReflector(true);
        this.SwordChargeUp.BaseInitiate(runnerStage);
        this.SwordFullyChargedPTFX.BaseInitiate(runnerStage);
        // Slash alternates between these two animations.
        this.AttackAnimArray = new int[] { Constants.AnimationStates.Attack_1, Constants.AnimationStates.Attack_2 };
        ShowWeapons(false);
    }

    void ShowWeapons(bool show)
    {
        this.Sword.IsVisible = show;
        foreach (MeshRenderer renderer in DestroyerRendererArray)
        {
            renderer.enabled = show;
        }
    }

    /// <summary>
    /// With instant, aiming and control start this frame. Otherwise a coroutine blends into the aim
    /// pose over 0.2 s and starts after 0.3 s. Until BattleStartPrivate runs,
    /// ReceiveDirectionalInput ignores input.
    /// </summary>
    public void BattleStart(TherionBattleManager therionShooterManager, Vector3 targetPositionOffset, Vector2 targetScreenSize,
        Vector3 battleCentrePoint, Vector3 forward, Vector3 right, bool instant)
    {
        ShowWeapons(true);
        this.BaseRotation = Quaternion.LookRotation(forward);
        this.BaseSwivelAngle = Calculations.GetAngle(forward.x, forward.z);
        this.PersonalForward = forward;
        this.PersonalRight = right;
        this.RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.HellwraithTherionShot);
        this.RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.CloseUpExplosionSmall);
        this.RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.CloseUpExplosionMedium);
        // Only the z and y parts of the offset are used. With centre (0,0,0), forward +Z and
        // offset (5,2,10), the result is (0,2,10).
        this.TargetPositionCentre = battleCentrePoint + forward * targetPositionOffset.z + Vector3.up * targetPositionOffset.y;
        this.WorldCanvas = this.RunnerStage.CreateWorldCanvas(WorldCanvasConnectionType.WorldPointWithOffset);
        this.WorldCanvas.WorldPointSetup(this.TargetPositionCentre, Quaternion.LookRotation(forward));
        // Every call creates a new set of GroundWave objects.
        this.GroundWaveArray = new GroundWave[GroundWaveTotal];
        for (int i = 0; i < GroundWaveTotal; i++)
        {
            this.GroundWaveArray[i] = Instantiate(this.GroundWaveObj).GetComponent<GroundWave>();
            this.GroundWaveArray[i].Initiate(this.RunnerStage);
        }
        this.TherionShooterManager = therionShooterManager;
        // Starting in Hellwraith lets DestroyerHeld fire right away.
        this.AttackCurrent = TherionAttackType.Hellwraith;
        if (instant)
        {
            this.PlayAnim(Constants.AnimationStates.Aim);
            BattleStartPrivate(targetScreenSize);
        }
        else
        {
            StartCoroutine(RoutineStartUpDelay(targetScreenSize));
        }
    }

    IEnumerator RoutineStartUpDelay(Vector2 targetScreenSize)
    {
        this.PlayAnim(Constants.AnimationStates.Aim, 0.2f);
        yield return new WaitForSeconds(0.3f);
        BattleStartPrivate(targetScreenSize);
    }

    /// <summary>
    /// Enables control and creates the reticle on the world canvas, starting slightly below its
    /// centre. It then sets the aim weight target so Update blends aiming in, and switches to
    /// Battle last.
    /// </summary>
    void BattleStartPrivate(Vector2 targetScreenSize)
    {
        this.PlayerControl.SetPlayerControl(true);
        this.AttackTarget = this.RunnerStage.UISystem.CreateUIElement(AttackTargetObj,
      this.WorldCanvas.transform, Vector2.zero, new Vector2(0.5F, 0.5F)).GetComponent<TherionTarget>();
        this.AttackTarget.SetupMissileTarget(this.RunnerStage, this.WorldCanvas, false, targetScreenSize);
        this.AttackTarget.ForcePosition(new Vector2(0, -2f));
        
        this.AttackTarget.Activate(true);
        this.IsAiming = true;
        this.AimWeightTarget = 1f;
        this.ActionMode = TherionActionMode.Battle;
    }

    public void ReceiveDirectionalInput(Vector2 dir)
    {
        if (ActionMode == TherionActionMode.Battle)
        {
            this.AttackTarget.ReceiveDirectionalInput(dir);
        }
    }

    public void DestroyerPressed()
    {
    }

    /// <summary>
    /// While held, a shot is requested only when the attack is Hellwraith and the cooldown has run
    /// out; otherwise the barrel target is left as it was. Release sets the target to 0, so the
    /// barrel slows at BarrelRotDec.
    /// </summary>
    public void DestroyerHeld(bool com)
    {
        if (com)
        {
            if (this.AttackCurrent == TherionAttackType.Hellwraith && Mathf.Approximately(this.HellwraithCounter, 0))
            {
                this.FireThisFrame = true;
                this.BarrelRotSpeedTarget = BarrelRotSpeedMax;
            }
        }
        else
        {
            this.BarrelRotSpeedTarget = 0;
        }
    }

    /// <summary>
    /// During Slash or MegaSlash, a press only queues a slash when the buffer window is open;
    /// otherwise it is dropped. In any other state, including ChargeUp, a fresh slash starts from
    /// the first animation. Because this changes AttackCurrent, it also ends a running charge loop.
    /// </summary>
    public void MeleePressed()
    {
        if (this.AttackCurrent == TherionAttackType.Slash || this.AttackCurrent == TherionAttackType.MegaSlash)
        {
            if (this.NextAttackCanBeBuffered)
            {
                this.AttackBuffered = TherionAttackType.Slash;
                return;
            }
        }
        else 
        {
            this.AttackAnimSlot = 0;
            Slash();
        }
    }

    /// <summary>
    /// Holding in None or Hellwraith starts the charge coroutine. That coroutine sets ChargeUp at
    /// once, so later held calls do not start another. Releasing during ChargeUp goes to MegaSlash
    /// if fully charged and back to aiming if not; either way AttackCurrent changes and the charge
    /// loop exits.
    /// </summary>
    public void MeleeHeld(bool com)
    {
        if (this.MeleeIsHeld != com)
            this.MeleeIsHeld = com;
        if (MeleeIsHeld)
        {
  
            if (this.AttackCurrent == TherionAttackType.None || this.AttackCurrent == TherionAttackType.Hellwraith)
                StartCoroutine(RoutineMegaSlashChargeUp());
        }
        else if (this.AttackCurrent == TherionAttackType.ChargeUp)
        {
            if (!this.IsFullyCharged)
                ReturnToHellwraithAim();
            else
                UnleashMegaSlash();
        }
    }
    /// <summary>
    /// Closes the buffer window and turns off bone tracking. The slot then advances and wraps, so
    /// slashes alternate 0, 1, 0.
    /// </summary>
    void Slash()
    {
        this.NextAttackCanBeBuffered = false;
        this.AttackCurrent = TherionAttackType.Slash;
        this.SoundPlayer.PlaySound(CommonSounds.GetTherionAttackSound);
        this.IsAiming = false;
        PlayAnimForced(this.AttackAnimArray[this.AttackAnimSlot], 0.02f);
        this.AttackAnimSlot++;
        if (this.AttackAnimSlot == this.AttackAnimArray.Length)
            this.AttackAnimSlot = 0;
    }

    /// <summary>
    /// Animation events switch the sword hitbox on and off. The IsAlive guard blocks late events
    /// after death.
    /// </summary>
    public override void AE_SlashStart(int i)
    {
        if (this.IsAlive)
        this.Sword.Slash(MeleeAttackType.Normal, 1, 1, true);
    }

    public override void AE_SlashFinish(int i)
    {
        if (this.IsAlive)
            this.Sword.StopSlash();
    }

    /// <summary>
    /// A buffered slash runs unless the finishing attack is MegaSlash. In that case the buffer is
    /// cleared and aiming is restored.
    /// </summary>
    public override void AE_AttackFinished(int i)
    {
        if (this.IsAlive)
        {
            if (this.AttackBuffered != TherionAttackType.None && this.AttackCurrent != TherionAttackType.MegaSlash)
                RunBufferedAttack();
            else
            {
                this.AttackBuffered = TherionAttackType.None;
                ReturnToHellwraithAim();
            }
        }
    }

    /// <summary>
    /// Restores aiming and sets the surface weight target to 0, so Update blends the swivel out and
    /// FixedUpdate returns to BaseRotation.
    /// </summary>
    void ReturnToHellwraithAim()
    {
        this.IsAiming = true;
        this.AimWeightTarget = 1f;
        this.SurfaceRotationWeightTarget = 0f;
        this.AttackCurrent = TherionAttackType.Hellwraith;
        PlayAnimForced(Constants.AnimationStates.Aim, 0.05f);
        
    }

    public override void AE_AttackHit(int i)
    {
    }

    public override void AE_AnimEvent(int i)
    {
        if (this.IsAlive)
        {
            // Events 0 and 1 open the window in which MeleePressed can queue the next slash.
            if (i == 0 || i == 1)
            {
                this.NextAttackCanBeBuffered = true;
            }
        }
    }

    void RunBufferedAttack()
    {
        if (this.AttackBuffered == TherionAttackType.Slash)
            Slash();
        this.AttackBuffered = TherionAttackType.None;
    }

    /// <summary>
    /// The timer goes from 0 to 1 over 1.1 s of frames where the stage can update, and is eased to
    /// drive ChargeUpTime. The loop ends when AttackCurrent leaves ChargeUp or the character dies,
    /// and the charge effect is stopped on exit.
    /// </summary>
    IEnumerator RoutineMegaSlashChargeUp()
    {
        float duration = 1.1f;
        float timer = 0f;
        this.IsAiming = false;
        this.AimWeightTarget = 0;
        this.AttackCurrent = TherionAttackType.ChargeUp;
        this.Animator.SetFloat("ChargeUpTime", 0f);
        PlayAnimForced(Constants.AnimationStates.Therion.ChargeUp, 0.1f);
        // A weight of 1 makes the body swivel toward the reticle while charging.
        this.SurfaceRotationWeightTarget = 1;
        this.SwordChargeUp.Play();
        while (this.AttackCurrent == TherionAttackType.ChargeUp && this.IsAlive)
        {
            // Time does not advance while the stage cannot update, but the routine still yields
            // each frame.
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                float v = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                this.Animator.SetFloat("ChargeUpTime", v);
                if (!this.IsFullyCharged && Mathf.Approximately(timer, 1))
                {
                    this.IsFullyCharged = true;
                    this.SwordFullyChargedPTFX.Play();
                    this.SwordChargeUp.Stop();
                }
            }
            yield return null;
        }
        this.SwordChargeUp.Stop();
    }

    void UnleashMegaSlash()
    {
        this.AttackCurrent = TherionAttackType.MegaSlash;
        this.IsFullyCharged = false;
        PlayAnimForced(Constants.AnimationStates.Therion.MegaSlash);
        this.SwordFullyChargedPTFX.Stop();
        // The wave starts 0.4 units ahead of the character. The index then cycles 0, 1, 0 across
        // the GroundWaveTotal instances.
        Vector3 groundPos = this.Position3D + this.transform.forward * 0.4f;
        this.GroundWaveArray[this.GroundWaveCurrent].Go(groundPos, this.transform.forward);
        this.GroundWaveCurrent++;
        if (this.GroundWaveCurrent == GroundWaveTotal)
        {
            this.GroundWaveCurrent = 0;
        }
    }

    /// <summary>
    /// The cooldown counts down in seconds. Both weights move at 10 per second, so a blend from 0
    /// to 1 takes 0.1 s.
    /// </summary>
    void Update()
    {
        if (this.HellwraithCounter > 0)
        { 
            this.HellwraithCounter = Mathf.MoveTowards(this.HellwraithCounter, 0, Time.deltaTime);
        }
        if (this.AimWeight != this.AimWeightTarget)
        {
            this.AimWeight = Mathf.MoveTowards(this.AimWeight, this.AimWeightTarget, Time.deltaTime * OverdriveDuration);
        }
        if (this.SurfaceRotationWeight != this.SurfaceRotationWeightTarget)
        {
            this.SurfaceRotationWeight = Mathf.MoveTowards(this.SurfaceRotationWeight, this.SurfaceRotationWeightTarget, Time.deltaTime * OverdriveDuration);
        }
        UpdateHellwraithBarrel();
        UpdateOverdrive();
    }

    /// <summary>
    /// Speeds up at BarrelRotAcc and slows at BarrelRotDec. DestroyerRendererArray needs at least
    /// two entries, because the second renderer is the one rotated.
    /// </summary>
    void UpdateHellwraithBarrel()
    {
        if (this.BarrelRotSpeed != this.BarrelRotSpeedTarget)
        {
            if (this.BarrelRotSpeed < this.BarrelRotSpeedTarget)
            {
                this.BarrelRotSpeed = Mathf.MoveTowards(this.BarrelRotSpeed, this.BarrelRotSpeedTarget, Time.deltaTime * BarrelRotAcc);
            }
            else
            {
                this.BarrelRotSpeed = Mathf.MoveTowards(this.BarrelRotSpeed, this.BarrelRotSpeedTarget, Time.deltaTime * BarrelRotDec);
            }
        }

        if (this.BarrelRotSpeed > 0)
        {
            this.BarrelRotAngle += this.BarrelRotSpeed * Time.deltaTime;
            // One subtraction is enough while a frame adds under 360 degrees. At the 500 maximum,
            // that holds for any frame shorter than 0.72 s.
            if (this.BarrelRotAngle >= 360)
            {
                this.BarrelRotAngle -= 360;
            }
            this.DestroyerRendererArray[1].transform.localEulerAngles = new Vector3(0, 0, this.BarrelRotAngle);
        }
    }

    /// <summary>
    /// The counter drops by 0.1 per second, so overdrive lasts 10 s after the last pickup.
    /// </summary>
    void UpdateOverdrive()
    {
        if (this.InOverdriveMode)
        {
         
            this.OverdriveCounter = Mathf.MoveTowards(this.OverdriveCounter, 0, Time.deltaTime / OverdriveDuration);
            if (Mathf.Approximately(this.OverdriveCounter, 0))
            {
                this.InOverdriveMode = false;
            }
        }
    }

    /// <summary>
    /// While alive, the body is turned in every mode except None and Victorius.
    /// </summary>
    void FixedUpdate()
    {
        if (this.IsAlive)
        {
            if (this.ActionMode != TherionActionMode.None && this.ActionMode != TherionActionMode.Victorius)
            {
                if (this.SurfaceRotationWeight > 0)
                    UpdateSwivelRotation();
                else
                    this.RB.MoveRotation(this.BaseRotation);
            }
        }
    }

    /// <summary>
    /// Yaw targets the reticle's world point, relative to the base angle. During MegaSlash the
    /// target is frozen so the swing keeps its direction. The result is smoothed and then scaled by
    /// weight: a weight of 0.5 with a SurfaceRotation of 20 gives 10 degrees.
    /// </summary>
    void UpdateSwivelRotation()
    {
        float finalRot = 0;
        if (this.AttackCurrent != TherionAttackType.MegaSlash)
        {
            Vector3 pointDir = Calculations.GetFlattenedDirBetween2Vectors(this.Position3D,
                this.WorldCanvas.WorldPointWithOffset);
            
            this.SurfaceRotationTarget = Calculations.GetAngle(pointDir.x, pointDir.z) - BaseSwivelAngle;
        }
       
        this.SurfaceRotation = Mathf.Lerp(this.SurfaceRotation, this.SurfaceRotationTarget, Time.deltaTime * 7f);
        finalRot = Mathf.Lerp(0, this.SurfaceRotation, this.SurfaceRotationWeight);
        this.RB.MoveRotation(this.BaseRotation * Quaternion.AngleAxis(finalRot, Vector3.up));
    }

    /// <summary>
    /// Runs after animation so the bone overrides in UpdateBones apply to the animated pose.
    /// </summary>
    void LateUpdate()
    {
        UpdateBones();
    }

    void UpdateBones()
    {
        if (this.ActionMode == TherionActionMode.Battle)
        {
            // Evaluates the animator with a zero time step so the relative Rotate calls below
            // start from a freshly animated pose.
            Animator.Update(0f);
            
            // At 60 fps (deltaTime about 0.0167), recoil rises about 0.42 per frame and reaches 1
            // in 3 frames. It returns about 0.185 per frame, taking 6 frames.
            if (this.RecoilDir == 1)
            {
                this.FireArmAngle = Mathf.MoveTowards(this.FireArmAngle, 1f,
                    Time.deltaTime / RecoilDuration);
                if (Mathf.Approximately(this.FireArmAngle, 1f))
                    this.RecoilDir = -1;
            }
            else if (this.RecoilDir == -1)
            {
                this.FireArmAngle = Mathf.MoveTowards(this.FireArmAngle, 0f,
                    Time.deltaTime / RecoilReturnDuration);
                if (Mathf.Approximately(this.FireArmAngle, 0f))
                    this.RecoilDir = 0;
            }
            Vector3 currentForward = this.transform.forward;
            // The reticle's world point is projected to the viewport and cast back out, so the ray
            // passes through the reticle on screen.
            Vector3 screenPoint = this.RunnerStage.CamBase.Cam.WorldToViewportPoint(this.WorldCanvas.WorldPointWithOffset);
            float pointRange = 15;
            RaycastHit hitInfo;
            Ray ray = this.RunnerStage.CamBase.Cam.ViewportPointToRay(screenPoint);
            bool noHit = true;
            // A sphere cast of radius 0.1 up to 15 units. A hit counts only if its offset from
            // CentralPoint has a component above 0.5 along PersonalForward.
            if (Physics.SphereCast(ray.origin, 0.1f, ray.direction, out hitInfo, pointRange,
                 16384))
            {
                if (Vector3.Dot(this.PersonalForward, hitInfo.point - this.CentralPoint) > 0.5f)
                {
                    this.WorldTargetPos = hitInfo.point;
                    this.AttackTarget.OverlapTarget(true);
                    noHit = false;
                }
            }

            // Falls back to a plane 7 units ahead of AimCentreTrans. If the ray misses the plane,
            // WorldTargetPos keeps last frame's value.
            if (noHit)
            {
                //Fake plane wall
                Plane plane = new Plane(this.PersonalForward, this.AimCentreTrans.transform.position + this.PersonalForward * 7f);
               
                float dist = 0f;
                if (plane.Raycast(ray, out dist))
                {
                    this.WorldTargetPos = ray.GetPoint(dist);
                    this.AttackTarget.OverlapTarget(false);
                }
            }
            
            Vector3 aimDir = Calculations.GetDirBetween2Vectors(this.AimCentreTrans.transform.position, this.WorldTargetPos);
            // Limits the aim so it is at most Constants.Values.HalfRadian120 radians away from the
            // body's forward.
            Vector3 aimDir2 = Vector3.RotateTowards(currentForward, aimDir, Constants.Values.HalfRadian120, float.MaxValue);
          
            //Rotate bones
            if (this.IsAiming)
            {
                // All parent angles are refreshed in a first pass before any bone's UpdateAngle
                // runs.
                foreach (TherionBone bone in this.SpineBoneArray)
                {
                    if (bone.UseParentLocalRotation)
                        bone.UpdateParentAngle();
                }
                foreach (TherionBone bone in this.SpineBoneArray)
                {
                    bone.UpdateAngle(currentForward, aimDir2, RotSpeed);
                }
            }
            
            // Maps x from -1..1 to the 0..1 AimTime range. For example, x of -0.4 gives 0.3.
            float dot = Vector3.Dot(this.PersonalRight, aimDir2);
            float dot2 = Vector3.Dot(Vector3.up, aimDir2);
            this.AimDotTimeTarget = new Vector2(dot, dot2);
            // The smoothed value is scaled by AimWeight, so at weight 0 it collapses to zero and
            // the arm offsets vanish.
            this.AimDotTime = Vector2.Lerp(Vector2.zero, Vector2.Lerp(this.AimDotTime, 
                this.AimDotTimeTarget, Time.deltaTime * RotSpeed), this.AimWeight);
            float animTime = (this.AimDotTime.x + 1) * 0.5f;
            this.Animator.SetFloat("AimTime", animTime);  
            
            // Offsets reach at most 30 degrees per axis. An AimDotTime of (0.5, 0.2) gives 15
            // degrees about world up and 6 degrees about world forward.
            Vector2 armAngleXY = this.AimDotTime * 30;
            //Apply adjustments to MegaDestroyer arms
            this.ArmBoneArrayDestroyer[0].transform.Rotate(Vector3.up, armAngleXY.x, Space.World);
            this.ArmBoneArrayDestroyer[0].transform.Rotate(Vector3.forward, armAngleXY.y, Space.World);
            // The two arm bones turn in opposite directions by up to 12 degrees at full recoil.
            float destroyerRecoil = this.FireArmAngle * RecoilAngleTarget;
            this.ArmBoneArrayDestroyer[0].transform.Rotate(Vector3.forward, -destroyerRecoil, Space.Self);
            this.ArmBoneArrayDestroyer[1].transform.Rotate(Vector3.forward, destroyerRecoil, Space.Self);

            // The shot fires only after the arm is posed. It resets the cooldown and starts the
            // recoil rise.
            if (this.FireThisFrame)
            {
                PooledProjectileType projectile = this.InOverdriveMode
                    ? PooledProjectileType.HellwraithTherionShot : PooledProjectileType.HellwraithTherionShot;
               
                this.RunnerStage.FirePooledProjectile(projectile, this.TurretPoint, this.TurretDir, this.PersonalForward, this.Turret,
                     AttackerType.Player, HellwraithProjectileSpeed, true);
                this.HellwraithCounter = HellwraithTimeCD;
                this.RecoilDir = 1;
                this.FireThisFrame = false;
            }
        }
    }

   

    /// <summary>
    /// The message shows only on entering overdrive, but every pickup refills the counter to 1.
    /// </summary>
    public void OverdriveCollected()
    {
        if (!this.InOverdriveMode)
        {
            this.InOverdriveMode = true;
            this.RunnerStage.UISystem.TextManager.ShowMessage("MSG_Overdrive", true, TextAnchor.UpperCenter);
        }
        this.OverdriveCounter = 1f;
    }

    /// <summary>
    /// Positive damage becomes 1, or 0 while not visible, and an instant kill uses HPMax. HP drops
    /// unless stage invulnerability is on, which an instant kill bypasses. DamageTaken and the
    /// death or non-lethal handling still run either way. For example, 3 damage at HP 5 leaves HP
    /// 4.
    /// </summary>
    public override HitResultType Hit(DamageData damageData)
    {
        //Incase the damage is only 1 to start with, have to make it 1 again
        if (damageData.FinalDamage > 0 && damageData.AttackType != AttackType.InstantKill)
        {
            damageData.FinalDamage = 1;
            if (!IsVisible)
            {
                damageData.FinalDamage = 0;
            }
        }
        else if (damageData.AttackType == AttackType.InstantKill)
        {
            damageData.FinalDamage = this.HPMax;
        }
        HitResultType hitResult = HitResultType.Fail;
        if (damageData.FinalDamage > 0)
        {
            if (!Stage.InvulnerabilityOn || (Stage.InvulnerabilityOn && damageData.AttackType == AttackType.InstantKill))
                this.HP -= damageData.FinalDamage;

            this.DamageTaken(damageData);

            if (this.HP > 0)
                this.NonLethalDamageTaken(damageData);
            else
                this.Kill(damageData);
            hitResult = HitResultType.Success;
        }
        return hitResult;
    }

    /// <summary>
    /// Plays the hurt effects and then opens a 0.825 s invulnerability window.
    /// </summary>
    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        this.MeshFX.DamageFlash();
        base.NonLethalDamageTaken(damageData);
        this.SoundPlayer.PlaySound(CommonSounds.GetTherionHurtSound);
        this.RunnerStage.ShakeCamera(0.05f, 0.3f);
        this.MeshFX.Shaker.Shake(0.05f, 0.3f);
        this.SoundPlayer.PlaySound(this.HitSound);
        this.DamageLightning.Go();
        StartInvulnerability(0.825f);
    }

    /// <summary>
    /// Stopping first means an earlier window cannot end the new one early.
    /// </summary>
    public void StartInvulnerability(float duration)
    {
        this.IsInvulnerable = true;
        StopCoroutine(ROUTINE_INVULNERABLE);
        StartCoroutine(ROUTINE_INVULNERABLE, duration);
    }

    IEnumerator RoutineInvulnerable(float duration)
    {
        yield return new WaitForSeconds(duration);
        CancelInvulnerability();
    }

    /// <summary>
    /// Turns off the lightning and flash, clears the flag and stops any pending timer.
    /// </summary>
    public void CancelInvulnerability()
    {
        this.DamageLightning.Stop();
        this.MeshFX.StopDamageFlash();
        this.IsInvulnerable = false;
        StopCoroutine(ROUTINE_INVULNERABLE);
    }

    /// <summary>
    /// Victorius mode stops FixedUpdate from turning the body, and StopAllActions leaves the
    /// character invulnerable.
    /// </summary>
    public void DefeatedTiamat()
    {
        ActionMode = TherionActionMode.Victorius;
        StopAllActions();
    }

    /// <summary>
    /// Faces opposite the main route's forward direction and hides the weapons.
    /// </summary>
    public void ResetBackToBelowMech(Vector3 spawnPoint)
    {
        this.PlayAnim(Constants.AnimationStates.Idle);
        this.SetPosition3D(spawnPoint);
        this.transform.rotation = Quaternion.LookRotation(-this.RunnerStage.MainRouteData.ForwardDir);
        ShowWeapons(false);
    }

    /// <summary>
    /// Cancels first and then sets IsInvulnerable, so the flag ends up true with the effects off.
    /// AttackTarget and PlayerControl must already be set, which BattleStartPrivate does.
    /// </summary>
    void StopAllActions()
    {
        CancelInvulnerability();
        this.IsInvulnerable = true;
        this.IsAiming = false;
        this.AttackTarget.Activate(false);
        this.NextAttackCanBeBuffered = false;
        this.PlayerControl.SetPlayerControl(false);
        this.RunnerStage.PlayerHUDTherion.HideHUD();
    }

    /// <summary>
    /// The second CancelInvulnerability runs after StopAllActions, so IsInvulnerable ends up false
    /// after death.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        this.ActionMode = TherionActionMode.Dead;
        this.IsFullyCharged = false;
        this.SwordFullyChargedPTFX.Stop();
        StopAllActions();
        this.SoundPlayer.PlaySound(this.DeathSound);
        this.PlayAnim(Constants.AnimationStates.Death, 0.1f);
        CancelInvulnerability();
        this.Sword.CancelSlash();
    }
}
