/*
 * Runs a flying guard that surrounds itself with three orbiting bots, charges a lightning ball
 * faster the more bots remain, and fires it at the target once it has line of sight. A special
 * spawn flies it in from 20 units out and spawns the bots halfway; other spawns create them at
 * once. Bots are tracked in PriestBotList, and each bot's EntityUnregisteredFunction points at
 * PriestBotDestroyed, which drops it from the list. On death the remaining bots are killed one at
 * a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MechPriest : VGuard
{
    [SerializeField] DynamicBone[] DynamicBoneArray;
    [SerializeField] Transform ChargeUpBallLightningTrans;
    const float AimAngleLimit = 35f;

    protected override float TargetDistanceMinX
    {
        get
        {
            return 5.5f;
        }
    }

    protected override float TargetDistanceMaxX
    {
        get
        {
            return 8f;
        }
    }

    protected override bool FreezeFalls
    {
        get
        {
            return false;
        }
    }

    List<PriestBot> PriestBotList { get; set; }

    [SerializeField] SoundData FlyThroughFlamesSound;
    [SerializeField] SoundData[] FireSoundArray;

    protected override float EntranceSoundChance { get { return 1f; } }

    public float OrbitAngle { get; set; }
    public float OrbitDistance { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        ChargeUpBallLightningTrans.gameObject.SetActive(false);

        OrbitAngle = Random.Range(0f, 360f);

        PriestBotList = new List<PriestBot>();

        // Dynamic bones stay off until the guard is restored from the pool; UnregisterPooled turns
        // them off again.
        EnableDynamicBones(false);
    }

    void EnableDynamicBones(bool com)
    {
        foreach (DynamicBone d in DynamicBoneArray)
        {
            d.enabled = com;
        }
    }

    public override void RestoreFromPool()
    {
        base.RestoreFromPool();
        EnableDynamicBones(true);
    }

    protected override void BeginEntryActions()
    {
        // Special spawns skip the base entry actions because RoutineSpecialFlyIn moves the guard
        // itself and calls StartFlight when it arrives.
        if (EnemyToken.SpawnType != SpawnType.Special)
        {
            base.BeginEntryActions();
        }
    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        if (spawnType == SpawnType.Special)
        {
            // Special entrance
            FFM.EnableTerrainCollider(false);
            // Terrain collision stays off during the fly-in and is re-enabled only if the guard
            // survives it.
            SetRBMovementMode(false);
            PlayEntranceSound(0.5f);
            StartCoroutine(RoutineSpecialFlyIn());
        }
        else
        {
            if (spawnType == SpawnType.FlyIn)
            {
                SoundPlayer.PlaySound(FlyThroughFlamesSound);
            }

            SpawnBots();
        }
    }

    IEnumerator RoutineSpecialFlyIn()
    {
        float dist = 20f;

        // Interpolation is off while the body is placed at the start point, so the jump is not
        // smoothed from the previous position.
        RB.interpolation = RigidbodyInterpolation.None;

        Vector3 startPos = EnemyToken.transform.position + Barricade.transform.forward * dist;

        Position3D = startPos;
        transform.position = startPos;

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        int initialFacingDir = FacingDir;

        // Make him hold for a moment
        TurnModule.Turn(0, 0f, 0f, false, false);
        yield return new WaitForSeconds(0.1f);

        IsVisible = true;
        bool hasTurned = false;

        float timer = 0f;
        // Moves from the start point to the token over 2 seconds with EaseOutQuad easing; timer
        // only advances while CanUpdate, so pauses lengthen the trip.
        float duration = 2f;
        while (IsAlive && timer < 1f)
        {
            if (CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float gradient = Calculations.GetEaseValue(timer, EaseType.EaseOutQuad);
                Position3D = Vector3.Lerp(startPos, EnemyToken.transform.position, gradient);

                // Runs once at the halfway point of the timer, about 1 s in: bots spawn and the
                // guard turns back to the facing it had before the fly-in.
                if (hasTurned == false && timer >= 0.5f)
                {
                    hasTurned = true;
                    SpawnBots();
                    TurnModule.Turn(initialFacingDir, 0.9f, 0f, true, false);
                }

                RB.MovePosition(Position3D);
            }
            
            yield return RunnerStage.YieldFixedUpdate;
        }

        if (IsAlive)
        {
            FFM.EnableTerrainCollider(true);
            StartFlight(VGuardEntryMode.Normal);
        }
    }

    protected override void StartAerialActions(bool firstTime)
    {
        base.StartAerialActions(firstTime);

        // The bot firing loop starts only on the first aerial actions; later calls from
        // AE_AttackFinished pass false, so no second loop is started.
        if (firstTime)
        {
            StartCoroutine(RoutineBotsAttack());
        }
    }

    public override void UpdateLate()
    {
    }

    public override void UpdateFixed()
    {
        base.UpdateFixed();

        // The orbit advances 80 degrees per second and wraps at 360; e.g. 359 + 80 × 0.02 = 360.6
        // becomes 0.6.
        OrbitAngle += 80f * Time.deltaTime;
        if (OrbitAngle >= 360f)
        {
            OrbitAngle -= 360f;
        }
    }

    void SpawnBots()
    {
        // Resetting to 0 lets RoutineExpandBots grow the ring from the guard's centre out to 1.5
        // over 0.8 s.
        OrbitDistance = 0f;
        StartCoroutine(RoutineExpandBots());

        // Bots are spaced 120 degrees apart (0, 120, 240); a null spawn is skipped, so the list
        // can hold fewer than three.
        for (int i = 0; i < 3; i++)
        {
            EnemyControl spawnedEnemy = RunnerStage.SpawnEnemy(PooledEnemyType.PriestBot, null);
            if (spawnedEnemy != null)
            {
                PriestBot priestBot = spawnedEnemy.GetComponent<PriestBot>();

                priestBot.EntityUnregisteredFunction = PriestBotDestroyed;

                priestBot.PriestBotSetup(this, i * 120f);

                PriestBotList.Add(priestBot);
            }
        }
    }

    IEnumerator RoutineExpandBots()
    {
        float timer = 0f;
        float duration = 0.8f;
        float targetDistance = 1.5f;

        while (timer < 1f && IsAlive)
        {
            if (CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float gradient = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                OrbitDistance = (gradient * targetDistance);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    IEnumerator RoutineBotsAttack()
    {
        float timer = 0f;
        float shotInterval = 1f;

        // botCurrent is incremented before use, so with three bots the order is index 1, 2, 0, 1
        // and so on; it resets whenever it reaches the count, which keeps it valid after bots are
        // removed.
        int botCurrent = 0;
        while (IsAlive)
        {
            if (CanUpdate)
            {
                timer += Time.deltaTime;
                // One bot fires per second of updatable time; with an empty list the timer still
                // resets, so no shots build up.
                if (timer >= shotInterval)
                {
                    if (PriestBotList.Count > 0)
                    {
                        botCurrent++;
                        if (botCurrent >= PriestBotList.Count)
                        {
                            botCurrent = 0;
                        }

                        PriestBotList[botCurrent].Fire();
                    }

                    timer = 0f;
                }
            }

            yield return null;
        }
    }

    protected override IEnumerator RoutineAerialFire(bool firstTime)
    {
        float fireDelay = Random.Range(AerialFireIntervalMin, AerialFireIntervalMax);

        // On the first cycle the timer starts at 70% of the delay, so the first charge begins
        // after 30% of it; e.g. a 2 s delay gives 0.6 s.
        float startOffset = fireDelay * 0.7f;
        float timer = 0f;
        if (firstTime)
        {
            timer = startOffset;
        }

        bool isReadyToFire = false;

        while (IsAlive && !isReadyToFire)
        {
            if (CanUpdate)
            {
                timer += Time.deltaTime;
                if (timer >= fireDelay)
                {
                    isReadyToFire = true;
                    StartChargeUp();
                }
            }

            yield return null;
        }
    }

    protected override void StartChargeUp()
    {
        StartCoroutine(RoutineChargeUp());
    }

    IEnumerator RoutineChargeUp()
    {
        float chargeUpTime = 0f;
        float chargeUpBase = 0.2f;
        // Charge rate per second is chargeUpBase plus RotDuration for each surviving bot, so
        // losing bots slows the charge; with no bots it takes 1 / 0.2 = 5 s of updatable time.
        float chargePerPriestBot = RotDuration;

        float chargeBallScaleMin = 0.15f;
        float chargeBallScaleMax = 1f;
        float chargeBallSpinSpeed = 2000f;

        float lineOfSightDistance = 16f;

        ChargeUpBallLightningTrans.gameObject.SetActive(true);
        ChargeUpBallLightningTrans.transform.localScale = new Vector3(chargeBallScaleMin, chargeBallScaleMin, chargeBallScaleMin);
        foreach (PriestBot p in PriestBotList)
        {
            p.ActivateChargerLightning(true);
        }

        while (IsAlive && chargeUpTime < 1f)
        {
            if (CanUpdate)
            {
                float multiplier = chargeUpBase + (PriestBotList.Count * chargePerPriestBot);
                chargeUpTime = Mathf.MoveTowards(chargeUpTime, 1f, Time.deltaTime * multiplier);
                // The eased value of a 0.15-to-1 lerp sets the ball's scale, so it grows from the
                // minimum to full size as the charge completes.
                float gradient = Calculations.GetEaseValue(Mathf.Lerp(chargeBallScaleMin, chargeBallScaleMax, chargeUpTime), EaseType.EaseOutSine);

                ChargeUpBallLightningTrans.transform.localScale = new Vector3(gradient, gradient, gradient);
                ChargeUpBallLightningTrans.transform.Rotate(Vector3.forward, chargeBallSpinSpeed * Time.deltaTime, Space.Self);
            }

            yield return null;
        }

        // Marked as attacking before the wait below, which lasts while the guard is alive and
        // either lacks line of sight within 16 units or is still turning.
        AttackStatus = VGuardAttackStatus.Attacking;

        // Wait until it has line of sight
        while (IsAlive && !EnemyControl.HasLineOfSightToTarget(CentralPoint, lineOfSightDistance) || (IsAlive && TurnModule.IsTurning))
        {
            yield return null;
        }

        if (IsAlive)
        {
            // Fire
            foreach (PriestBot p in PriestBotList)
            {
                p.ActivateChargerLightning(false);
            }

            // Play sound
            int rand = Random.Range(0, FireSoundArray.Length);
            SoundPlayer.PlaySound(FireSoundArray[rand], CentralPoint);

            PlayAnimForced(Constants.AnimationStates.AerialAttack, 0f);
        }
        else
        {
            // If the guard died while charging, the ball is hidden here, since AE_AttackHit does
            // nothing once the guard is dead.
            ChargeUpBallLightningTrans.gameObject.SetActive(false);
        }
    }

    public override void AE_AttackHit(int i)
    {
        if (IsAlive)
        {
            ChargeUpBallLightningTrans.gameObject.SetActive(false);

            Vector3 turretPointFlat = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
            // The direction to the target is clamped to ±35 degrees, turned into an angle offset
            // by 270, rotated about the x axis and then by GroundRotation to give the 3D firing
            // direction.
            Vector2 targetPos = EnemyControl.DirToTargetWithAngleLimit(AxisPosition, EnemyControl.TargetAxisPosition, AimAngleLimit, -AimAngleLimit);
            float targetAngle = (270f + Calculations.GetAngle(targetPos));
            int facingDir = FacingDir;
            Vector3 dir = GroundRotation * Quaternion.AngleAxis(targetAngle, Vector3.right) * Vector3.forward;

            RunnerStage.FirePooledProjectile(PooledProjectileType.HolyBallLightning, turretPointFlat, dir, PersonalForward, Turret, AttackerType.Enemy, 0f);
        }
    }

    public override void AE_AttackFinished(int i)
    {
        if (IsAlive)
        {
            AttackStatus = VGuardAttackStatus.NotAttacking;
            PlayAnim(Constants.AnimationStates.Fly, 0.2f);
            StartAerialActions(false);
        }
    }

    protected override void UpdateRotAngle(float multiplier)
    {
        // Don't rotate, let transition state control it
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        ChargeUpBallLightningTrans.gameObject.SetActive(false);

        // Bots are killed one every 0.14 s of updatable time, always taking the first entry.
        if (PriestBotList.Count > 0)
        {
            StartCoroutine(RoutineDestroyBots());
        }
    }

    IEnumerator RoutineDestroyBots()
    {
        // Destroy Bots one by one
        float timer = 0f;
        float interval = 0.14f;

        while (PriestBotList.Count > 0)
        {
            if (CanUpdate)
            {
                timer += Time.deltaTime;
                if (timer >= interval)
                {
                    PriestBotList[0].Kill();
                    timer = 0f;
                }
            }

            yield return null;
        }
    }

    void PriestBotDestroyed(Entity priestBotEntity)
    {
        PriestBot priestBot = priestBotEntity.GetComponent<PriestBot>();

        if (priestBot)
        {
            if (PriestBotList.Contains(priestBot))
            {
                PriestBotList.Remove(priestBot);
            }
        }
    }

    protected override void HideForPooledDeath()
    {
        MeshFX.MeshList[1].Renderer.enabled = false;
        _IsVisible = false;
    }

    protected override void SetVisibility(bool isVisible)
    {
        base.SetVisibility(isVisible);
    }

    public override void RemoveInstantly()
    {
        // Like RoutineDestroyBots, this loop relies on each bot's removal reaching
        // PriestBotDestroyed to shrink the list.
        while (PriestBotList.Count > 0)
        {
            PriestBotList[0].RemoveInstantly();
        }

        base.RemoveInstantly();
    }

    protected override void UnregisterPooled()
    {
        base.UnregisterPooled();
        EnableDynamicBones(false);
    }
}
