/*
 * Runs a flying boss mech through its intro, entrance and combat, until it dies and drops its
 * item. Each activity is started by RunActivity, which records it in ActivityStatus. The coroutine
 * for that activity loops only while that status holds, so setting a new status ends the previous
 * loop. Animation events (the AE_ methods) drive swings, throws and shots. AE_AttackFinished and
 * Attack hand control back to RunNextAction. Before the final phase, RunNextAction alternates
 * between melee and summoning; in the final phase it switches to firing. Summoned guards and fired
 * shots are kept in lists so that death can kill them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Herrick : BossMech
{
  /// <summary>
  /// Thruster effect that is started while flying and faded out over 0.2 s for every other movement
  /// state.
  /// </summary>
  [SerializeField]
  private PooledPTFX DownwardThrusterPTFX;
  [SerializeField]
  private ParticleSystem HighDamagePTFX;
  [SerializeField]
  private Transform HeadBone;
  [SerializeField]
  private SoundData[] ThrustSoundArray;
  [SerializeField]
  private Transform[] GunArmBoneArray;
  [SerializeField]
  private Transform OffScreenPointTrans;
  /// <summary>
  /// Flown to on entrance; its position is converted to an axis position on the main route before
  /// use.
  /// </summary>
  [SerializeField]
  private Transform ArrivalPointTrans;
  /// <summary>
  /// Anchor for the movement box, the summoning point, the firing points and the death position.
  /// </summary>
  [SerializeField]
  private Transform BattleCentreTrans;
  /// <summary>
  /// Indexed from 0 up to SummonedSpawnTotal, so it must hold at least 4 entries on Hard and 2
  /// otherwise.
  /// </summary>
  [SerializeField]
  private EnemyToken[] EnemySummonTokenArray;
  /// <summary>
  /// Switched on and off together with the base colliders by EnableAllColliders.
  /// </summary>
  [SerializeField]
  private Collider FlyingEnemyCollider;
  /// <summary>
  /// Instantiated anew for each throw in AE_AttackHit.
  /// </summary>
  [SerializeField]
  private GameObject BoomerangObj;
  [SerializeField]
  private GameObject PoleAxeObj;
  [SerializeField]
  private Transform PoleAxeTrans;
  /// <summary>
  /// Supplies the charged shots fired in the final phase; AE_Fire skips the shot when it returns
  /// null.
  /// </summary>
  [SerializeField]
  private ProjectilePool BigShotPool;
  [SerializeField]
  private EventTrigger DeathTrigger;
  /// <summary>
  /// Upper bound of the throw direction in AE_AttackHit; the lower bound there is -60.
  /// </summary>
  private const float BoomerangAngleLimit = 60f;
  private const int FinalPhase = 1;
  private const int VocalSlot_Entrance = 3;
  private const int VocalSlot_Call = 4;
  private const int VocalSlot_Pain = 5;
  private const int VocalSlot_Death = 6;

  protected override float AfterDeathTriggerWaitTime
  {
    get
    {
      return 0.5f;
    }
  }

  /// <summary>
  /// Battle centre projected onto the route axes; set in ET_EnterBattle and used as the base for
  /// every axis target.
  /// </summary>
  private Vector3 BattleCentreAxisPos { get; set; }

  private BoomerangWeapon Boomerang { get; set; }

  /// <summary>
  /// Set to 1 when a throw animation starts and to 2 by CaughtAxe; summon state 5 waits for 2.
  /// </summary>
  private int WeaponThrowState { get; set; }

  /// <summary>
  /// Keeps the plasma-ball message to a single showing per battle.
  /// </summary>
  private bool HasFiredPlasmaBall { get; set; }

  /// <summary>
  /// Written only by RunActivity; the coroutines and animation events check it to stop acting after
  /// the activity changes.
  /// </summary>
  private Herrick.HerrickActivityType ActivityStatus { get; set; }

  protected override float AimAngleLimitUpper
  {
    get
    {
      return 55f;
    }
  }

  protected override float AimAngleLimitLower
  {
    get
    {
      return -55f;
    }
  }

  /// <summary>
  /// Guards still alive from summons; SpawnedEnemyDefeated removes entries, and RunDeathAction
  /// empties the list by killing each one.
  /// </summary>
  private List<Entity> SpawnedGuardList { get; set; }

  /// <summary>
  /// Live charged shots; ProjectileDestroyed removes entries when they unregister.
  /// </summary>
  private List<Entity> SpawnedProjectileList { get; set; }

  protected override int AttackCountMax
  {
    get
    {
      return 3;
    }
  }

  protected override int SwordLockClashTotal
  {
    get
    {
      return 9;
    }
  }

  protected override float MeleeIdealAttackDistance
  {
    get
    {
      return 3f;
    }
  }

  protected override float MeleeAttackDistanceX
  {
    get
    {
      return 2f;
    }
  }

  protected override float MeleeAttackDistanceY
  {
    get
    {
      return 1.7f;
    }
  }

  protected override SwordLockerChallenge SwordLockChallengeRating
  {
    get
    {
      return SwordLockerChallenge.Medium;
    }
  }

  /// <summary>
  /// The four limits form a box 18 units wide and 14 tall, centred on BattleCentreTrans.
  /// </summary>
  protected override float LeftMovementLimit
  {
    get
    {
      return this.BattleCentreTrans.position.x - 9f;
    }
  }

  protected override float RightMovementLimit
  {
    get
    {
      return this.BattleCentreTrans.position.x + 9f;
    }
  }

  protected override float UpperMovementLimit
  {
    get
    {
      return this.BattleCentreTrans.position.y + 7f;
    }
  }

  protected override float LowerMovementLimit
  {
    get
    {
      return this.BattleCentreTrans.position.y - 7f;
    }
  }

  protected override bool CanDetectCeiling
  {
    get
    {
      return true;
    }
  }

  /// <summary>
  /// Phase 1 is the one SetPhase(1) switches into; AddPhases in ET_EnterBattle registers a single
  /// 0.333 threshold.
  /// </summary>
  private bool IsFinalPhase
  {
    get
    {
      return this.PhaseCurrent == 1;
    }
  }

  /// <summary>
  /// Guard count per summon: 4 on Hard, 2 on any other difficulty.
  /// </summary>
  private int SummonedSpawnTotal { get; set; }

  public override void Initiate(RunnerStage runnerStage)
  {
    base.Initiate(runnerStage);
    this.Sword.Initiate(runnerStage, this, (Transform) null);
    this.Sword.IsVisible = false;
  }

  /// <summary>
  /// Starts the real fight. It sets up pools, lists and the phase threshold, then flies to the
  /// arrival point at speed 12. ReachedStartPoint then starts the AI after a 0.7 s pause.
  /// </summary>
  public override void ET_EnterBattle()
  {
    this.IsVisible = true;
    this.Appear();
    if (this.CurrentGameData.DifficultyLevel == DifficultyType.Hard)
      this.SummonedSpawnTotal = 4;
    else
      this.SummonedSpawnTotal = 2;
    this.BigShotPool.Initiate(this.RunnerStage, true);
    this.AddPhases(new float[1]{ 0.333f });
    this.SpawnedGuardList = new List<Entity>();
    this.SpawnedProjectileList = new List<Entity>();
    this.RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.SlashHit, true);
    // Must run before any activity, since every axis target is offset from this value.
    this.BattleCentreAxisPos = this.RunnerStage.GetAxisPos(this.BattleCentreTrans.transform.position, this.MainRouteUp, this.PersonalRight);
    this.TurnModule.ForceTurn(-1);
    this.FlightPos = this.transform.position;
    // Syncs the axis position with FlightPos before MoveTo so that the flight starts from where
    // the mech stands.
    this.UpdateAxisPosition(this.PersonalRight, this.PersonalUp);
    Vector3 axisPos = this.RunnerStage.GetAxisPos(this.ArrivalPointTrans.transform.position, this.MainRouteUp, this.PersonalRight);
    this.MoveTo(axisPos, 12f, new Function(this.PlayEntranceSound), new Function(this.ReachedStartPoint));
  }

  private void ReachedStartPoint()
  {
    this.StartCoroutine(this.RoutineGo());
  }

  private IEnumerator RoutineGo()
  {
    yield return (object) new WaitForSeconds(0.7f);
    this.ET_StartAI();
  }

  /// <summary>
  /// Intro-only entrance: activates the enemy and flies in like ET_EnterBattle, but with no arrival
  /// callback, so the AI does not start.
  /// </summary>
  public void ET_IntroEntrance()
  {
    this.EnemyControl.Activate(true, SpawnType.Instant);
    this.IsVisible = true;
    this.Appear();
    this.TurnModule.ForceTurn(-1);
    this.FlightPos = this.transform.position;
    this.UpdateAxisPosition(this.PersonalRight, this.PersonalUp);
    Vector3 axisPos = this.RunnerStage.GetAxisPos(this.ArrivalPointTrans.transform.position, this.MainRouteUp, this.PersonalRight);
    this.MoveTo(axisPos, 12f, new Function(this.PlayEntranceSound), (Function) null);
  }

  private void PlayEntranceSound()
  {
    this.SoundPlayer.PlaySound(this.VocalSoundArray[3]);
  }

  /// <summary>
  /// Flies to the off-screen point at speed 8 while taking half damage. FinishedIntroExit then
  /// hides and deactivates the mech.
  /// </summary>
  public void ET_IntroExit()
  {
    this.HitColliders[0].DamageMultiplier = 0.5f;
    this.EnableAllColliders(true);
    Vector3 axisPos = this.RunnerStage.GetAxisPos(this.OffScreenPointTrans.transform.position, this.MainRouteUp, this.PersonalRight);
    this.MoveTo(axisPos, 8f, (Function) null, new Function(this.FinishedIntroExit));
  }

  private void FinishedIntroExit()
  {
    this.IsVisible = false;
    this.EnableAllColliders(false);
    this.EnemyControl.Activate(false, SpawnType.Instant);
  }

  /// <summary>
  /// Restores full damage after the intro's half rate and opens combat with a melee round.
  /// </summary>
  public override void ET_StartAI()
  {
    base.ET_StartAI();
    this.EnableAllColliders(true);
    this.HitColliders[0].DamageMultiplier = 1f;
    this.Player.AddFacingTarget((Character) this, 0.5f);
    this.AddBossBar(BossType.Herrick, false);
    this.RunnerStage.ActivateXylasRage(true);
    this.RunActivity(Herrick.HerrickActivityType.MeleeAttack);
  }

  public override void EnableAllColliders(bool com)
  {
    base.EnableAllColliders(com);
    this.FlyingEnemyCollider.gameObject.SetActive(com);
  }

  /// <summary>
  /// Sets ActivityStatus before starting a coroutine, because each coroutine loops only while its
  /// own status is current. Any value without a case, such as Dying, only changes the status, which
  /// ends the running routine.
  /// </summary>
  private void RunActivity(Herrick.HerrickActivityType activityType)
  {
    this.ActivityStatus = activityType;
    switch (activityType)
    {
      case Herrick.HerrickActivityType.MeleeAttack:
        this.TargetType = MechTargetType.Player;
        this.SetMovementType(MechMovementType.FlyingAround);
        this.SoundPlayer.PlaySound(this.VocalSoundArray[0]);
        this.StartCoroutine(this.RoutinePositionForSwordAttack());
        break;
      case Herrick.HerrickActivityType.Summon:
        this.TargetType = MechTargetType.AxisPosition;
        this.AxisTarget = this.BattleCentreAxisPos + Vector3.right * 6f;
        this.SetMovementType(MechMovementType.FlyingAround);
        this.StartCoroutine(this.RoutineFlyToSummoningPoint());
        break;
      case Herrick.HerrickActivityType.Firing:
        // Stops any sword-attack positioning that is still running, since firing chooses its own
        // axis targets.
        this.CancelPositioningForSwordAttack();
        this.SetMovementType(MechMovementType.FlyingAround);
        this.StartCoroutine(this.RoutineAimAndFire());
        break;
      case Herrick.HerrickActivityType.SwordLocked:
        this.SetMovementType(MechMovementType.SwordLocked);
        break;
      case Herrick.HerrickActivityType.LostSwordLock:
        this.LoseSwordLock((Vector3) (Vector2.right * (float) -this.FacingDir), 9f);
        this.SetMovementType(MechMovementType.Landing);
        break;
    }
  }

  /// <summary>
  /// Outside the final phase, MeleeAttack leads to Summon and Summon leads to MeleeAttack; any
  /// other status starts nothing. In the final phase, every call starts Firing.
  /// </summary>
  private void RunNextAction()
  {
    if (!this.IsFinalPhase)
    {
      switch (this.ActivityStatus)
      {
        case Herrick.HerrickActivityType.MeleeAttack:
          this.RunActivity(Herrick.HerrickActivityType.Summon);
          break;
        case Herrick.HerrickActivityType.Summon:
          this.RunActivity(Herrick.HerrickActivityType.MeleeAttack);
          break;
      }
    }
    else
      this.RunActivity(Herrick.HerrickActivityType.Firing);
  }

  /// <summary>
  /// Final-phase loop. State 0 waits at least 0.7 s and within 0.5 of the first point, then begins
  /// aiming at Xyla. State 1 waits shotInterval, state 2 charges for 1.6 s and plays the fire
  /// animation, and state 3 waits 0.8 s, swaps to the other point, and returns to state 1. On
  /// Normal, one cycle takes 2.2 + 1.6 + 0.8 = 4.6 s.
  /// </summary>
  private IEnumerator RoutineAimAndFire()
  {
    int aimType = 0;
    this.TargetType = MechTargetType.AxisPosition;
    // Xyla's aim point is taken once here, so the aim does not follow later moves.
    Vector3 xylaAxisAttackPoint = this.RunnerStage.GetAxisPos(this.RunnerStage.GetFlattenedZPosition(this.RunnerStage.TherionBattleManager.GetXylaPos, this.PersonalForward), this.PersonalUp, this.PersonalRight);
    this.TurnModule.Turn(-1, 0.5f, 0.0f, false, false);
    int movementPointSlot = 0;
    // Two points 8 right of centre, 1.4 above and 1.4 below; state 3 alternates between them.
    Vector3[] axisTargetArray = new Vector3[2]
    {
      this.BattleCentreAxisPos + Vector3.right * 8f + Vector3.up * 1.4f,
      this.BattleCentreAxisPos + Vector3.right * 8f + Vector3.up * -1.4f
    };
    this.AxisTarget = axisTargetArray[movementPointSlot];
    int state = 0;
    float timer = 0.0f;
    float shotInterval = 0.0f;
    // A difficulty with no case leaves the interval at 0, so state 1 moves on at once.
    switch (this.CurrentGameData.DifficultyLevel)
    {
      case DifficultyType.Easy:
        shotInterval = 2.8f;
        break;
      case DifficultyType.Normal:
        shotInterval = 2.2f;
        break;
      case DifficultyType.Hard:
        shotInterval = 1.9f;
        break;
    }
    while (this.IsAlive && this.ActivityStatus == Herrick.HerrickActivityType.Firing)
    {
      if (Stage.CanUpdate)
      {
        timer += Time.deltaTime;
        switch (state)
        {
          case 0:
            if (timer >= 0.699999988079071 && this.DistanceToTarget < 0.5)
            {
              aimType = 1;
              this.SoundPlayer.PlaySound(this.VocalSoundArray[5]);
              this.TextTriggerArray[2].Trigger(this.RunnerStage);
              timer = 0.0f;
              ++state;
              break;
            }
            break;
          case 1:
            if (timer >= shotInterval)
            {
              this.ChargeUp.Play();
              timer = 0.0f;
              ++state;
              break;
            }
            break;
          case 2:
            if (timer >= 1.60000002384186)
            {
              this.SoundPlayer.PlaySound(this.VocalSoundArray[0]);
              this.PlayAnimForced(Constants.AnimationStates.Fire, 0.05f);
              timer = 0.0f;
              ++state;
              break;
            }
            break;
          case 3:
            if (timer >= 0.800000011920929)
            {
              ++movementPointSlot;
              if (movementPointSlot == axisTargetArray.Length)
                movementPointSlot = 0;
              this.AxisTarget = axisTargetArray[movementPointSlot];
              timer = 0.0f;
              state = 1;
              break;
            }
            break;
        }
        switch (aimType)
        {
          case 0:
            this.AimAngleTarget = 0.0f;
            break;
          case 1:
            // Turns the direction to Xyla by 90° times FacingDir about the forward axis, then
            // clamps the resulting angle to ±55°.
            Vector2 vector2 = (Vector2) (Quaternion.AngleAxis(90f * (float) this.FacingDir, Vector3.forward) * (Vector3) Calculations.GetDirBetween2Vectors(this.AxisPosition, xylaAxisAttackPoint));
            this.AimAngleTarget = Mathf.Clamp(Calculations.GetAngle(vector2), this.AimAngleLimitLower, this.AimAngleLimitUpper);
            break;
        }
      }
      yield return (object) null;
    }
    // Levels the aim once firing ends, whether by death or by a change of activity.
    this.AimAngleTarget = 0.0f;
  }

  /// <summary>
  /// Fire animation event. It pulls a shot from the pool and fires it from the turret. A shot still
  /// alive after Fire gets a destroy callback, a health bar and a camera shake, and is tracked. The
  /// message is shown after the first pulled shot, even if that shot is not alive.
  /// </summary>
  public override void AE_Fire(int i)
  {
    if (!this.IsAlive)
      return;
    this.ChargeUp.Stop();
    Projectile projectile = this.BigShotPool.PullProjectile();
    if (!((UnityEngine.Object) projectile != (UnityEngine.Object) null))
      return;
    this.Velocity = new Vector3(4f, this.Velocity.y);
    projectile.Fire(this.RunnerStage.GetFlattenedZPosition(this.TurretPoint, this.PersonalForward), this.RunnerStage.GetFlattenedZDir((Vector2) this.TurretDir, this.PersonalForward), this.PersonalForward, this.Turret, AttackerType.Enemy, 0.0f, true, 1f);
    if (projectile.IsAlive)
    {
      projectile.EntityUnregisteredFunction = new EntityFunction(this.ProjectileDestroyed);
      projectile.AddMiniHealthBar(MiniHealthBarWidthType.Medium, new Vector3(0.0f, -2f, 0.0f));
      this.RunnerStage.ShakeCamera(0.15f, 0.2f, (string) null);
      this.SpawnedProjectileList.Add(projectile);
    }
    if (this.HasFiredPlasmaBall)
      return;
    this.HasFiredPlasmaBall = true;
    this.RunnerStage.UISystem.TextManager.ShowMessage("MSG_DestroyPlasma", true, TextAnchor.MiddleCenter);
  }

  /// <summary>
  /// Adds a rotation of half the aim angle, negated, to each gun-arm bone and to the head bone. It
  /// then eases AimAngle toward its target: at a 0.02 s step it closes 10% of the gap.
  /// </summary>
  public override void UpdateFixed()
  {
    for (int index = 0; index < this.GunArmBoneArray.Length; ++index)
      this.GunArmBoneArray[index].transform.Rotate(this.PersonalForward, -this.AimAngle * 0.5f, Space.World);
    this.HeadBone.transform.Rotate(this.PersonalForward, this.AimAngle * -0.5f, Space.World);
    this.AimAngle = Mathf.Lerp(this.AimAngle, this.AimAngleTarget, Time.deltaTime * 5f);
  }

  /// <summary>
  /// In the final phase, it routes into RunNextAction, so any melee trigger there becomes firing.
  /// </summary>
  public override void Attack()
  {
    if (!this.IsFinalPhase)
    {
      this.TurnCheck();
      this.PlayAnimForced(Constants.AnimationStates.AerialAttack, 0.07f);
    }
    else
      this.RunNextAction();
  }

  /// <summary>
  /// Summoning loop. It pauses 0.5 s, flies to 6 right of centre, plays the summon animation, and
  /// spawns guards after 1.8 s. It turns back after 0.6 s. Every 2.5 s while any guard lives it
  /// throws the weapon and waits for the catch. Once no guards remain it waits 0.5 s and calls
  /// RunNextAction.
  /// </summary>
  private IEnumerator RoutineFlyToSummoningPoint()
  {
    int state = 0;
    float timer = 0.0f;
    while (this.IsAlive && this.ActivityStatus == Herrick.HerrickActivityType.Summon)
    {
      if (Stage.CanUpdate)
      {
        timer += Time.deltaTime;
        switch (state)
        {
          case 0:
            if (timer >= 0.5)
            {
              timer = 0.0f;
              ++state;
              break;
            }
            break;
          case 1:
            if (this.DistanceToTarget < 0.5)
            {
              this.HitColliders[0].DamageMultiplier = 1f;
              this.PlayAnim(Constants.AnimationStates.Enemy.Summon, 0.5f);
              this.TurnModule.Turn(0, 0.9f, 0.0f, false, false);
              this.SoundPlayer.PlaySound(this.VocalSoundArray[4]);
              timer = 0.0f;
              ++state;
            }
            else
            {
              // If the final phase begins on the way, it switches to firing instead.
              if (!this.IsFinalPhase)
                break;
              this.RunNextAction();
              break;
            }
            break;
          case 2:
            if (timer >= 1.79999995231628)
            {
              for (int index = 0; index < this.SummonedSpawnTotal; ++index)
              {
                EnemyToken enemySummonToken = this.EnemySummonTokenArray[index];
                // Only tops up to the total. With 1 of 2 guards still alive, index 0 spawns one
                // guard and index 1 is skipped.
                if (this.SpawnedGuardList.Count < this.SummonedSpawnTotal)
                {
                  EnemyControl enemyControl = this.RunnerStage.SpawnEnemy(enemySummonToken.PooledEnemy.EnemyType, enemySummonToken, false);
                  if ((UnityEngine.Object) enemyControl != (UnityEngine.Object) null)
                  {
                    enemyControl.Character.EntityUnregisteredFunction = new EntityFunction(this.SpawnedEnemyDefeated);
                    enemyControl.Activate(true, SpawnType.FlyIn);
                    // Summoned guards carry no blood-metal value.
                    enemyControl.Character.BloodMetalValueCurrent = 0;
                    this.SpawnedGuardList.Add(enemyControl.Character);
                  }
                }
              }
              timer = 0.0f;
              ++state;
              break;
            }
            break;
          case 3:
            if (timer >= 0.600000023841858)
            {
              this.TurnModule.Turn(-1, 0.9f, 0.0f, true, false);
              this.RestoreAnimationState(0.5f);
              timer = 0.0f;
              ++state;
              break;
            }
            break;
          case 4:
            if (this.SpawnedGuardList.Count > 0)
            {
              if (timer > 2.5)
              {
                timer = 0.0f;
                ++state;
                this.WeaponThrowState = 1;
                this.PlayAnimForced(Constants.AnimationStates.Mech.ThrowWeapon, 0.1f);
                break;
              }
              if (!this.IsFinalPhase)
                break;
              this.RunNextAction();
              break;
            }
            timer = 0.0f;
            // State 10 gives a 0.5 s pause before the next action.
            state = 10;
            break;
          case 5:
            if (this.WeaponThrowState == 2)
            {
              timer = 0.0f;
              if (this.SpawnedGuardList.Count > 0)
              {
                state = 4;
                break;
              }
              state = 10;
              break;
            }
            // Holds the mech at the camera-connected version of its position while the weapon is
            // away.
            this.Position = this.RunnerStage.GetCamConnectedPosition(this.transform.position);
            break;
          case 10:
            if (timer >= 0.5)
            {
              this.RunNextAction();
              ++state;
              break;
            }
            break;
        }
      }
      yield return (object) null;
    }
  }

  public override MeleeWeapon GetMeleeWeaponForSwordLock
  {
    get
    {
      return this.Sword;
    }
  }

  /// <summary>
  /// A win pushes the mech back and lands it, then restarts melee after 0.3 s. A loss goes through
  /// LostSwordLock, and RecoverFromSwordLockLoss then leads into summoning.
  /// </summary>
  public override void FinishSwordLock(bool win)
  {
    base.FinishSwordLock(win);
    if (win)
    {
      this.PushAway((Vector3) (Vector2.right * (float) -this.FacingDir), 4f);
      this.StartCoroutine(this.RoutineRestartAttackAfterSwordLockWin());
      this.SetMovementType(MechMovementType.Landing);
    }
    else
      this.RunActivity(Herrick.HerrickActivityType.LostSwordLock);
  }

  private IEnumerator RoutineRestartAttackAfterSwordLockWin()
  {
    yield return (object) new WaitForSeconds(0.3f);
    this.RestoreAnimationState(0.25f);
    this.RunActivity(Herrick.HerrickActivityType.MeleeAttack);
  }

  protected override void RecoverFromSwordLockLoss()
  {
    this.RestoreAnimationState(0.35f);
    this.RunActivity(Herrick.HerrickActivityType.Summon);
  }

  public override void StartSwordLock(float weight)
  {
    this.Sword.StopSlash();
    // The status is set before the base call so that melee-only animation events stop acting
    // during the lock.
    this.RunActivity(Herrick.HerrickActivityType.SwordLocked);
    base.StartSwordLock(weight);
    // Only the first two locks show a tip; the count is also the index into TextTriggerArray.
    if (this.SwordLockCount >= 2)
      return;
    this.StartCoroutine(this.RoutineSwordLockText(this.SwordLockCount));
  }

  private IEnumerator RoutineSwordLockText(int swordLockCount)
  {
    yield return (object) new WaitForSeconds(1f);
    if (Stage.HUDOn)
      this.TextTriggerArray[swordLockCount].Trigger(this.RunnerStage);
  }

  protected override void LoseSwordLock(Vector3 dir, float force)
  {
    base.LoseSwordLock(dir, force);
    this.SoundPlayer.PlaySound(this.VocalSoundArray[5]);
  }

  public override void TurnModuleUpdate(float turnAngle)
  {
    // Yaws the route's right-facing rotation about PersonalUp by the turn angle and applies it
    // through the rigidbody.
    this.Rotation = this.MainRouteData.RotationRight * Quaternion.AngleAxis(turnAngle, this.PersonalUp);
    this.RB.MoveRotation(this.Rotation);
  }

  /// <summary>
  /// The slash, finish and ready events act only during a live melee activity, so late events from
  /// a cancelled attack do nothing.
  /// </summary>
  public override void AE_SlashStart(int i)
  {
    if (!this.IsAlive || this.ActivityStatus != Herrick.HerrickActivityType.MeleeAttack)
      return;
    this.Sword.Slash(MeleeAttackType.Normal, 1f, 1f, false);
    this.SoundPlayer.PlaySound(this.ThrustSoundArray[i]);
  }

  public override void AE_SlashFinish(int i)
  {
    if (!this.IsAlive || this.ActivityStatus != Herrick.HerrickActivityType.MeleeAttack)
      return;
    this.Sword.StopSlash();
  }

  public override void AE_ReadyForNextAttack(int i)
  {
    if (!this.IsAlive || this.ActivityStatus != Herrick.HerrickActivityType.MeleeAttack)
      return;
    this.TurnCheck();
  }

  /// <summary>
  /// Hides the sword and launches a new boomerang copy of the pole-axe from PoleAxeTrans. The throw
  /// direction to the target is clamped between +60 and -60. CaughtAxe runs when it returns.
  /// </summary>
  public override void AE_AttackHit(int i)
  {
    if (!this.IsAlive)
      return;
    this.Sword.SetAsInvisibleForBoomerang();
    Vector2 throwDir = this.EnemyControl.DirToTargetAxisPositionWithAngleLimit((Vector2) this.AxisPosition, BoomerangAngleLimit, -60f);
    this.Boomerang = UnityEngine.Object.Instantiate<GameObject>(this.BoomerangObj).GetComponent<BoomerangWeapon>();
    this.Boomerang.BoomerangGo(this.RunnerStage, this.PoleAxeObj, this, this.RunnerStage.ObjectPool.PTFXPoolDictionary[this.Sword.PooledImpactPTFX.PooledPTFX], this.PoleAxeTrans.transform.position, 1f, this.FacingDir, (Vector3) throwDir, new Vector2(0.6f, 0.35f), 0.35f, new FunctionReturnBool(this.CaughtAxe));
  }

  private bool CaughtAxe()
  {
    // Signals summon state 5 that the throw has ended, and shows the sword again.
    this.WeaponThrowState = 2;
    this.Sword.IsVisible = true;
    return true;
  }

  protected override bool ClashCanResultInSwordLock
  {
    get
    {
      return this.ActivityStatus == Herrick.HerrickActivityType.MeleeAttack;
    }
  }

  /// <summary>
  /// Acts only for event index 0. It counts down AttackCount: from 3, the next two swings play
  /// vocal slots 1 and 2, and reaching 0 hands off to RunNextAction. If the target has died, the
  /// melee activity is restarted instead of swinging.
  /// </summary>
  public override void AE_AttackFinished(int i)
  {
    if (i != 0)
      return;
    this.RestoreAnimationState(0.2f);
    if (!this.IsAlive || this.ActivityStatus != Herrick.HerrickActivityType.MeleeAttack)
      return;
    if (--this.AttackCount > 0)
    {
      if (this.EnemyControl.Target.IsAlive)
      {
        switch (this.AttackCount)
        {
          case 1:
            this.SoundPlayer.PlaySound(this.VocalSoundArray[2]);
            break;
          case 2:
            this.SoundPlayer.PlaySound(this.VocalSoundArray[1]);
            break;
        }
        this.Attack();
      }
      else
        this.RunActivity(Herrick.HerrickActivityType.MeleeAttack);
    }
    else
      this.RunNextAction();
  }

  protected override void SetAllThrustersOff()
  {
    this.ActivateDownwardThruster(false);
  }

  protected override void SetThrustersForFlying()
  {
    this.ActivateDownwardThruster(true);
  }

  protected override void SetThrustersForDashAndSwordLock()
  {
    this.ActivateDownwardThruster(false);
  }

  protected override void SetVisibility(bool isVisible)
  {
    base.SetVisibility(isVisible);
    this.Sword.IsVisible = this.IsVisible;
  }

  protected override void ActivateDownwardThruster(bool com)
  {
    if (com)
      this.DownwardThrusterPTFX.Go((Stage) this.RunnerStage, true);
    else
      this.DownwardThrusterPTFX.Stop(0.2f);
  }

  /// <summary>
  /// Entering phase 1 starts the high-damage effect and halves the damage taken through the first
  /// hit collider.
  /// </summary>
  protected override void SetPhase(int phase)
  {
    base.SetPhase(phase);
    if (phase != 1)
      return;
    this.HighDamagePTFX.Play();
    this.HitColliders[0].DamageMultiplier = 0.5f;
  }

  private void ProjectileDestroyed(Entity projectile)
  {
    if (!this.SpawnedProjectileList.Contains(projectile))
      return;
    this.SpawnedProjectileList.Remove(projectile);
  }

  private void SpawnedEnemyDefeated(Entity guard)
  {
    if (!this.SpawnedGuardList.Contains(guard))
      return;
    this.SpawnedGuardList.Remove(guard);
  }

  /// <summary>
  /// Plays the death sound and stops the effects. It kills all tracked guards and shots, ends the
  /// current activity by setting Dying, and drifts to 5.5 right of centre. Each while loop ends
  /// only because a killed entity leaves its list through the unregister callbacks set when it was
  /// spawned or fired.
  /// </summary>
  protected override void RunDeathAction(DamageData damageData)
  {
    base.RunDeathAction(damageData);
    this.SoundPlayer.PlaySound(this.VocalSoundArray[6]);
    this.HighDamagePTFX.Stop();
    DamageData damageData1 = new DamageData();
    while (this.SpawnedGuardList.Count > 0)
      this.SpawnedGuardList[0].Kill(damageData1);
    while (this.SpawnedProjectileList.Count > 0)
      this.SpawnedProjectileList[0].Kill(damageData1);
    this.ChargeUp.Stop();
    this.AimAngleTarget = 0.0f;
    this.RunActivity(Herrick.HerrickActivityType.Dying);
    this.TargetType = MechTargetType.AxisPosition;
    Vector2 vector2 = (Vector2) (this.BattleCentreAxisPos + Vector3.right * 5.5f);
    this.MoveTo((Vector3) vector2, 4f, (Function) null, (Function) null);
    this.DeathTrigger.Trigger(this.RunnerStage);
  }

  public override void Explode()
  {
    base.Explode();
    this.Sword.Explode(this.RunnerStage, this.CentralPoint, new DamageData());
    // The achievement is unlocked only if Xyla took no damage in this battle.
    if (this.RunnerStage.TherionBattleManager.XylaTookDamage)
      return;
    this.RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_HERRICK);
  }

  /// <summary>
  /// Does nothing if the Energiser module is already owned; otherwise it spawns that module as a
  /// floating item and removes the sword.
  /// </summary>
  protected override void DropWeapon()
  {
    if (this.RunnerStage.CurrentGameData.Modules[ModuleType.Energiser].Owned)
      return;
    this.BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
    this.RunnerStage.SpawnModuleItem(ModuleType.Energiser, this.CentralPoint, -this.PersonalRight, 2.5f, WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer, new FunctionBool(this.BossItemCollected));
    this.Sword.Remove();
  }

  private enum HerrickActivityType
  {
    None,
    MeleeAttack,
    Summon,
    SwordLocked,
    LostSwordLock,
    Firing,
    Dying,
  }
}
