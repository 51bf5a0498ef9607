/*
 * Runs a held flamethrower with a full-power and a weak variant, chosen by whether the player has
 * enough energy, and from rank 1 up adds meteor eruptions. While no eruption runs, FireHeld ticks
 * a 3.4 s countdown; at zero, a held call starts a routine that charges for 0.55 s, plays an
 * eruption effect, then launches pooled meteors every 0.06 s at random angles, speeds and scales
 * until the rank's count is reached. FireHeld, the routine and CancelAction share EruptionStatus,
 * whose setter plays or stops the charge effect. SetRank builds the rank's flamethrower and meteor
 * pools, which UndoPreviousRank clears.
 */
using System.Collections;
using UnityEngine;

public class WA_Manowar : WeaponAction
{
    private enum EruptionStatusType { Off, Charging, Erupting }

    private EruptionStatusType _EruptionStatus;

    private PooledPTFX MeteorEruptPTFX;

    private PooledPTFX MeteorEruptWeakPTFX;

    /// <summary>
    /// Bounds for the random launch speed given to each meteor.
    /// </summary>
    private const float MeteorLaunchSpeedMin = 8;
    private const float MeteorLaunchSpeedMax = 14;

    protected override WeaponActionInterruptMode InterruptMode => WeaponActionInterruptMode.AlwaysInterruptable;

    protected override WeaponActionCooldownMode CooldownMode => WeaponActionCooldownMode.None;

    protected override int EnergyRequired => 12;

    private Flamethrower Flamethrower { get; set; }

    private Flamethrower FlamethrowerWeak { get; set; }

    private bool IsFullPower { get; set; }

    private int MeteorEruptionTotal { get; set; }

    /// <summary>
    /// The setter acts only on a real change. Leaving Charging stops the charge effect and entering
    /// Charging starts it, so the effect plays just during the charge phase, whichever code changes
    /// the status.
    /// </summary>
    EruptionStatusType EruptionStatus
    {
        get { return _EruptionStatus; }

        set
        {
            if(_EruptionStatus != value)
            {
                if (_EruptionStatus == EruptionStatusType.Charging)
                    EruptionChargeUp.Stop();

                _EruptionStatus = value;
                
                if (_EruptionStatus == EruptionStatusType.Charging)
                    EruptionChargeUp.Play();
            }
        }
    }

    /// <summary>
    /// Seconds left before another eruption may start; the countdown drops only while FireHeld runs
    /// with the status Off.
    /// </summary>
    private float EruptionCountdown { get; set; }

    private PooledProjectileType MeteorType { get; set; }

    /// <summary>
    /// Random range, in degrees, for a meteor's launch rotation; Initiate sets it from gravity.
    /// </summary>
    float MeteorLaunchAngleMax { get; set; }
    float MeteorLaunchAngleMin { get; set; }

    private ChargeUpFX EruptionChargeUp { get; set; }

    private int WeakMeteorEruptionTotal { get; set; }

    protected override bool CanInterruptSelf => true;

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        // The weak flamethrower is built once here and reports its energy use through
        // Player.UsedWeakAttack, unlike the rank flamethrower that SetRank builds.
        FlamethrowerWeak = Instantiate(WeaponBaseData.ObjArray[0]).GetComponent<Flamethrower>();
        FlamethrowerWeak.Initiate(runnerStage, DestroyerTurretTransform, AttackerType.Player);
        FlamethrowerWeak.EnergyUsedFunction = Player.UsedWeakAttack;

        // The charge effect and the weak eruption effect are parented to the turret at zero local
        // offset and rotation, so they move with it.
        EruptionChargeUp = Instantiate(WeaponBaseData.ObjArray[6], DestroyerTurretTransform).GetComponent<ChargeUpFX>();
        EruptionChargeUp.transform.localPosition = Vector3.zero;
        EruptionChargeUp.transform.localEulerAngles = Vector3.zero;
        EruptionChargeUp.BaseInitiate(RunnerStage);

        MeteorEruptWeakPTFX = Instantiate(WeaponBaseData.ObjArray[7], DestroyerTurretTransform).GetComponent<PooledPTFX>();
        MeteorEruptWeakPTFX.transform.localPosition = Vector3.zero;
        MeteorEruptWeakPTFX.transform.localEulerAngles = Vector3.zero;

