/*
 * Runs a boss fight as a chain of actions, each with two steps. StartAction sets ActivityStatus
 * and moves the boss to a node or morphs it into bugs. ContinueActivityAfterReappearing then runs
 * the attack that matches that status. When an attack ends, FinishAction picks the next action. In
 * phase 0 the chain loops over golems, meteors and straight lightning, and ActivitySide flips
 * after each meteor attack to mirror nodes, golem sets and angles. Once PhaseCurrent is nonzero, a
 * living boss repeats its final lightning and a dead one summons spikes. Animation events (AE_*)
 * start the golem and spike summons, and the defeat of spawned golems ends the orbit that follows
 * a golem summon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tycrid : TycridBase {
  [SerializeField] private TycridChaser Chaser = null;
  [SerializeField] private Transform NodeCentral = null;
  [SerializeField] private Transform NodeLowerL = null;
  [SerializeField] private Transform NodeLowerR = null;
  [SerializeField] private Transform NodeUpperL = null;
  [SerializeField] private Transform NodeUpperR = null;
  [SerializeField] private Transform NodeCentralOrbit = null;
  [SerializeField] private LightningLight LightningLight = null;
  [Space]
  [SerializeField] private EnemyToken[] GolemTokenArrayL = null;
  [SerializeField] private EnemyToken[] GolemTokenArrayR = null;
  [Space]
  [SerializeField] private EnemyGroup SpikeGroup = null;
  [Space]
  [SerializeField] private SpawnerModule SwarmSpawnModule;
  [SerializeField] private MovementBarricade SwarmBarricade;

  /// <summary>
  /// Count used by both meteor patterns, so each meteor attack fires 15 meteors upward and then
  /// drops 15 from above.
  /// </summary>
  private const int MeteorTotal = 15;
  /// <summary>
  /// Created in ET_SetToStartPoint, so that method must run before SummonGolems or SummonSpikes
  /// touch the list; entries leave it through SpawnedEnemyDefeated.
  /// </summary>
  private List<Entity> SpawnedEnemies { get; set; }
  /// <summary>
  /// Living golem count. When it falls back to 0, SpawnedEnemyDefeated sets ActivitySubState to 1,
  /// which lets RoutineOrbit end.
  /// </summary>
  private int GolemSpawnedTotal { get; set; }

  /// <summary>
  /// The IsVisible guard keeps repeated calls from starting a second wing-flap coroutine.
  /// ActivitySide is reset to 1 each time the boss turns visible.
  /// </summary>
  public override void Appear() {
    if (!IsVisible) {
      MeshFX.RestoreBlendMode();
      IsVisible = true;
      Light.IsVisible = true;
      Animator.enabled = true;

      StartCoroutine(RoutineWingFlap());

      ActivitySide = 1;
    }
  }

  public void ET_SetToStartPoint() {
    AddPhases(new float[] {
      0.3f,
    });

    // n.b. set rotation before positioning so we know
    // the forward direction at creation point
    transform.rotation = Quaternion.Euler(0f, 270f, 0f);

    // A fresh list per start. SummonGolems and SummonSpikes both read it.
    SpawnedEnemies = new List<Entity>();
    // The meteor pool is registered here, before either meteor routine fires TycridMeteor
    // projectiles.
    RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.TycridMeteor, true);
    
    // FlightPos is set along with the transform so that movement updates start from the chaser's
    // start point.
    FlightPos = Chaser.StartPointTrans.transform.position;
    transform.position = FlightPos;
    Appear();
    LightningLight.ActivateSkyLightning(true);
    CircularMotionModule.EnableCircularMotion(1f, 0f);
    StartMovementUpdate();
  }

  public void ET_StartAI() {
    // Entry status makes the next ContinueActivityAfterReappearing add the boss bar and open with
    // the lightning sphere.
    ActivityStatus = TycridActivityType.Entry;
    MoveToDestination(NodeCentral.position, Vector3.zero, 0f, 1f, false, false);

    SoundPlayer.MusicController.PlayBossMusic();

    // Only Hard initialises the swarm spawner, with at most 2 active. RoutineSpawnBugs and
    // RunDeathAction use this module.
    if (CurrentGameData.DifficultyLevel == DifficultyType.Hard) {
      SwarmSpawnModule.Initiate(RunnerStage);
      SwarmSpawnModule.SetActiveSpawnLimit(2);
    }
  }

  /// <summary>
  /// In phase 0 the order is sphere → golems → meteors → straight lightning → golems → meteors and
  /// so on, so the sphere occurs only once, at the opening.
  /// </summary>
  protected override void FinishAction() {
    if (PhaseCurrent == 0) {
      switch (ActivityStatus) {
        case TycridActivityType.CastLightningSphere:
          StartAction(TycridActivityType.SummonGolems);
          return;
        case TycridActivityType.SummonGolems:
          StartAction(TycridActivityType.SummonMeteors);
          return;
        case TycridActivityType.CastLightningStraight:
          StartAction(TycridActivityType.SummonGolems);
          return;
        case TycridActivityType.SummonMeteors:
          // Example: side 1 becomes -1, so the next straight lightning comes from NodeUpperL and
          // the next golems from GolemTokenArrayL.
          ActivitySide = -ActivitySide;
          StartAction(TycridActivityType.CastLightningStraight);
          return;
        default:
          return;
      }
    }

    if (IsAlive) {
      if (ActivityStatus != TycridActivityType.FinalLightning) {
        StartAction(TycridActivityType.FinalLightning);
      } else {
        // Already in final lightning: the sub-state is advanced and the boss casts again in place,
        // with no move.
        ActivitySubState++;
        CastLightning();
      }
    } else {
      StartAction(TycridActivityType.SummonSpikes);
    }
  }

  /// <summary>
  /// oldActivity is captured before the overwrite because the FinalLightning and SummonSpikes
  /// branches depend on it. ActivitySubState returns to 0 so that orbit shrinking and the meteor
  /// camera hold start out inactive.
  /// </summary>
  protected override void StartAction(TycridActivityType activityType) {
    TycridActivityType oldActivity = ActivityStatus;

    ActivityStatus = activityType;
    ActivitySubState = 0;

    switch (ActivityStatus) {
      case TycridActivityType.CastLightningSphere:
        MoveToDestination(NodeCentral.position, Vector3.zero, 0f, 1f, false, true);
        break;
      case TycridActivityType.SummonGolems:
        if (ActivitySide == 1) {
          MoveToDestination(NodeLowerR.position, Vector3.zero, 0f, 1f, false, true);

        } else {
          MoveToDestination(NodeLowerL.position, Vector3.zero, 0f, 1f, false, true);
        }
        break;
      case TycridActivityType.SummonMeteors:
        // The meteor attack begins with a morph into bugs rather than a move to a node.
        MorphIntoBugs(false, TycridAfterMorphMovementType.Move, true);
        break;
      case TycridActivityType.CastLightningStraight:
        if (ActivitySide == 1) {
          MoveToDestination(NodeUpperR.position, Vector3.zero, 0f, 1f, true, true);
        } else {
          MoveToDestination(NodeUpperL.position, Vector3.zero, 0f, 1f, true, true);
        }
        break;
      case TycridActivityType.FinalLightning:
        // Coming from golems, the boss morphs; from anything else it flies to the centre.
        if (oldActivity == TycridActivityType.SummonGolems) {
          MorphIntoBugs(false, TycridAfterMorphMovementType.Move, true);

        } else {
          MoveToDestination(NodeCentral.position, Vector3.zero, 0f, 1f, false, true);
        }
        break;
      case TycridActivityType.SummonSpikes:
        // Spikes follow at once after final lightning; otherwise the boss first flies to the
        // centre and summons from there on reappearing.
        if (oldActivity == TycridActivityType.FinalLightning) {
          SummonSpikes();
        } else {
          MoveToDestination(NodeCentral.position, Vector3.zero, 0f, 1f, false, true);
        }
        break;
    }
  }

  protected override void StartOrbitMovement() {
    StartCoroutine(RoutineOrbit());
  }

  /// <summary>
  /// The start angle is -60° on side 1 or 240° on side -1. Over 1.3 s of updating time the angular
  /// speed ramps from 0 to ±50°/s while FlightPos blends from where the boss was into an ellipse of
  /// radius 6 around NodeCentralOrbit.
  /// </summary>
  private IEnumerator RoutineOrbit() {
    float radius = 6f;
    Vector2 orbitElipse = new Vector2(1f, 0.55f);
    float moveSpeedTarget = 0f;

    Vector3 targetDestination = Vector3.zero;
    float degrees = 0f;
    float angleDifference = 60f;
    if (ActivitySide == 1) {
      degrees = -angleDifference;
      moveSpeedTarget = 50f;
      targetDestination = NodeUpperR.position;

    } else {
      degrees = 180f + angleDifference;
      moveSpeedTarget = -50f;
      targetDestination = NodeUpperL.position;
    }

    // Phase 1 overrides the side node, so the shrinking orbit converges on the centre.
    if (PhaseCurrent == 1) {
      targetDestination = NodeCentral.position;
    }
    
    Vector3 startFlightPos = FlightPos;
    float flightWeightChangeDuration = 1.3f;
    float flightPosWeight = 0f;

    float moveSpeed = 0f;
    float moveProgress = 0f;

    float orbitRadiusMultiplier = 1f;
    // orbitRadiusMultiplier changes only under ActivitySubState 1, so the orbit lasts until every
    // summoned golem is defeated.
    while (orbitRadiusMultiplier > 0f) {
      if (Stage.CanUpdate) {
        degrees += Time.deltaTime * moveSpeed;
        // Keeps degrees within [0, 360) for either direction of travel.
        if (degrees >= 360f) {
          degrees -= 360f;
        } else if (degrees < 0f) {
          degrees += 360f;
        }

        Vector2 pointPosInOval = Calculations.GetPointAroundOval(radius * orbitRadiusMultiplier, degrees, orbitElipse);
        Vector3 ovalFlightPos = Vector3.Lerp(NodeCentralOrbit.transform.position, targetDestination, moveProgress)
                                      + (MainRouteRight * pointPosInOval.x)
                                      + (MainRouteUp  * pointPosInOval.y);

        if (flightPosWeight < 1f) {
          // A step of deltaTime/1.3 gives a weight of 1 after 1.3 s. The speed follows linearly,
          // so a weight of 0.5 gives 25°/s on side 1.
          flightPosWeight = Mathf.MoveTowards(flightPosWeight, 1f, Time.deltaTime / flightWeightChangeDuration);
          moveSpeed = Mathf.Lerp(0f, moveSpeedTarget, flightPosWeight);
        }

        FlightPos = Vector3.Lerp(startFlightPos, ovalFlightPos, flightPosWeight);

        if (ActivitySubState == 1) {
          // A step of deltaTime/2 shrinks the radius from full to 0 in 2 s.
          orbitRadiusMultiplier = Mathf.MoveTowards(orbitRadiusMultiplier, 0f, Time.deltaTime / 2f);

          // moveProgress runs from 0 to 1 as the radius shrinks, so the orbit centre slides from
          // NodeCentralOrbit to targetDestination and the boss ends there.
          moveProgress = Calculations.GetEaseValue(1f - orbitRadiusMultiplier, EaseType.EaseInOutSine);
        }
      }

      yield return RunnerStage.YieldFixedUpdate;
    }

    FinishAction();
  }

  /// <summary>
  /// Runs the attack for the status that StartAction chose.
  /// </summary>
  protected override void ContinueActivityAfterReappearing() {
    switch (ActivityStatus) {
      case TycridActivityType.Entry:
        AddBossBar(BossType.Tycrid, false);
        RunnerStage.ActivateXylasRage(true);

        // The status is assigned directly instead of through StartAction, so the first sphere is
        // cast where the entry move ended.
        ActivityStatus = TycridActivityType.CastLightningSphere;
        CastLightning();
        break;
      case TycridActivityType.CastLightningSphere:
        CastLightning();
        break;
      case TycridActivityType.SummonGolems:
        PlaySummonGolemsAnimation();
        break;
      case TycridActivityType.SummonMeteors:
        SummonMeteors();
        break;
      case TycridActivityType.CastLightningStraight:
        CastLightning();
        break;
      case TycridActivityType.FinalLightning:
        CastLightning();
        RunnerStage.Player.AddFacingTarget(this, 0.5f);
        break;
      case TycridActivityType.SummonSpikes:
        SummonSpikes();
        RunnerStage.Player.AddFacingTarget(this, 0.5f);
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// Called from animation event 2. Each token in the side's array spawns one golem with no
  /// blood-metal value. The golem reports its defeat back through SpawnedEnemyDefeated.
  /// </summary>
  private void SummonGolems() {
    EnemyToken[] selectedGolemTokenArray = null;
    if (ActivitySide == 1) {
      selectedGolemTokenArray = GolemTokenArrayR;

    } else {
      selectedGolemTokenArray = GolemTokenArrayL;
    }

    foreach (EnemyToken token in selectedGolemTokenArray) {
      EnemyControl newGolem = RunnerStage.SpawnEnemy(token.PooledEnemy.EnemyType, token, false);
      newGolem.Character.EntityUnregisteredFunction = SpawnedEnemyDefeated;
      newGolem.Character.BloodMetalValueCurrent = 0;
      newGolem.Activate(true, token.SpawnType);

      SpawnedEnemies.Add(newGolem.Character);
      GolemSpawnedTotal++;
    }
        
    // n.b. wait for Flap Down
    StartCoroutine(RoutineStartOrbitingDelay());
  }

  /// <summary>
  /// Waits 2.5 s of updating time. A living boss then morphs and orbits; a dead one skips straight
  /// to FinishAction.
  /// </summary>
  private IEnumerator RoutineStartOrbitingDelay() {
    float timer = 0f;
    float duration = 2.5f;
    while (timer < 1f && IsAlive) {
      if (Stage.CanUpdate) {
        timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
      }

      yield return null;
    }

    if (IsAlive) {
      MorphIntoBugs(true, TycridAfterMorphMovementType.Orbit, true);
    } else {
      FinishAction();
    }
  }

  private void SummonMeteors() {
    StartCoroutine(RoutineSummonMeteors());
  }

  private IEnumerator RoutineSummonMeteors() {
    yield return new WaitForSeconds(1f);

    PlayAnimForced(Constants.AnimationStates.Enemy.CastLoop1, 0.25f);
    SoundPlayer.PlaySound(VocalSoundArray[8]);
    yield return new WaitForSeconds(0.5f);

    // Sub-state 1 keeps RoutineChangeCameraAngle holding the cinematic view until StartAction
    // resets it.
    ActivitySubState = 1;

    YieldInstruction fireInterval = new WaitForSeconds(0.1f);
    int meteorCount = MeteorTotal;
    float fireAngle = 0f;
    float angleLimit = 20f;
    float angleInterval = 5f;
    bool startedCameraChange = false;

    while (meteorCount > 0 && IsAlive) {
      Vector3 firePos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
      Vector3 fireDir = Quaternion.AngleAxis(fireAngle, PersonalForward) * PersonalUp;
      RunnerStage.FirePooledProjectile(PooledProjectileType.TycridMeteor, firePos, fireDir, PersonalForward, Turret, AttackerType.Enemy, 20f, true, 1f);

      // Angles run 0, 5, 10, 15. Adding 5 to 15 reaches the limit of 20, which wraps to -20, so
      // the cycle is -20 … 15.
      fireAngle += angleInterval;
      if (fireAngle >= angleLimit) {
        fireAngle = -angleLimit;
      }

      meteorCount--;

      // The count equals 5 only once, after the tenth meteor, so the camera change starts a single
      // time.
      if (!startedCameraChange && meteorCount == 5) {
        StartCoroutine(RoutineChangeCameraAngle());
      }

      yield return fireInterval;
    }

    if (IsAlive) {
      PlayAnimForced(Constants.AnimationStates.Enemy.Cast1, 0f);
    }

    float timer = 0f;
    float duration = 0.75f;
    // A 0.75 s pause after the cast before the boss morphs and the meteors start falling.
    while (timer < 1f && IsAlive) {
      if (Stage.CanUpdate) {
        timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
      }

      yield return null;
    }

    if (IsAlive) {
      MorphIntoBugs(true, TycridAfterMorphMovementType.None, true);
      StartCoroutine(RoutineFallingMeteors());
    } else {
      FinishAction();
    }
  }

  private IEnumerator RoutineChangeCameraAngle() {
    CamStage camStage = RunnerStage.CamStage;
    CamMotionModule cinematicModule = camStage.CinematicModule;

    // Yaws the route view 25° toward the active side and pitches it 15°. The focus point is 2
    // units up and 2 units to the opposite side of the route position.
    Quaternion camRotation = camStage.CamRouteData.ViewRotation * Quaternion.AngleAxis(25 * ActivitySide, Vector3.up) * Quaternion.AngleAxis(-15, Vector3.right);

    cinematicModule.ForceFOV(40f);
    cinematicModule.ForceRotationAndTarget(camRotation);
    cinematicModule.ForceDepth(17.5f);
    cinematicModule.ForcePosition(cinematicModule.GetPositionFromFocusPoint(RunnerStage.RoutePosition - (PersonalRight * (ActivitySide * 2f)) + (PersonalUp * 2f)));

    camStage.ShiftWeightToCinematicCam(true, 3f);

    // Holds until the boss dies or the next StartAction clears the sub-state, then blends back
    // over 3 s.
    while (IsAlive && ActivitySubState == 1) {
      yield return null;
    }

    camStage.ShiftWeightToCinematicCam(false, 3f);
  }

  private IEnumerator RoutineFallingMeteors() {
    YieldInstruction fireInterval = new WaitForSeconds(0.2f);
    int meteorCount = MeteorTotal;
    // Meteors fall down-route at a 35° tilt away from the active side.
    Vector3 fireDir = Quaternion.AngleAxis(35f * -ActivitySide, PersonalForward) * -PersonalUp;
    float minX = -5f * ActivitySide;
    float maxX = 25f * ActivitySide;
    float[] fallDecimalArray = new float[] {
      0.5f,
      0.85f,
      0.2f,
      1f,
      0.3f,
      0.65f,
      0f,
      0.7f,
      0.15f,
    };
    int fallDecimalSlot = 0;
    float y = 15f;

    while (meteorCount > 0 && IsAlive) {
      // x ranges from -5 to 25 times the side. Example: slot 0 (0.5) gives x = 10 on side 1 and
      // -10 on side -1. The fifteen shots use slots 0–8 and then 0–5.
      float x = Mathf.Lerp(minX, maxX, fallDecimalArray[fallDecimalSlot]);
      Vector3 firePos = RunnerStage.RoutePosition + (PersonalUp * y) + (PersonalRight * x);

      RunnerStage.FirePooledProjectile(PooledProjectileType.TycridMeteor, firePos, fireDir, PersonalForward, (Transform)null, AttackerType.Enemy, 9f, false, 1f);

      fallDecimalSlot++;
      if (fallDecimalSlot >= fallDecimalArray.Length) {
        fallDecimalSlot = 0;
      }

      meteorCount--;
      yield return fireInterval;
    }

    // A living boss waits 1.5 s for the meteors to land before moving on; a dead one moves on at
    // once.
    if (IsAlive) {
      yield return new WaitForSeconds(1.5f);
      FinishAction();
    } else {
      FinishAction();
    }
  }

  private void SummonSpikes() {
    if (SpawnedEnemies.Count > 0) {
      // A copy is iterated so that removals from SpawnedEnemies, which SpawnedEnemyDefeated makes,
      // cannot disturb the loop.
      List<Entity> tempList = new List<Entity>(SpawnedEnemies);
      foreach (Character character in tempList) {
        character.Kill();
      }
    }

    PlaySummonSpikesAnimation();
  }

  /// <summary>
  /// Started by animation event 1. DeathTrigger fires 3.5 s after the spikes activate.
  /// </summary>
  private IEnumerator RoutineSummonSpikes() {
    yield return new WaitForSeconds(3.5f);

    DeathTrigger.Trigger(RunnerStage);
  }

  protected override void MorphIntoSandFinished(TycridAfterMorphMovementType movementType, bool canLaunchFlies) {
    base.MorphIntoSandFinished(movementType, canLaunchFlies);

    // On Hard only, a bug cloud that may launch flies spawns swarms for as long as it stays a
    // cloud.
    if (canLaunchFlies && CurrentGameData.DifficultyLevel == DifficultyType.Hard) {
      StartCoroutine(RoutineSpawnBugs());
    }
  }

  private IEnumerator RoutineSpawnBugs() {
    float spawnInterval = 5f;
    // Starting 0.7 s short of the interval puts the first swarm 0.7 s after the morph and later
    // ones 5 s apart. The timer resets even when SpawnEnemy returns null, so a refused spawn waits
    // a full interval.
    float spawnTimer = spawnInterval - 0.7f;

    while (IsAlive && IsBugCloud) {
      if (Stage.CanUpdate) {
        spawnTimer += Time.deltaTime;

        if (spawnTimer >= spawnInterval) {
          EnemyControl spawnedSwarm = SwarmSpawnModule.SpawnEnemy(PooledEnemyType.PlainsSwarm, CentralPoint);
          if (spawnedSwarm != null) {
            spawnedSwarm.GetComponent<PlainsSwarm>().SetupSwarm(CentralPoint, Vector3.zero, SwarmBarricade, null);
          }
          spawnTimer = 0f;
        }
      }

      yield return null;
    }
  }

  public override void AE_AttackHit(int i) {
    switch (i) {
      case 2: {
        // With no activity set, the summon is delegated to Chaser instead of this boss.
        if (ActivityStatus == TycridActivityType.None) {
          Chaser.SummonGolems();
        } else {
          SummonGolems();
        }
        break;
      }
      case 1: {
        if (ActivityStatus == TycridActivityType.None) {
          Chaser.SummonSpikes();
        } else {
          SpikeGroup.Activate(RunnerStage);
          StartCoroutine(RoutineSummonSpikes());
        }
        break;
      }
    }
  }

  public override void AE_AttackFinished(int i) {
    switch (i) {
      case 0:
      case 2: {
        break;
      }
      case 1: {
        // After the spike cast ends, a dead boss switches to its pain loop and vocal.
        if (!IsAlive) {
          PlayAnimForced(Constants.AnimationStates.Enemy.PainLoop, 0.25f);
          SoundPlayer.PlaySound(VocalSoundArray[7]);
        }
        break;
      }
    }
  }

  private void SpawnedEnemyDefeated(Entity entity) {
    GolemSpawnedTotal--;

    // The last golem's defeat releases RoutineOrbit.
    if (GolemSpawnedTotal == 0) {
      // n.b. reset back to position and continue
      ActivitySubState = 1;
    }

    if (SpawnedEnemies.Contains(entity)) {
      SpawnedEnemies.Remove(entity);
    }
  }

  protected override void RunDeathAction(DamageData damageData) {
    // The phase is set before the base death action runs, so a later FinishAction takes the
    // phase-1 route to spikes.
    PhaseCurrent = 1;

    SwarmSpawnModule.KillAllEnemies();

    base.RunDeathAction(damageData);
  }

  /// <summary>
  /// Ends the fight's effects: rage mode, sky lightning and music, which fades over 6 s. It then
  /// unlocks the achievement and returns control of the player's direction.
  /// </summary>
  public override void Explode(Vector3 explodePoint) {
    base.Explode(explodePoint);
    RunnerStage.ActivateXylasRage(false);
    StartCoroutine(RoutineRestorePlayerDirection());
    LightningLight.ActivateSkyLightning(false);
    SoundPlayer.MusicController.FadeOutMusic(6f);

    RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_TYCRID);
  }

  private IEnumerator RoutineRestorePlayerDirection() {
    // After 0.5 s the facing target added during final lightning or spikes is dropped. 1.5 s later
    // the player turns and route movement resumes.
    yield return new WaitForSeconds(0.5f);
    RunnerStage.Player.RemoveFacingTarget();
    yield return new WaitForSeconds(0.75f);

    yield return new WaitForSeconds(0.75f);
    RunnerStage.Player.AutoTurn(1);
    RunnerStage.ContinueRouteMovement(1.5f);
  }
}
