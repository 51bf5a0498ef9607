/*
 * Gives a destructible part of a Character its charge-up effect, per-frame damage accumulation and
 * optional view check, and its death handling. Death runs through RunDeathAction. A part killed on
 * its own awards blood metal, plays sound and particles, notifies its Parent, drops an item and
 * swaps its visuals. ParentDestroyed and ParentDestroyedDeactivate set flags before calling Kill
 * so that RunDeathAction skips some or all of that work. MegashipCannon builds on the single-axis
 * turret: it charges two barrels at once, shows a laser sight from each and fires one rail shot
 * per barrel.
 */
using UnityEngine;
using System.Collections;

public class BodyPart : Entity 
{

    #region Variables

    #region SerializeFields
    [SerializeField] private ParticleSystem DestroyedPTFX;
    [SerializeField] private Transform ExplodingPartCentre;
    [SerializeField] public Transform Turret;
    [SerializeField] private GameObject ChargeUpObj;
    [SerializeField] protected ChargeUpFX ChargeUp;
    [SerializeField] private BodyPartDeathType DeathType;
    [SerializeField] private Transform ItemDropPointTrans;
    [SerializeField] private PooledItemReference ItemRef;
    [SerializeField] private bool AwardBloodMetalOnDestruction;

    [SerializeField] private Renderer[] HideArray;
    [SerializeField] private Renderer[] ShowDestroyedMeshArray;
    [SerializeField] private GameObject[] LayerToZeroArray;
    [SerializeField] public bool CanCheckIfInView;

    [SerializeField] private MiniHealthBarWidthType MiniHealthBarWidth;
    [SerializeField] private Vector3 MiniHealthBarOffset;

    /// <summary>
    /// SingleAxisTurretBodyPart.Initiate copies this character's axes, so it must be assigned
    /// before Initiate runs on a turret part.
    /// </summary>
    public Character Parent;
    #endregion

    #region Accessors
    public bool CanAct { get; set; }
    /// <summary>
    /// Set by ParentDestroyed before Kill, so RunDeathAction skips rewards, sound, particles, the
    /// parent callback and the item drop.
    /// </summary>
    protected bool DestroyedWithParent { get; set; }
    /// <summary>
    /// Set only by ParentDestroyedDeactivate; while true the GameObject is kept and RunDeathAction
    /// skips the death visuals.
    /// </summary>
    private bool DeactivateDestruction { get; set; }//For destroying entire turret group where other elemnts shouldn't appear global visible

    public float AdditionalSidewaysSpeed { get; set; }

    protected bool BothAreAlive
    {
        get { return IsAlive && Parent.IsAlive; }
    }
    #endregion

    #endregion
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        CanAct = true;
        BloodMetalValueCurrent = 0;