        // The weak meteor and explosion pools do not depend on rank, so they are added here and
        // removed only in Remove.
        ObjectPool.AddProjectilePool(PooledProjectileType.ManowarMeteorWeak);

        ObjectPool.AddPTFXPool(PooledPTFXType.MeteorExplosionWeak);

        Player.SpawnFlameShield(WeaponBaseData.ObjArray[5]);

        SetRank(weaponData.Rank);

        // Without vertical gravity, meteors spread evenly from -35 to 35 degrees; with gravity,
        // the range is skewed to -5 to 65 degrees.
        if(Mathf.Approximately(Physics.gravity.y, 0))
        {
            MeteorLaunchAngleMax = 35;
            MeteorLaunchAngleMin = -35;
        }

        else
        {
            MeteorLaunchAngleMax = 65;
            MeteorLaunchAngleMin = -5;
        }
    }

    public override void SetRank(int rank)
    {
        base.SetRank(rank);

        //Flame Thrower
        int[] damageArray = new int[4] { 11, 14, 17, 20 };

        // Prefab index rank + 1 picks entries 1 to 4 for ranks 0 to 3, and damageArray gives 11,
        // 14, 17 or 20, so rank must be 0 to 3 for both lookups.
        Flamethrower = Instantiate(WeaponBaseData.ObjArray[rank + 1]).GetComponent<Flamethrower>();

        Flamethrower.Damage = damageArray[rank];

        Flamethrower.Initiate(RunnerStage, DestroyerTurretTransform, AttackerType.Player);
        // Each energy use that the full-power flame reports costs the player EnergyRequired, 12.
        Flamethrower.EnergyUsedFunction = FlamethrowerUsedEnergy;

        //Erupting Meteors
        MeteorEruptionTotal = 0;
        // Both totals are reset to 0 so that rank 0 has no eruptions, because FireHeld starts one
        // only when MeteorEruptionTotal is above 0.
        WeakMeteorEruptionTotal = 0;

        int prefabIndex = 8;

        PooledPTFXType meteorExplosionPTFX = PooledPTFXType.MeteorExplosion1;

        // Ranks 1 and 2 fire ManowarMeteor1, with 5 or 8 strong and 4 or 6 weak meteors. Rank 3
        // switches to ManowarMeteor2, prefab 9 and MeteorExplosion2, with 8 of each. The eruption
        // effect is scaled 1, 1.2 or 1.4.
        if(rank > 0)
        {
            float scaleInc = 1;

            switch (rank)
            {
                case 1:
                    MeteorType = PooledProjectileType.ManowarMeteor1;
                    MeteorEruptionTotal = 5;
                    WeakMeteorEruptionTotal = 4;

                    scaleInc = 1;
                    break;
                case 2:
                    MeteorType = PooledProjectileType.ManowarMeteor1;
                    MeteorEruptionTotal = 8;
                    WeakMeteorEruptionTotal = 6;

                    scaleInc = 1.2f;
                    break;
                case 3:
                    MeteorType = PooledProjectileType.ManowarMeteor2;
                    MeteorEruptionTotal = 8;
                    WeakMeteorEruptionTotal = 8;
                    prefabIndex = 9;
                    meteorExplosionPTFX = PooledPTFXType.MeteorExplosion2;

                    scaleInc = 1.4f;
                    break;
            }

            MeteorEruptPTFX = Instantiate(WeaponBaseData.ObjArray[prefabIndex], DestroyerTurretTransform).GetComponent<PooledPTFX>();
            MeteorEruptPTFX.transform.localPosition = Vector3.zero;
            MeteorEruptPTFX.transform.localEulerAngles = Vector3.zero;

            MeteorEruptPTFX.transform.localScale = new Vector3(scaleInc, scaleInc, scaleInc);

            ObjectPool.AddProjectilePool(MeteorType);

            ObjectPool.AddPTFXPool(meteorExplosionPTFX);
        }
    }

    protected override void UndoPreviousRank(int rankPrevious)
    {
        // Clears the previous rank's flamethrower and eruption effect and every rank-dependent
        // meteor and explosion pool, so that SetRank can add its own.
        if (Flamethrower != null)
            Flamethrower.Remove();

        if(MeteorEruptPTFX)
        {
            Destroy(MeteorEruptPTFX.gameObject);
        }

        ObjectPool.RemoveProjectilePool(PooledProjectileType.ManowarMeteor1);

        ObjectPool.RemoveProjectilePool(PooledProjectileType.ManowarMeteor2);

        ObjectPool.RemovePTFXPool(PooledPTFXType.MeteorExplosion1);

        ObjectPool.RemovePTFXPool(PooledPTFXType.MeteorExplosion2);

    }

    public override void PowerUp()
    {
        Player.ActivateFlameShield(true, true);
    }

    public override void FireHeld(bool com)
    {
        base.FireHeld(com);

        // When energy crosses the threshold, the variant being replaced is switched off first so
        // only one flame burns: gaining energy stops the weak flame, and losing it stops the full
        // one.
        if (HasEnoughEnergy)
        {
            if (!IsFullPower)
            {
                IsFullPower = true;
                FlamethrowerWeak.ActivateFlame(false, true);
            }
        }

        else 
        {
            if(IsFullPower)
            {
                IsFullPower = false;
                Flamethrower.ActivateFlame(false, true);
            }
        }       

        if (com)
        {
            ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;

            PersonalEnergyBar.SetToEnoughEnergy(EnergyRequired);

            if(IsFullPower)
                Flamethrower.ActivateFlame(true, true);
            else
                FlamethrowerWeak.ActivateFlame(true, true);
        }

        else
        {
            ActionState = WeaponActionState.Off;

            if (IsFullPower)
                Flamethrower.ActivateFlame(false, true);
            else
                FlamethrowerWeak.ActivateFlame(false, true);
        }      

        // Example: the first hold erupts at once because the countdown starts at 0. The countdown
        // then becomes 3.4 s, stays frozen while charging and erupting, and drops by
        // Time.deltaTime on each later call, held or not, until a held call finds it at 0.
        if (MeteorEruptionTotal > 0 && EruptionStatus == EruptionStatusType.Off)
        {
            if (EruptionCountdown > 0)
            {
                EruptionCountdown = Mathf.MoveTowards(EruptionCountdown, 0, Time.deltaTime);
            }
            
            else
            {
                if (com)
                {
                    // The routine sets the status to Charging before StartCoroutine returns, so
                    // the countdown set next belongs to this eruption.
                    StartCoroutine(RoutineErupt(IsFullPower));

                    EruptionCountdown = 3.4f;
                }
            }
        }
    }

    private void FlamethrowerUsedEnergy()
    {
        Player.Energy -= EnergyRequired;
    }

    private IEnumerator RoutineErupt(bool isFullPower)
    {
        int meteorCount = 0;
        float meteorInterval = 0.06f;
        float timer = 0;
        float chargeDuration = 0.55f;

        EruptionStatus = EruptionStatusType.Charging;

        // The power level is fixed at the start, so a weak eruption keeps the weak meteor type and
        // total even if energy recovers mid-burst.
        PooledProjectileType meteorProjectile = MeteorType;
        int meteorTotal = MeteorEruptionTotal;

        if (!isFullPower)
        {
            meteorProjectile = PooledProjectileType.ManowarMeteorWeak;
            meteorTotal = WeakMeteorEruptionTotal;
        }

        // The loop stops if the player dies, automatic movement takes over, input is off, or the
        // status is set to Off elsewhere, for example by CancelAction.
        while (Player.IsAlive && Player.PlayerControl.AutoMovementMode == AutoMovmentMode.Off && Player.PlayerControl.InputOn && EruptionStatus != EruptionStatusType.Off)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (EruptionStatus)
                {
                    case EruptionStatusType.Charging:
                        if (timer >= chargeDuration)
                        {
                            // Setting timer to the interval makes the first meteor launch on the
                            // next updating frame after the charge ends.
                            timer = meteorInterval;

                            if(isFullPower)
                                MeteorEruptPTFX.Go(RunnerStage, true);
                            else
                                MeteorEruptWeakPTFX.Go(RunnerStage, true);

                            EruptionStatus = EruptionStatusType.Erupting;
                        }
                        else if (!IsActive)
                        {
                            // If the action stops while still charging, the eruption is dropped
                            // and the countdown is cleared, so the next hold can erupt straight
                            // away.
                            EruptionCountdown = 0;

                            EruptionStatus = EruptionStatusType.Off;
                        }
                        break;

                    case EruptionStatusType.Erupting:
                        if (timer >= meteorInterval)
                        {
                            timer = 0;

                            // Each meteor leaves along the facing direction, rotated by a random
                            // angle in the launch range about the route's forward axis;
                            // multiplying that axis by FacingDir mirrors the spread with facing.
                            Vector3 meteorInitialDirection = Quaternion.AngleAxis(Random.Range(MeteorLaunchAngleMin, MeteorLaunchAngleMax), RunnerStage.MainRouteForward * Player.FacingDir) * Player.FacingDirV3;

                            Vector3 finalFirePoint = RunnerStage.GetFlattenedZPosition(DestroyerTurretPoint, RunnerStage.MainRouteForward);

                            Projectile meteor = RunnerStage.FirePooledProjectile(meteorProjectile, finalFirePoint, meteorInitialDirection, RunnerStage.MainRouteForward, DestroyerTurretTransform, AttackerType.Player, Random.Range(MeteorLaunchSpeedMin, MeteorLaunchSpeedMax));

                            // When FirePooledProjectile returns null, no meteor is resized, but
                            // the launch still counts toward the total.
                            if(meteor != null)
                            {
                                float scale = Random.Range(0.9f, 1.3f);
                                meteor.transform.localScale = new Vector3(scale, scale, scale);
                            }
                            
                            // Example: at rank 2 full power, 8 meteors spaced 0.06 s apart after
                            // the 0.55 s charge end the burst roughly 0.97 s after it began.
                            if (++meteorCount == meteorTotal)
                                EruptionStatus = EruptionStatusType.Off;
                        }
                        break;
                }
            }

            yield return null;
        }

        // This final reset covers exits through death, input or automatic movement, and stops the
        // charge effect if the loop ended mid-charge.
        EruptionStatus = EruptionStatusType.Off;
    }

    public override void CancelAction()
    {
        // Both flames are switched off because either may be burning, and setting the status to
        // Off ends any running eruption loop.
        if(IsActive)
        {
            Flamethrower.ActivateFlame(false, true);
            FlamethrowerWeak.ActivateFlame(false, true);

            EruptionStatus = EruptionStatusType.Off;
        }

        base.CancelAction();
    }

    public override void PlayerDied()
    {
        // Only the flame shield is removed on death; the flames and pools stay until Remove.
        Player.RemoveFlameShield();
    }

    public override void Remove()
    {
        base.Remove();

        // Setting the status to Off before EruptionChargeUp is destroyed lets the setter stop the
        // effect first if it was charging.
        EruptionStatus = EruptionStatusType.Off;

        ObjectPool.RemoveProjectilePool(PooledProjectileType.ManowarMeteor1);

        ObjectPool.RemoveProjectilePool(PooledProjectileType.ManowarMeteor2);

        ObjectPool.RemoveProjectilePool(PooledProjectileType.ManowarMeteorWeak);

        ObjectPool.RemovePTFXPool(PooledPTFXType.MeteorExplosion1);

        ObjectPool.RemovePTFXPool(PooledPTFXType.MeteorExplosion2);

        ObjectPool.RemovePTFXPool(PooledPTFXType.MeteorExplosionWeak);

        Player.RemoveFlameShield();

        // MeteorEruptPTFX exists only from rank 1, so it is null-checked; the other two effects
        // are always created in Initiate.
        if (MeteorEruptPTFX != null)
            Destroy(MeteorEruptPTFX.gameObject);

        Destroy(EruptionChargeUp.gameObject);
        Destroy(MeteorEruptWeakPTFX.gameObject);

        Flamethrower.Remove();
        FlamethrowerWeak.Remove();
    }
}
