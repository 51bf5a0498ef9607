/*
 * Runs a stationary turret boss. FrostFleaBattle spawns it and calls FrostFleaSetup, which places
 * it, sizes its shot cap by difficulty and starts a per-frame coroutine that cycles aiming,
 * charging and a three-shot volley. Each fired projectile goes into ProjectileList and gets
 * ProjectileDestroyed as its unregister callback, which takes it back out, so the list count gates
 * new volleys. On death it tells the battle to drop the barrier and kills the projectiles still
 * listed. A death coroutine then explodes the body, drops a reward, calls BattleOver, and destroys
 * the projectile pool and itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrostFlea : Character
{
    [SerializeField]
    private ChargeUpFX ChargeUp;
    [SerializeField]
    private PooledPTFX FirePTFX;
    [SerializeField]
    private PooledPTFX PreExplodePTFX;
    [SerializeField]
    private ProjectilePool ProjectilePool;
    [SerializeField]
    private SoundData FireSound;
    [SerializeField]
    private SoundData AppearSound;
    [SerializeField]
    private CircularMotionModule CircularMotionModule;

    private FrostFleaBattle FrostFleaBattle { get; set; }
    private Vector3 SpawnPoint { get; set; }

    /// <summary>
    /// Holds projectiles fired and not yet unregistered. Its count, not the number of volleys, is
    /// what gets compared with ShotLimit.
    /// </summary>
    private List<Entity> ProjectileList { get; set; }
    private float Angle { get; set; } // Turret swivel
    private float TargetAngle { get; set; } // Turret swivel
    private const float AngleLimit = 35;
    /// <summary>
    /// Velocity state that Mathf.SmoothDampAngle carries between frames in UpdateRotation.
    /// </summary>
    private float AngleVel;

    private bool CanLookAtPlayer { get; set; }

    /// <summary>
    /// Cap on live tracked projectiles. A volley adds up to three, so Easy's 5 allows a second
    /// volley (3 &lt; 5) but not a third (6 is not below 5).
    /// </summary>
    private int ShotLimit { get; set; }

    protected override bool AutomaticallyUpdateAxisPosition
    {
        get { return false; }
    }

    public void FrostFleaSetup(FrostFleaBattle frostFleaBattle, Vector3 spawnPoint)
    {
        FrostFleaBattle = frostFleaBattle;
        SpawnPoint = spawnPoint;

        CanLookAtPlayer = true;

        // Interpolation is off while the body is teleported and turned, then turned back on, so
        // the rigidbody does not blend from its old pose.
        RB.interpolation = RigidbodyInterpolation.None;

        transform.position = spawnPoint;
        FacingDir = -1;

        ChargeUp.BaseInitiate(RunnerStage);

        PersonalUp = MainRouteUp;
        PersonalForward = MainRouteForward;

        AxisPosition = RunnerStage.GetAxisPos(spawnPoint, PersonalUp, PersonalRight);
        Rotation = Quaternion.LookRotation(-PersonalRight);
        transform.rotation = Rotation;

        ProjectileList = new List<Entity>();
        ProjectilePool.Initiate(RunnerStage, false);

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        AddBossBar(BossType.FrostFlea, false);

        // A difficulty value outside these three cases leaves ShotLimit at zero, and then the
        // count check never lets a volley start.
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                ShotLimit = 5;
                break;
            case DifficultyType.Normal:
                ShotLimit = 7;
                break;
            case DifficultyType.Hard:
                ShotLimit = 9;
                break;
        }

        StartCoroutine(RoutinePlayEntranceSound());
        StartCoroutine(RoutineAINonFixed());
    }

    /// <summary>
    /// Delays the appear sound by 0.9 s and skips it if the flea has died meanwhile.
    /// </summary>
    IEnumerator RoutinePlayEntranceSound()
    {
        yield return new WaitForSeconds(0.9f);

        if (IsAlive)
        {
            SoundPlayer.PlaySound(AppearSound);
        }
    }

	/// <summary>
	/// Advanced once per updatable frame. State 0 waits out shotInterval, state 1 charges for 0.65
	/// s and then fires, and state 2 holds aim for 0.3 s. The loop runs until death and then stops
	/// the charge effect.
	/// </summary>
	IEnumerator RoutineAINonFixed()
    {
        int state = 0;
        float timer = 0;
        float[] shotAngleArray = new float[] { 0, 20, -20 };
        float shotInterval = 3.5f;

        // Starting at 2 of 3.5 makes the first volley come due 1.5 s after setup rather than after
        // a full interval.
        timer = shotInterval - 1.5f;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                UpdateRotation();

                switch (state)
                {
                    case 0:
                        if (timer >= shotInterval)
                        {
                            // Tracking stops even when the cap has been reached, so the turret
                            // stays still until a later volley gets through and state 2 ends.
                            CanLookAtPlayer = false;
                            if (ProjectileList.Count < ShotLimit)
                            {
                                ChargeUp.Play();
                                SoundPlayer.PlaySound(FireSound);

                                timer = 0;
                                state++;
                            }
                            else
                            {
                                // At the cap the timer is set to 1.5, so the check repeats 2 s
                                // later instead of waiting a whole interval.
                                timer = shotInterval - 2;
                            }
                        }
                        break;
                    case 1:
                        if (timer >= 0.65f)
                        {
                            ChargeUp.Stop();
                            FirePTFX.Go(RunnerStage, true);

                            // Shots leave along the turret's current forward, flattened by
                            // GetFlattenedZDir, and each is rotated about PersonalForward by 0,
                            // +20 and -20 degrees.
                            Vector3 dirFlattened = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);
                            for (int i = 0; i < shotAngleArray.Length; i++)
                            {
                                Vector3 shootDir = Quaternion.AngleAxis(shotAngleArray[i], PersonalForward) * dirFlattened;
                                var projectile = ProjectilePool.PullProjectile();
                                // When the pool returns null, that shot is skipped and nothing is
                                // added to the list.
                                if (projectile != null)
                                {
                                    ProjectileList.Add(projectile);
                                    // This callback is what removes the projectile from
                                    // ProjectileList, which frees room under ShotLimit.
                                    projectile.EntityUnregisteredFunction = new EntityFunction(ProjectileDestroyed);
                                    projectile.Fire(TurretPoint, shootDir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed, true, 1);
                                }
                            }

                            timer = 0;
                            state++;
                        }
                        break;
                    case 2:
                        if (timer >= 0.3f)
                        {
                            CanLookAtPlayer = true;
                            timer = 0;
                            state = 0;
                        }
                        break;
                }
            }

            yield return null;
        }

        ChargeUp.Stop();
    }


    public override void UpdateRotation()
    {
        if (CanLookAtPlayer)
        {
            Vector3 targetPosition = EnemyControl.TargetAxisPosition;
            Vector2 newDir = EnemyControl.DirToTargetWithAngleLimit(AxisPosition, targetPosition, AngleLimit, -AngleLimit);
            // AngleLimit clamps the aim direction to ±35 degrees before it is turned into a pitch
            // measured from 270.
            TargetAngle = 270 - Calculations.GetAngle(newDir);
        }

        // Smoothing runs every frame even while tracking is off, so the turret eases toward the
        // last TargetAngle with a 0.7 s smooth time.
        Angle = Mathf.SmoothDampAngle(Angle, TargetAngle, ref AngleVel, 0.7f);
        SwivelTrans.transform.localEulerAngles = new Vector3(Angle, 0, 0);
    }

    void ProjectileDestroyed(Entity projectile)
    {
        if (ProjectileList.Contains(projectile))
        {
            ProjectileList.Remove(projectile);
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        // Called before the base death action so the battle's barrier switches off first.
        FrostFleaBattle.FrostFleaKilled();
        base.RunDeathAction(damageData);

        StartCoroutine(RoutineDeath());
        SoundPlayer.PlaySound(DeathSound);

        CanLookAtPlayer = false;
        RunnerStage.CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);

        // The loop relies on each Kill reaching ProjectileDestroyed through the callback set at
        // fire time, since only that removal shortens the list.
        while (ProjectileList.Count > 0)
        {
            ProjectileList[0].Kill(new DamageData());
        }
    }

    /// <summary>
    /// Shows 0.5 s of pre-explode particles and then 1.5 s of damage flash. It then explodes, hides
    /// the first two meshes and places a reward at the spawn point. It waits out the item pickup
    /// plus one more second, calls BattleOver to open the gates, and destroys the pool and the flea
    /// 2 s later.
    /// </summary>
    IEnumerator RoutineDeath()
    {
        PreExplodePTFX.Go(RunnerStage, true);
        yield return new WaitForSeconds(0.5f);

        MeshFX.DamageFlash();
        yield return new WaitForSeconds(1.5f);

        PreExplodePTFX.Stop();
        Explode();

        DamageData damageData = new DamageData(this, HitColliders[0], -MainRouteRight);
        ExplodeParts(damageData);
        MeshFX.StopDamageFlash();

        RunnerStage.DramaticSlowDown(0.85f);

        MeshFX.MeshList[0].Renderer.enabled = false;
        MeshFX.MeshList[1].Renderer.enabled = false;

        // The ice axe drops only if it is not yet owned. Otherwise BloodOfValfaris appears only
        // when NewGameCurrent is above zero, and only the ice axe branch sets ItemIsFloating here.
        if (!RunnerStage.CurrentGameData.MeleeWeapons[MeleeType.IceAxe].Owned)
        {
            BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
            RunnerStage.SpawnWeaponItem(MeleeType.IceAxe, SpawnPoint, Vector3.zero, 0, WeaponDropMovementMode.Static, BossItemCollected);
        }
        else if (CurrentGameData.NewGameCurrent > 0)
        {
            RunnerStage.SpawnPooledItem(PooledItemType.BloodOfValfaris, null, SpawnPoint, MainRouteData.Rotation, Vector3.zero,
                FindScreenType.Off, false, ItemMovementType.Static, 0);
        }

        yield return new WaitForSeconds(0.75f);
        // Holds the sequence while the dropped weapon is still floating, until
        // BossWeaponCollectState changes.
        while (BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1);
        FrostFleaBattle.BattleOver();

        yield return new WaitForSeconds(2);
        Destroy(ProjectilePool.gameObject);
        Destroy(gameObject);
    }
}