        if (ChargeUpObj != null)
        {
            // A ChargeUpObj prefab takes precedence: a new effect is created at the Turret and
            // replaces any inspector-assigned ChargeUp, which is only initialised when no prefab
            // is given.
            ChargeUp = RunnerStage.CreateChargeUp(ChargeUpObj, Turret.transform, Vector3.zero);
        }
        else if (ChargeUp != null)
        {
            ChargeUp.BaseInitiate(runnerStage);
        }
    }

    public override void UpdateNonFixed()
    {
        UpdateDamageAccumulation();

        // The view check runs only while the part is alive and CanCheckIfInView is set.
        if (CanCheckIfInView && IsAlive)
        {
            CheckIfInView.Invoke();
        }
    }

    /// <summary>
    /// No-op hook; SingleAxisTurretBodyPart overrides it to start a charge-up whenever the shot
    /// counter wraps.
    /// </summary>
    public virtual void UpdateShotCounter(float shotCounter) { }

    public virtual void EnableChargeUp(bool com)
    {
        if (ChargeUp)
        {
            // True plays the effect only while this part is alive; false always stops it, which
            // RunDeathAction relies on.
            if (com)
            {
                if (IsAlive)//Only thing neccesary
                {
                    ChargeUp.Play();
                }
            }
            else
            {
                ChargeUp.Stop();
            }
        }
    }

    public void BodyPartAddMiniHealthBar()
    {
        AddMiniHealthBar(MiniHealthBarWidth, MiniHealthBarOffset);
    }

    #region Destruction
    public void ParentDestroyed()//Destroyed by Entire ship destruction
    {
        // Must be set before Kill so RunDeathAction sees it.
        DestroyedWithParent = true;

        if (IsAlive)//Check is on passenger parts (doesn't run twice)
        {
            // The IsAlive check keeps a part that already died on its own from being killed a
            // second time.
            Kill(default(DamageData));
        }

        if (!DeactivateDestruction)
        {
            // The object survives only when ParentDestroyedDeactivate raised DeactivateDestruction
            // first.
            Destroy(gameObject);
        }
    }

    public void ParentDestroyedDeactivate()
    {
        // Set before ParentDestroyed so that the object is not destroyed and the death visuals are
        // skipped.
        DeactivateDestruction = true;
        ParentDestroyed();

        // Because the HideArray swap was skipped, the destroyed-mesh renderers only have their
        // layer moved to Default here; they are not enabled.
        if (DeathType == BodyPartDeathType.HideArray && ShowDestroyedMeshArray != null)
        {
            foreach (Renderer r in ShowDestroyedMeshArray)
            {
                r.gameObject.layer = Constants.Layers.Default;
            }
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // The damage flash stops on every death, whatever the destruction path.
        MeshFX.StopDamageFlash();

        if (!DestroyedWithParent)//Is DestroyedWithParent then all these things are called elsewhere
        {
            if (AwardBloodMetalOnDestruction)
            {
                RunnerStage.CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);
            }

            if (BloodMetalValue > 0)
            {
                RunnerStage.CurrentGameData.AddToBloodMetalValue(BloodMetalValue, true, true);
            }

            SoundPlayer.PlaySound(ExplodeSound, CentralPoint);

            if (DestroyedPTFX)
            {
                DestroyedPTFX.Play();
            }

            if (Parent != null)
            {
                // The Parent is told only when this part was destroyed on its own.
                Parent.BodyPartDestroyed(this);
            }

            if (ItemRef != null)
            {
                // The drop point is passed through GetFlattenedZPosition with the main route
                // forward, and the item is spawned static with zero velocity.
                Vector3 pos = RunnerStage.GetFlattenedZPosition(ItemDropPointTrans.transform.position, RunnerStage.MainRouteForward);
                RunnerStage.SpawnPooledItem(ItemRef.ItemType, null, pos, Quaternion.identity, Vector3.zero, FindScreenType.On, false, ItemMovementType.Static, 0);
            }
        }

        // These objects switch to the Default layer on every death, including deaths from parent
        // destruction.
        if (LayerToZeroArray != null)
        {
            foreach (GameObject g in LayerToZeroArray)
            {
                g.layer = Constants.Layers.Default;
            }
        }

        EnableChargeUp(false);

        if (!DeactivateDestruction)//If totally destroyed no need to do visual changes
        {
            switch (DeathType)
            {
                case BodyPartDeathType.HideAll:
                    // HideAll hides the whole part through IsVisible; DeathType values other than
                    // HideAll and HideArray leave the visuals as they are.
                    IsVisible = false;
                    break;

                case BodyPartDeathType.HideArray:
                    if (HideArray != null)
                    {
                        foreach (Renderer r in HideArray)
                        {
                            r.enabled = false;
                        }
                    }

                    if (ShowDestroyedMeshArray != null)
                    {
                        foreach (Renderer r in ShowDestroyedMeshArray)
                        {
                            // Destroyed-mesh objects may start inactive, so they are activated as
                            // well as having their renderer enabled.
                            if (!r.gameObject.activeSelf)
                            {
                                r.gameObject.SetActive(true);
                            }
                            r.enabled = true;
                        }
                    }
                    break;
            }

            // Explosion pieces and pooled particles are also skipped when DeactivateDestruction is
            // set.
            if (ExplodingPartManager)
            {
                ExplodingPartManager.Explode(RunnerStage, ExplodingPartCentre.transform.position, damageData, true);
            }

            if (PooledExplosionPTFX != null)
            {
                RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, GorePoint, Quaternion.identity);
            }
        }
    }
    #endregion
    public void StopDeathPTFX()
    {
        DestroyedPTFX.Stop();
    }

    public void Remove()
    {
        if (DestroyedPTFX != null)
        {
            DestroyedPTFX.Stop();
            // Detached before the body part is destroyed, so the particles outlive it until their
            // own timed destroy 2.5 s later.
            DestroyedPTFX.transform.SetParent(null);
            Destroy(DestroyedPTFX.gameObject, 2.5f);//2.5 is destruction particle duration
        }

        UnregisterEnemy();

        Destroy(gameObject);
    }
}

