/*
 * A boss that drifts in a small circle around its spawn point and repeatedly fills three
 * concentric orbit rings with drones, spins them, then launches them. Spawn enables colliders,
 * creates the sound loopers and lists and starts the drift, and StartAI must come after it because
 * it fills those lists and starts the drone cycle. On death, launched drones are killed, ring
 * drones are destroyed, and a timed sequence explodes the core. Outside boss rush it drops items
 * and fires a death trigger; in boss rush it resumes route movement. The tunnel-explosion section
 * is driven from outside through the ET_ methods and StopSpawningBiters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerCore : Character
{
    [SerializeField] SoundData SpawnSound = null;
    [SerializeField] SoundData LaunchDronesSound = null;
    [SerializeField] SoundData DroneLoopSound = null;
    [SerializeField] ParticleSystem HeavyDamagePTFX = null;
    [SerializeField] PooledPTFX PreExplodePTFX = null;
    [SerializeField] LightningGenerator CoreLightningGenerator = null;
    [SerializeField] Transform OrbitCentre = null;
    [SerializeField] FlickeringLight CorePTFX = null;
    [SerializeField] HangingPipeManager HangingPipeManager = null;
    [SerializeField] EventTrigger DeathTrigger = null;
    [SerializeField] TextTrigger WeaponPickedUpTextTrigger = null;
    [SerializeField] ParticleSystem BloodDripPTFX = null;

    [SerializeField] Rigidbody TunnelExplosionRB = null;
    [SerializeField] AlarmSystem AlarmSystem = null;
    [SerializeField] FlickeringLight TunnelExplosionPTFX = null;
    [SerializeField] DamageCollider TunnelExplosionCollider = null;
    [SerializeField] GameObject BiterObj = null;
    [SerializeField] ParticleSystem RespawnPTFX = null;
    [SerializeField] FlickeringLight TunnelExplosionEnd = null;
    [SerializeField] SoundData CoreElectricSound = null;
    [SerializeField] SoundData IntenseFireSound = null;
    [SerializeField] SoundData TunnelExplodeSound = null;

    /// <summary>
    /// Named shakes can be stopped one at a time: ShakeId_1 starts late in RoutineDeath and stops
    /// when the tunnel explosion begins, which starts ShakeId_2; ET_TunnelExplodeFinish stops that
    /// one.
    /// </summary>
    const string ShakeId_1 = "CORE_1";
    const string ShakeId_2 = "CORE_2";

    /// <summary>
    /// Created in Spawn and filled by StartAI with three rings; the order of the rings matters
    /// because RoutineSpawnDrones picks each ring's speed by its index.
    /// </summary>
    List<OrbitRing> OrbitRingList { get; set; }
    /// <summary>
    /// Drones already launched and still registered; each removes itself through
    /// LooseOrbiterDestroyed, and any left are killed in RunDeathAction.
    /// </summary>
    List<Entity> LooseOrbiterList { get; set; }
    protected override bool AddsToKillCount { get { return true; } }

    /// <summary>
    /// Seconds the rings hold at full speed before slowing down; set by SetPhase.
    /// </summary>
    float SpinDuration { get; set; }
    bool IsSpawningBiters { get; set; }
    bool TunnelIsExploding { get; set; }
    SoundLooper DroneSoundLooper { get; set; }
    SoundLooper CoreElectricSoundLooper { get; set; }

    #region Startup

    /// <summary>
    /// Colliders are disabled here and enabled in Spawn, so the core cannot be hit before it
    /// spawns.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        Position3D = transform.position;
        EnableAllColliders(false);
    }

    public override void Spawn(SpawnType spawnType)
    {
        // Phase 0 is applied at once so SpinDuration is set before the drone cycle first reads it.
        AddPhases(0.75f, 0.5f, 0.25f);
        SetPhase(0);

        EnableAllColliders(true);

        SoundPlayer.MusicController.FadeOutMusic(3.5f);

        CoreElectricSoundLooper = RunnerStage.CreateSoundLooper(CoreElectricSound, transform, true, true);

        // The drone loop uses a manual distance volume so RoutineSpawnDrones can scale its volume
        // by how many drones are orbiting.
        DroneSoundLooper = RunnerStage.CreateSoundLooper(DroneLoopSound, transform, false);
        DroneSoundLooper.DistanceVolumeType = DistanceVolumeType.ManualDistanceVolumeValue;

        // The drift starts at spawn, before and independent of StartAI.
        StartCoroutine(RoutineCircularMovement());

        OrbitRingList = new List<OrbitRing>();
        LooseOrbiterList = new List<Entity>();
        BloodDripPTFX.Play();

        HangingPipeManager.SetupHangingPipes();

        IsVisible = true;

        // In boss rush the drone pool is added here and removed at the end of RoutineDeath;
        // RefreshOrbitersForRing looks up this pool by type.
        if (RunnerStage.IsBossRush)
        {
            RunnerStage.ObjectPool.AddEnemyPool(PooledEnemyType.DroneBasic, false);
        }
    }

    #endregion

    #region AI Control

    public void StartAI()
    {
        StartCoroutine(RoutineStartUpDelay());
    }

    /// <summary>
    /// HP is reset to full one second after StartAI, just before the boss bar appears.
    /// </summary>
    IEnumerator RoutineStartUpDelay()
    {
        yield return new WaitForSeconds(1f);

        SoundPlayer.MusicController.PlayMiniBossMusic();

        HP = HPMax;
        AddBossBar(BossType.PowerCore);

        RunnerStage.ActivateXylasRage(true);

        // For any difficulty value not listed below, the array stays as three zeros, giving rings
        // with no slots.
        int[] orbiterTotalArray = new int[3];

        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                orbiterTotalArray = new int[] { 6, 8, 10 };
                break;
            case DifficultyType.Normal:
            case DifficultyType.Hard:
                orbiterTotalArray = new int[] { 8, 10, 12 };
                break;
        }

        // If the core died during the one-second delay, no rings are built and the drone cycle
        // never starts.
        if (IsAlive)
        {
            // All three rings face along the route and share OrbitCentre, with radii 3.5, 5.0 and
            // 6.5; on Normal they hold 8, 10 and 12 drones.
            var routeRotation = Quaternion.LookRotation(MainRouteForward);
            var orbitRingOne = gameObject.AddComponent<OrbitRing>();
            orbitRingOne.Initiate(OrbitCentre, 3.5f, orbiterTotalArray[0], 300f, routeRotation, false, 0, 1.5f, EaseType.EaseOutSine);

            var orbitRingTwo = gameObject.AddComponent<OrbitRing>();
            orbitRingTwo.Initiate(OrbitCentre, 5.0f, orbiterTotalArray[1], -180f, routeRotation, false, 0, 1.5f, EaseType.EaseOutSine);

            var orbitRingThree = gameObject.AddComponent<OrbitRing>();
            orbitRingThree.Initiate(OrbitCentre, 6.5f, orbiterTotalArray[2], 60f, routeRotation, false, 0, 1.5f, EaseType.EaseOutSine);

            OrbitRingList.AddMultiple(orbitRingOne, orbitRingTwo, orbitRingThree);

            StartCoroutine(RoutineSpawnDrones());
        }
    }

    void RefreshAllOrbiters()
    {
        foreach (var orbitRing in OrbitRingList)
        {
            RefreshOrbitersForRing(orbitRing);
        }
    }

    /// <summary>
    /// Fills each free slot with a drone pulled from the pool, or spawns a new one from the pool's
    /// prefab when the pull returns null, then places it at the core's CentralPoint before
    /// attaching it to the slot.
    /// </summary>
    void RefreshOrbitersForRing(OrbitRing orbitRing)
    {
        var droneEnemyPool = RunnerStage.EnemyPoolDictionary[PooledEnemyType.DroneBasic];

        // Volume is reset to full and faded in on every refill because the hold step fades it out.
        DroneSoundLooper.ManualDistanceVolume = 1f;
        DroneSoundLooper.FadeIn(0.2f);

        foreach (var orbitEntry in orbitRing.OrbitEntryList)
        {
            if (orbitEntry.IsFree)
            {
                EnemyControl droneEnemyControl = droneEnemyPool.PullEnemy(false, null);

                DroneBase droneBase = null;
                if (droneEnemyControl != null)
                {
                    droneBase = droneEnemyControl.GetComponent<DroneBase>();
                }
                else
                {
                    droneBase = RunnerStage.SpawnEnemy(droneEnemyPool.EnemyObj).GetComponent<DroneBase>();
                }

                // Each drone's BloodMetalValueCurrent is set to zero before it joins the ring.
                droneBase.BloodMetalValueCurrent = 0;

                droneBase.SetPosition3D(CentralPoint);
                orbitEntry.AddOrbiter(droneBase, MainRouteUp, MainRouteRight, MainRouteForward);
            }
        }
    }

    /// <summary>
    /// Drifts the core in a circle in the route's right/up plane around the position fixed in
    /// Initiate. The radius grows from 0 to 0.5 at 0.35 units per second, taking about 1.43 s, and
    /// the angle moves 100 degrees per second, one lap every 3.6 s. After death the radius target
    /// drops to 0 so the core eases back onto basePos; the loop itself keeps running.
    /// </summary>
    IEnumerator RoutineCircularMovement()
    {
        bool circling = true;

        Vector3 basePos = Position3D;
        Vector3 targetPos = MainRouteForward;

        float radius = 0f;
        float radiusTarget = 0.5f;
        float radiusAcc = 0.35f;

        float angle = 0f;
        float rotSpeed = 100f;

        var elipse = new Vector2(1, 1);

        while (circling)
        {
            if (Stage.CanUpdate)
            {
                angle += (Time.deltaTime * rotSpeed);

                // Wraps the angle so it stays within 0 to 360.
                if (angle >= 360f)
                    angle -= 360f;

                Vector3 slidePos = Calculations.GetPointAroundOval(radius, angle, elipse);

                Position3D = basePos + (MainRouteRight * slidePos.x) + (MainRouteUp * slidePos.y);
                RB.MovePosition(Position3D);

                if (radius != radiusTarget)
                {
                    radius = Mathf.MoveTowards(radius, radiusTarget, Time.deltaTime * radiusAcc);
                }

                if (!IsAlive)
                {
                    radiusTarget = 0f;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Runs the drone cycle as a state machine: speed up 0.5 s, hold SpinDuration, slow down 0.6 s,
    /// launch, delay restartDuration, respawn after 0.5 s, then repeat. It begins in the delay
    /// state with the timer already at 0.5, so on Normal (delay 1.2) the first spawn sound plays
    /// after 0.7 s. Because the timer is not reset when state 3 begins, it already reads about 0.6
    /// when the slowdown finishes, which is past holdDuration, so the launch comes on the next
    /// update. A Normal phase-0 cycle is therefore about 0.5 + 5.4 + 0.6 + 1.2 + 0.5 = 8.2 s.
    /// </summary>
    IEnumerator RoutineSpawnDrones()
    {
        int state = 0;
        float timer = 0f;

        float speedMultiplier = 0f;
        //elected to hard code these because it can be difficult to balance between the shoot in duration with a dynamic spin speed
        float speedUpDuration = 0.5f;               
        float slowDownDuration = 0.6f;
        float holdDuration = 0.3f;
        float respawnDuration = 0.5f;
        float restartDuration = 1f;

        float[] speedArray = new float[] { 120f, -130f, 140f };

        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                restartDuration = 1.6f;
                break;
            case DifficultyType.Normal:
                restartDuration = 1.2f;
                break;
            case DifficultyType.Hard:
                restartDuration = 0.9f;
                break;
        }

        state = 4;
        timer = respawnDuration;
        int orbiterTotal = 0;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                // Uses the drone count from the previous update: 3 drones gives volume 0.6, and 5
                // or more gives full volume.
                if (orbiterTotal >= 5)
                {
                    DroneSoundLooper.ManualDistanceVolume = 1f;
                }
                else
                {
                    DroneSoundLooper.ManualDistanceVolume = orbiterTotal * 0.2f;
                }

                switch (state)
                {
                    case 0: // SPEED UP
                        speedMultiplier = Mathf.MoveTowards(speedMultiplier, 1f, (Time.deltaTime / speedUpDuration));

                        // MoveTowards lands exactly on its target, so this check ends the ramp.
                        if (Mathf.Approximately(speedMultiplier, 1f))
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 1: // HOLD

                        if (timer >= SpinDuration)
                        {
                            DroneSoundLooper.FadeOut(slowDownDuration);
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 2: // SLOW DOWN
                        speedMultiplier = Mathf.MoveTowards(speedMultiplier, 0f, (Time.deltaTime / slowDownDuration));

                        if (Mathf.Approximately(speedMultiplier, 0f))
                        {
                            state++;
                        }
                        break;
                    case 3: // LAUNCH
                        if (timer >= holdDuration)
                        {
                            // The launch sound plays only if drones were orbiting on the previous
                            // update.
                            if (orbiterTotal > 0)
                            { 
                                SoundPlayer.PlaySound(LaunchDronesSound);
                            }

                            LaunchAllOrbiters();
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 4: //DELAY
                        if (timer >= restartDuration)
                        {
                            SoundPlayer.PlaySound(SpawnSound);
                            RespawnPTFX.Play();
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 5: // RESPAWN
                        if (timer >= respawnDuration)
                        {
                            RefreshAllOrbiters();
                            timer = 0f;
                            state = 0;
                        }
                        break;
                }

                // Each ring spins at its speedArray entry times the current multiplier; for
                // example, the second ring halfway through a speed-up turns at -65. speedArray has
                // three entries to match the three rings.
                int newCount = 0;
                orbiterTotal = 0;

                foreach (var orb in OrbitRingList)
                {
                    orb.SetOrbitSpeed(speedArray[newCount] * speedMultiplier);
                    orb.UpdateOrbit();
                    orbiterTotal += orb.SlotsFilledCount;
                    newCount++;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Every occupied slot's drone is launched and moved into LooseOrbiterList, and each ring is
    /// then cleared so the next refill sees all slots free. The removal callback is set on every
    /// loose drone, including ones launched in earlier cycles.
    /// </summary>
    void LaunchAllOrbiters()
    {
        foreach (var orbitRing in OrbitRingList)
        {
            foreach (var orbitEntry in orbitRing.OrbitEntryList)
            {
                if (orbitEntry.Orbiter)
                {
                    orbitEntry.Orbiter.LaunchSelf();

                    LooseOrbiterList.Add(orbitEntry.Orbiter);
                }
            }

            orbitRing.ClearAllOrbitEntries();
        }

        foreach (var looseOrbiter in LooseOrbiterList)
        {
            looseOrbiter.EntityUnregisteredFunction = LooseOrbiterDestroyed;
        }
    }

    /// <summary>
    /// The default formula is overwritten for each of the three listed difficulties; for example,
    /// Hard at phase 3 gives 4.7 - 2.1 = 2.6 s of spin. Phase 3 also starts the heavy-damage
    /// particles.
    /// </summary>
    protected override void SetPhase(int phase)
    {
        SpinDuration = 5.0f - (phase * 1f);

        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                SpinDuration = 6.0f - (phase * 0.7f);
                break;

            case DifficultyType.Normal:
                SpinDuration = 5.4f - (phase * 0.8f);
                break;

            case DifficultyType.Hard:
                SpinDuration = 4.7f - (phase * 0.7f);
                break;
        }

        if (phase == 3)
        {
            HeavyDamagePTFX.Play();
        }
    }

    void LooseOrbiterDestroyed(Entity looseOrbiter)
    {
        LooseOrbiterList.Remove(looseOrbiter);
    }

    #endregion

    #region Death

    /// <summary>
    /// The first hit collider moves to the Terrain layer for the death sequence and returns to
    /// Default in RoutineDeath after 2.8 s.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        HitColliders[0].gameObject.layer = Constants.Layers.Terrain;

        if (LooseOrbiterList.Count > 0)
        {
            //killing loose orbiters causes col to be removed, so this creates a copy of the list so you do not iterate over the list that is being modified (colliders are returning null references)
            foreach (var looseOrbiter in new List<Entity>(LooseOrbiterList))
            {
                // Each loose drone is killed with a hit direction pointing away from the core.
                var dir = Calculations.GetDirBetween2Vectors(CentralPoint, looseOrbiter.CentralPoint);
                looseOrbiter.Kill(new DamageData(looseOrbiter, looseOrbiter.HitColliders[0], dir));
            }
        }

        // Drones still in the rings are destroyed rather than launched.
        foreach (var orbitRing in OrbitRingList)
        {
            orbitRing.DestroyAllOrbiters(0.1f, false);
        }

        DroneSoundLooper.FadeOut(0.2f);
        SoundPlayer.PlaySound(DeathSound);
        PreExplodePTFX.Go(RunnerStage);
        StartCoroutine(RoutineDeath());
    }

    /// <summary>
    /// Flashes after 1.7 s, and in boss rush starts the auto-move to the next node. After another
    /// 1.1 s it explodes the core and breaks the pipes. Outside boss rush it then drops a VigorOrb,
    /// lights the core and, if TherionsFist is not owned, spawns that weapon floating toward the
    /// player with BossItemCollected as its callback.
    /// </summary>
    IEnumerator RoutineDeath()
    {
        yield return new WaitForSeconds(1.7f);

        MeshFX.DamageFlash(0);

        if (RunnerStage.IsBossRush)
        {
            RunnerStage.AutoMoveToNextNode(2f);
        }

        yield return new WaitForSeconds(1.1f);

        HitColliders[0].gameObject.layer = Constants.Layers.Default;
        MeshFX.StopDamageFlash();

        RunnerStage.ActivateXylasRage(false);
        RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, CentralPoint, Quaternion.identity);
        RunnerStage.BossExplode(CentralPoint);

        HangingPipeManager.BreakApart();

        PreExplodePTFX.Stop(0.2f);
        HeavyDamagePTFX.Stop();
        BloodDripPTFX.Stop();

        IsVisible = false;

        if (!RunnerStage.IsBossRush)
        {
            RunnerStage.SpawnPooledItem(PooledItemType.VigorOrb, null, CentralPoint, Quaternion.identity, Vector2.zero, FindScreenType.Off, false, ItemMovementType.Static);

            CoreLightningGenerator.Go(Stage);
            CoreElectricSoundLooper.FadeIn(0.5f);
            CorePTFX.FadeInLight(0.15f);

            if (RunnerStage.CurrentGameData.MeleeWeapons[MeleeType.TherionsFist].Owned == false)
            {
                BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
                RunnerStage.SpawnWeaponItem(MeleeType.TherionsFist, CentralPoint, Vector3.zero, 0f, WeaponDropMovementMode.FloatTowardsPlayer, BossItemCollected);
            }
        }

        // Waits frame by frame while the weapon state stays ItemIsFloating; if no weapon was
        // spawned, this depends on the state already held.
        while (BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
        {
            yield return null;
        }

        // If the weapon was collected, the pickup text runs and the sequence waits until it has
        // completely finished.
        if (BossWeaponCollectState == BossItemCollectState.ItemCollected)
        {
            WeaponPickedUpTextTrigger.Trigger(RunnerStage);

            while (!WeaponPickedUpTextTrigger.IsCompletelyFinished)
            {
                yield return null;
            }
        }

        // Outside boss rush: the alarm starts, and one second later the drone looper is destroyed,
        // the named shake starts and DeathTrigger fires.
        if (!RunnerStage.IsBossRush)
        {
            AlarmSystem.Go();

            yield return new WaitForSeconds(1f);

            if (DroneSoundLooper != null)
            {
                Destroy(DroneSoundLooper.gameObject);
            }

            RunnerStage.ShakeCamera(0.125f, 0f, ShakeId_1);
            DeathTrigger.Trigger(RunnerStage);
        }

        else
        {
            yield return new WaitForSeconds(1f);
            RunnerStage.ContinueRouteMovement(1.5f);

            // wait for control to be transferred to player before removing enemy pool
            yield return new WaitForSeconds(3f);

            RunnerStage.ObjectPool.RemoveEnemyPool(PooledEnemyType.DroneBasic);
        }
    }

    #endregion

    #region Tunnel Explosion

    /// <summary>
    /// Stops the alarm and starts the explosion sweep at once, with the biters following after a 3
    /// s delay.
    /// </summary>
    public void ET_StartTunnelExplosion()
    {
        AlarmSystem.Stop();

        StartCoroutine(RoutineTunnelExplosion());
        StartCoroutine(RoutineSpawnBitersDelay());
    }

    IEnumerator RoutineTunnelExplosion()
    {
        HangingPipeManager.ClearPipes();
        RunnerStage.ShakeCamera(0.45f, 1.5f);
        SoundPlayer.PlaySound(ExplodeSound);
        RunnerStage.CreateFlashFade(FaderColour.White, 0.35f, 0.7f);
        // Replaces the post-death shake with the steadier tunnel shake.
        RunnerStage.StopCameraShake(ShakeId_1);
        RunnerStage.ShakeCamera(0.08f, 0f, ShakeId_2);

        CoreLightningGenerator.Stop();
        CorePTFX.FadeOutLight(1f);

        var intenseFireLooper = RunnerStage.CreateSoundLooper(IntenseFireSound, transform, false, false);
        intenseFireLooper.FadeIn(1.5f);

        TunnelIsExploding = true;
        TunnelExplosionCollider.gameObject.layer = Constants.Layers.NeutralAttack;

        TunnelExplosionPTFX.FadeInLight(0.5f);

        // The explosion body starts 20 units behind the route position along the route's right
        // axis.
        float startDistance = -20f;
        float endDistance = -4f;
        float duration = 14f;
        float timer = 0f;

        Vector3 right = MainRouteRight;
        Vector3 tunnelPos = MainRouteData.Position + (MainRouteRight * startDistance);
        TunnelExplosionRB.transform.position = tunnelPos;

        while (TunnelIsExploding)
        {
            if (Stage.CanUpdate)
            {
                // The timer goes from 0 to 1 over the 14 s duration, so at 7 s the offset is -12.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

                float xDist = Mathf.Lerp(startDistance, endDistance, timer);

                Vector3 v1 = RunnerStage.CamBase.Cam.transform.position - tunnelPos;
                // Adding right times difference sets the body's right-axis coordinate to the
                // camera's plus xDist, leaving the other axes unchanged, so the body trails the
                // camera and closes from 20 to 4 units behind it.
                float difference = Vector3.Dot(right, v1) + xDist;

                tunnelPos += (right * difference);

                TunnelExplosionRB.MovePosition(tunnelPos);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        // Runs once ET_TunnelExplodeFinish clears TunnelIsExploding; the fire sound fades over 1 s
        // before it is destroyed at 1.5 s.
        intenseFireLooper.FadeOut(1f);
        Destroy(intenseFireLooper, 1.5f);
    }

    IEnumerator RoutineSpawnBitersDelay()
    {
        yield return new WaitForSeconds(3f);

        // The core's electric sound stops for good as the biters begin.
        if (CoreElectricSoundLooper != null)
        {
            CoreElectricSoundLooper.Stop();
            Destroy(CoreElectricSoundLooper.gameObject);
        }

        StartCoroutine(RoutineSpawnBiters());
    }

    /// <summary>
    /// Cycles through three arrays of different lengths. The 9 heights are scaled by 3.5, for
    /// example 0.2 gives 0.7 and -1 gives -3.5. The 3 speeds are scaled by 13, giving 13, 11.05 and
    /// 14.95. The 4 delays are three of 0.22 s then one of 0.55 s. Because the lengths are 9, 3 and
    /// 4, the full height, speed and delay pattern repeats every 36 biters.
    /// </summary>
    IEnumerator RoutineSpawnBiters()
    {
        IsSpawningBiters = true;

        int heightSlot = 0;
        float heightRadius = 3.5f;
        float[] heightArray = new float[] { 0.2f, -0.4f, 1f, -0.8f, 0.6f, -1f, 0f, -0.6f, 0.4f };

        float baseSpeed = 13f;
        int speedSlot = 0;
        float[] speedArray = new float[] { 1f, 0.85f, 1.15f };

        float[] delayTimeArray = new float[] { 0.22f, 0.22f, 0.22f, 0.55f };
        int delayTimeSlot = 0;

        // The flag is checked only after each wait, so StopSpawningBiters takes effect before the
        // next spawn.
        while (IsSpawningBiters)
        {
            SpawnBiter(heightArray[heightSlot] * heightRadius, speedArray[speedSlot] * baseSpeed);

            heightSlot++;

            if (heightSlot == heightArray.Length)
            {
                heightSlot = 0;
            }

            speedSlot++;

            if (speedSlot == speedArray.Length)
            {
                speedSlot = 0;
            }

            yield return new WaitForSeconds(delayTimeArray[delayTimeSlot]);

            delayTimeSlot++;

            if (delayTimeSlot == delayTimeArray.Length)
            {
                delayTimeSlot = 0;
            }
        }
    }

    /// <summary>
    /// Each biter appears 11 units along the route's right axis at the given height and flies along
    /// MainRouteRight at a constant speed.
    /// </summary>
    void SpawnBiter(float spawnHeight, float speed)
    {
        var biter = RunnerStage.SpawnEnemy(BiterObj).GetComponent<FlyingEnemy>();
        Vector3 spawnAnchor = MainRouteData.Position + (MainRouteRight * 11f) + (MainRouteUp * spawnHeight);

        biter.SetLinearMovement(spawnAnchor, MainRouteRight, new LineMovementData(StraightLineGroupSpawnType.ConstantSpeed, 0, speed, 0, Vector2.zero), MainRouteUp, MainRouteRight, MainRouteForward);
    }

    public void StopSpawningBiters()
    {
        IsSpawningBiters = false;
    }

    /// <summary>
    /// Clearing TunnelIsExploding ends the camera-following loop in RoutineTunnelExplosion, which
    /// then fades out the fire sound.
    /// </summary>
    public void ET_TunnelExplodeFinish()
    {
        RunnerStage.CreateFlashFade(FaderColour.White, 0.35f, 1f);

        TunnelExplosionPTFX.FadeOutLight(1f);
        TunnelIsExploding = false;

        RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(20f, 8f, 0.4f, 1f, 3.5f, BloomColourType.Yellow));
        SoundPlayer.PlaySound(TunnelExplodeSound);

        RunnerStage.StopCameraShake(ShakeId_2);
        RunnerStage.ShakeCamera(0.75f, 2.5f);

        StartCoroutine(RoutineTunnelExplosionEnd());
    }

    /// <summary>
    /// The end light fades in over 0.4 s, holds for 2 s, then fades out over 1.5 s.
    /// </summary>
    IEnumerator RoutineTunnelExplosionEnd()
    {
        TunnelExplosionEnd.FadeInLight(0.4f);
        yield return new WaitForSeconds(2f);

        TunnelExplosionEnd.FadeOutLight(1.5f);
    }

    #endregion
}