/// <summary>
/// Two-barrel turret: it charges both effects, aims with two laser sights, then fires a rail shot
/// from each barrel.
/// </summary>
public class MegashipCannon : SingleAxisTurretBodyPart
{
    [SerializeField] private Transform Turret2;
    [SerializeField] private ChargeUpFX ChargeUp2;
    [SerializeField] private LightControl MainLight;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (ChargeUp2 != null)
        {
            ChargeUp2.BaseInitiate(runnerStage);
        }
    }

    /// <summary>
    /// Replaces the base version so both effects play; as in the base, nothing starts unless the
    /// part is in active view.
    /// </summary>
    public override void StartChargeUp()
    {
        if (InActiveView)
        {
            ChargeUp.Play();
            ChargeUp2.Play();
            StartCoroutine(RoutineChargeUp());
        }
    }

    protected override IEnumerator RoutineChargeUp()
    {
        // Either pooled sight may come back null, which is why every use below checks each entry.
        LaserBeam[] aimingLaserArray = new LaserBeam[]
        {
            RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret, 1f, true, false, 0),
            RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret2, 1f, true, false, 0)
        };

        float counter = 0;
        int attackState = 0;//  a burst is 2 

        // This wait and the state-0 wait of another ChargeUpDurationHalf add up to the full charge
        // time; with the default 0.6 s that is 0.3 s + 0.3 s.
        yield return new WaitForSeconds(ChargeUpDurationHalf);

        if (IsAlive)
        {
            // AimState 1 freezes the aim tracking in UpdateNonFixed and the base rotation while
            // the burst runs.
            AimState = 1;

            while (attackState < 2f && IsAlive)
            {
                // Timers advance only while the stage can update, so a pause stalls the burst
                // without skipping a step.
                if (Stage.CanUpdate)
                {
                    counter += Time.deltaTime;

                    switch (attackState)
                    {
                        case 0:
                            if (counter >= ChargeUpDurationHalf)
                            {
                                ChargeUp.Stop();
                                ChargeUp2.Stop();

                                foreach (LaserBeam laserBeam in aimingLaserArray)
                                {
                                    if (laserBeam != null)
                                    {
                                        laserBeam.Stop();
                                    }
                                }

                                RunnerStage.FirePooledLaserBeam(PooledProjectileType.MegashipRailShot, Turret, 1f, true, false, 0);
                                RunnerStage.FirePooledLaserBeam(PooledProjectileType.MegashipRailShot, Turret2, 1f, false, false, 0);

                                counter = 0;
                                attackState++;
                            }
                            break;

                        case 1://Rest time
                            if (counter >= AfterFireRestDuration)
                            {
                                // The rest period ends with AimState back at 0, so tracking
                                // resumes.
                                AimState = 0;

                                counter = 0;
                                attackState++;
                            }
                            break;
                    }
                }
                yield return null;
            }
        }

        // Reached after the burst finishes or once the cannon dies mid-burst, so both effects and
        // any remaining sights are shut down in either case.
        ChargeUp.Stop();
        ChargeUp2.Stop();

        foreach (LaserBeam laserBeam in aimingLaserArray)
        {
            if (laserBeam != null)
            {
                laserBeam.StopAndDisconnect();
            }
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // After death the first hit collider is moved to the Terrain layer.
        HitColliders[0].Collider.gameObject.layer = Constants.Layers.Terrain;
        MainLight.FadeOutLight(0.35f);//Duration is irrelevant
        MeshFX.Shaker.Shake(0.1f, 0.3f);
    }
}
