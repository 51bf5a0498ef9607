/*
 * A flying enemy that moves between chasing the player for claw strikes and flying to one side of
 * the screen to fire a spread of tail barbs. A state machine drives the switching.
 * FreeFlightUpdate is handed to the free-flight module as its per-step callback and moves the
 * MeleeAttackChase and FlyToRangedAttack states forward from distances and timers. The AE_
 * animation events fire the claws and barbs and end the MeleeAttack and TailAttack states.
 * SetAction is the one entry for state changes, and it forces Finishing once the enemy has left
 * the bounds or KykrisCocoonDefeated is set. Fly-in spawns instead run a separate timed routine
 * that fires homing plasma.
 */
using System.Collections;
using UnityEngine;

public class PlainsSoldier : FlyingEnemyAdvanced {

    /// <summary>
    /// Smallest horizontal axis gap to the target at which a turn is started, so nothing flips
    /// around while nearly level with it.
    /// </summary>
    private const float TurnDistanceLimit = 0.5f;
    /// <summary>
    /// Used both as the length of ordinary turns and as the knockback time for super-powerful hits.
    /// </summary>
    private const float TurnDuration = 0.45f;

    [SerializeField]
    private MeleeWeapon[] ClawArray = default;

    [SerializeField]
    private ChargeUpFX ChargeUp = default;

    [SerializeField]
    private SoundData EntranceSound = default;

    [SerializeField]
    private SoundData ReadyToFireSound = default;

    [SerializeField]
    private SoundData FireSound = default;

    [SerializeField]
    private FreeFlightModule FFM = default;

    [SerializeField]
    private FrozenFallModule FrozenFallModule = default;

    /// <summary>
    /// Velocity state for SmoothDampAngle, which takes it by ref. It therefore has to be a field
    /// rather than a property, and it must persist between steps.
    /// </summary>
    private float PitchAngleVel;

    /// <summary>
    /// Below this distance to the target, the ranged approach and the end of a melee attack both go
    /// back to chasing.
    /// </summary>
    private const float TriggerAttackDistance = 4;

    private SoldierActionState ActionState { get; set; }

    /// <summary>
    /// Counts up only while in MeleeAttackChase. SetActionTimeLimit resets it.
    /// </summary>
    private float ActionTimeCounter { get; set; }

    private float ActionTimeLimit { get; set; }

    /// <summary>
    /// Set once by WentOutOfBounds and never cleared in this class. From then on, every SetAction
    /// call becomes Finishing.
    /// </summary>
    private bool HasGoneOutOfBounds { get; set; }

    /// <summary>
    /// Eased toward PitchAngleTarget on each free-flight step and applied as the X rotation of
    /// SwivelTrans.
    /// </summary>
    private float PitchAngle { get; set; }
    private float PitchAngleTarget { get; set; }

    protected virtual float PitchAngleTime => 0.3f;
    protected virtual float PitchAngleLimit => 45;

    protected override float CircularMotionSpeed => 100;
    protected override float CircularMotionRadius => 0.5f;
    protected override float CircularMotionElipseY => 1f;

    /// <summary>
    /// Either +1 or -1, always the side opposite the target's ScreenSide, chosen when
    /// FlyToRangedAttack starts.
    /// </summary>
    private int TargetScreenSide { get; set; }
    /// <summary>
    /// Marks that the enemy arrived, turned away and is now facing back across the screen, so the
    /// next arrival check goes straight to TailAttack. SetAction clears it.
    /// </summary>
    private bool IsReadyForTailAttack { get; set; }

    /// <summary>
    /// Publicly settable. Once true, the next SetAction goes to Finishing whatever state was asked
    /// for.
    /// </summary>
    public bool KykrisCocoonDefeated { get; set; }

    /// <summary>
    /// Set from the difficulty in Initiate. If no case matches, it stays 0 and AE_AttackHit fires
    /// no barbs.
    /// </summary>
    private int BarbTotal { get; set; }
    private float BarbAngleSpacing { get; set; }

    public override bool ClashesOnCriticalHits => false;

    /// <summary>
    /// Passes the stage to each claw and to the charge-up effect, then picks the tail-barb count
    /// and angle spacing from the difficulty.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage) {
        base.Initiate(runnerStage);
        foreach (MeleeWeapon claw in ClawArray) {
            claw.Initiate(runnerStage, this);
        }
		ChargeUp.BaseInitiate(runnerStage);

		// For example, Hard gives 4 barbs 17.5 degrees apart, while Easy gives 2 barbs 25 degrees
		// apart.
		switch (this.CurrentGameData.DifficultyLevel) {
			case DifficultyType.Easy:
				BarbTotal = 2;
				BarbAngleSpacing = 25f;
				break;
			case DifficultyType.Normal:
				BarbTotal = 3;
				BarbAngleSpacing = 25f;
				break;
			case DifficultyType.Hard:
				BarbTotal = 4;
				BarbAngleSpacing = 17.5f;
				break;
		}
	}

    /// <summary>
    /// A Special spawn parks the enemy, hanging, at the token's pose with a no-op fixed update. A
    /// FlyIn spawn moves it in a straight line along MainRouteRight at 15 times the token's speed
    /// multiplier while RoutineFastFlyingShot runs.
    /// </summary>
    public override void Spawn(SpawnType spawnType) {
        base.Spawn(spawnType);

        switch (spawnType) {
            case SpawnType.Special:
                FixedUpdateFunction = WaitingFunction;
                // The flight position, Position3D and the transform are all set to the token so
                // that every position source agrees from the first step.
                FlightPos = EnemyToken.transform.position;
                Position3D = FlightPos;
                transform.position = FlightPos;

                Rotation = EnemyToken.transform.rotation;
                transform.rotation = Rotation;
                PlayAnim(Constants.AnimationStates.Enemy.Hang);
                break;
            case SpawnType.FlyIn:
                SetLinearMovement(
                    EnemyToken.transform.position,
                    MainRouteRight,
                    new LineMovementData(
                        StraightLineGroupSpawnType.ConstantSpeed,
                        0f,
                        15f * EnemyToken.SpeedMultiplier,
                        0f,
                        Vector2.zero
                    ),
                    MainRouteUp,
                    MainRouteRight,
                    MainRouteForward
                );
                PlayAnim(Constants.AnimationStates.Enemy.Dive);
                SoundPlayer.PlaySound(EntranceSound);
                StartCoroutine(RoutineFastFlyingShot());
                break;
        }
    }

    /// <summary>
    /// Empty fixed update that keeps the hanging enemy in place until something replaces
    /// FixedUpdateFunction.
    /// </summary>
    private void WaitingFunction() {

    }

    private void SetActionTimeLimit() {
        ActionTimeCounter = 0;
        // Chasing gives up and switches to the ranged approach after a random 3.5 to 5 seconds.
        ActionTimeLimit = Random.Range(3.5f, 5f);
    }

    /// <summary>
    /// Registers FreeFlightUpdate as the per-step callback and WentOutOfBounds as the out-of-bounds
    /// callback. The barricade comes from the token when there is one and is null otherwise. Then
    /// the fly-in starts.
    /// </summary>
    public override void InitiateSingularFlyer(RunnerStage runnerStage, FlyingEnemySpawnData spawnData, EnemySpawnTrigger enemySpawnTrigger) {
        base.InitiateSingularFlyer(runnerStage, spawnData, enemySpawnTrigger);

        MovementBarricade barricade = null;

        if (EnemyToken != null) {
            barricade = EnemyToken.Barricade;
        }

        FFM.Initiate(FreeFlightUpdate, WentOutOfBounds, barricade);
        StartCoroutine(RoutineFlyToStartPosition());
    }

    /// <summary>
    /// Eases from the current flight position to the spawn screen point along a downward-dipping
    /// arc, then begins the activity. The end point is recomputed on every step because it is
    /// derived from a screen point.
    /// </summary>
    private IEnumerator RoutineFlyToStartPosition() {
        float speed = 7;
        Vector3 flightPosStart = FlightPos;
        TargetRotation = Quaternion.AngleAxis(CamSwivel + 90 * FacingDir, PersonalUp);
        Quaternion startRotation = EnemyToken.transform.rotation;

        PlayAnim(Constants.AnimationStates.Fly, 2f);
        SoundPlayer.PlaySound(EntranceSound);

        float timer = 0;

        while (timer < 1 && IsAlive) {
            if(Stage.CanUpdate) {
                Vector3 endFlightPos = GetWorldPositionFromScreenPoint(SpawnData.SpawnPos, Vector2.zero);
                float distance = Vector3.Distance(flightPosStart, endFlightPos);

                // For example, a distance of 8 gives a scale of -2, so the path sags 2 units below
                // the straight line at its midpoint. The total time is 8/7, about 1.14 seconds,
                // which is raised by the clamp to 2 seconds.
                float distanceMultiplier = distance * -0.25f;

                float totalTime = Mathf.Clamp(distance / speed, 2, float.PositiveInfinity);

                // The total time is recomputed every step along with the end point, so the timer
                // always advances by deltaTime divided by the current total.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / totalTime);
                float timerEase = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                float timerYMultiplier = 0;

                // Builds a triangle that rises from 0 to 1 at the halfway point and falls back to
                // 0, so the vertical offset is zero at both ends.
                if(timer < 0.5f) {
                    timerYMultiplier = timer * 2;
                } else {
                    timerYMultiplier = 1 - ((timer - 0.5f) * 2);
                }

                float yPosOffset = Calculations.GetEaseValue(timerYMultiplier, EaseType.EaseInOutSine) * distanceMultiplier;

                FlightPos = Vector3.Lerp(flightPosStart, endFlightPos, timerEase) + (Vector3.up * yPosOffset);

                Rotation = Quaternion.Slerp(startRotation, TargetRotation, timerEase);
            }
            // While Stage.CanUpdate is false, the loop keeps waiting without advancing the timer.
            yield return RunnerStage.YieldFixedUpdate;
        }

        // Only a living enemy goes on to its first activity.
        if(IsAlive) {
            RunActivity();
        }
    }

    private void SetAction(SoldierActionState actionState) {
        if(HasGoneOutOfBounds || KykrisCocoonDefeated) {
            actionState = SoldierActionState.Finishing;
        }

        // Any state change cancels a pending tail-attack readiness.
        IsReadyForTailAttack = false;
        ActionState = actionState;

        switch (actionState) {
            case SoldierActionState.MeleeAttackChase:
                // Returns to full speed over 0.5 seconds, starts a fresh chase clock and targets
                // the player directly with no offset.
                FFM.ChangeSpeedMultiplier(1, 0.5f);
                SetActionTimeLimit();
                FFM.TargetAxisOffset = Vector3.zero;
                FFM.SetTargetMode(FreeFlightTargetMode.Player);
                break;
            case SoldierActionState.MeleeAttack:
                // Slows to 0.4. The actual claw hits come from the AE_Slash animation events.
                PlayAnim(Constants.AnimationStates.AerialAttack, 0.05f);
                FFM.ChangeSpeedMultiplier(0.4f, 0.3f);
                break;
            case SoldierActionState.FlyToRangedAttack:
                FFM.ChangeSpeedMultiplier(1, 0.5f);
                FFM.SetTargetMode(FreeFlightTargetMode.World);
                PitchAngleTarget = 0;

                // Mirrors the spawn X so that its sign matches TargetScreenSide. For example, with
                // the target on side 1, TargetScreenSide is -1 and a spawn X of 3 becomes -3.
                Vector3 endPos = SpawnData.SpawnPos;

                TargetScreenSide = 1;

                if (EnemyControl.Target.ScreenSide == 1) {
                    TargetScreenSide = -1;
                }

                if (TargetScreenSide == 1) {
                    if (SpawnData.SpawnPos.x < 0) {
                        endPos.x = -endPos.x;
                    }
                } else {
                    if (SpawnData.SpawnPos.x > 0) {
                        endPos.x = -endPos.x;
                    }
                }


                // The chosen point is converted to a screen position and used as the world-mode
                // target offset.
                FFM.TargetAxisOffset = RunnerStage.GetScreenPos(endPos);
                break;
            case SoldierActionState.TailAttack:
                // Only charges up here. The barbs are fired later by AE_AttackHit.
                SoundPlayer.PlaySound(ReadyToFireSound, CentralPoint);
                PlayAnim(Constants.AnimationStates.Enemy.TailAttack, 0.05f);
                PitchAngleTarget = 0;
                ChargeUp.Play();
                break;
            case SoldierActionState.Finishing:
                PitchAngleTarget = 0;
                StartCoroutine(RoutineFinish());
                break;
        }
    }

    /// <summary>
    /// Brings the speed to zero over 0.5 seconds. Then, if still alive, it hands the enemy from
    /// free flight back to camera-relative flight at its current transform position and flies it
    /// away based on its facing direction.
    /// </summary>
    private IEnumerator RoutineFinish() {
        FFM.ChangeSpeedMultiplier(0, 0.5f);
        yield return new WaitForSeconds(0.5f);

        if(IsAlive) {
            PlayAnim(Constants.AnimationStates.Enemy.Dive, 0.5f);

            MoveSpeed = 1;

            // Resynced from the transform because free flight has been moving the body
            // independently of FlightPos.
            FlightPos = transform.position;
            Position3D = FlightPos;

            FixedUpdateFunction = UpdateCameraFlightMovement;
            FFM.EnableFreeFlight(false);

            UpdateFlyAwayActivityFromFacingDir();
            ActivityFinished();
        }
    }

    public override MeleeWeapon GetMeleeWeaponForSwordLock => ClawArray[0];

    /// <summary>
    /// Runs once per free-flight step. State decisions are made only while no turn is in progress,
    /// but the pitch smoothing at the end always runs.
    /// </summary>
    public void FreeFlightUpdate() {
        switch (ActionState) {
            case SoldierActionState.MeleeAttackChase:
                ActionTimeCounter += Time.deltaTime;

                if (!TurnModule.IsTurning) {
                    Vector2 dirToTarget = EnemyControl.DirToTargetAxisPositionWithAngleLimit(AxisPosition, PitchAngleLimit, -PitchAngleLimit);

                    if(FacingDir == 1) {
                        // The sign of the target angle is flipped for the other facing direction,
                        // so the pitch is measured the same way on both sides.
                        PitchAngleTarget = 90 - Calculations.GetAngle(dirToTarget);
                    } else {
                        PitchAngleTarget = 90 + Calculations.GetAngle(dirToTarget);
                    }
                    

                    if (ActionTimeCounter < ActionTimeLimit) {
                        // The strike range grows with closing speed. For example, with a DOT of
                        // 1.5 the attack starts under 6 units, and only while the enemy is moving
                        // toward the target.
                        if(FFM.TargetDistance < 3 + (FFM.DOTVelocityToTarget * 2) && FFM.DOTVelocityToTarget > 0) {
                            SetAction(SoldierActionState.MeleeAttack);
                        }

                        // Turns around only when not facing the target and more than 0.5 units
                        // away from it horizontally.
                        if (!FFM.IsFacingTarget && FFM.AxisDistanceFromTargetAbs.x > TurnDistanceLimit) {
                            TurnModule.Turn(-FacingDir, TurnDuration);
                        }
                    } else {
                        SetAction(SoldierActionState.FlyToRangedAttack);
                    }
                }
                break;
            case SoldierActionState.FlyToRangedAttack:
                if (!TurnModule.IsTurning) {
                    // Keeps turning toward the target on the way, except once tail-ready, when it
                    // must keep its turned-away facing.
                    if (!IsReadyForTailAttack && !EnemyControl.IsFacingTarget && EnemyControl.DistanceToTargetAxisX > TurnDistanceLimit) {
                        TurnModule.Turn(-FacingDir, TurnDuration);
                    }

                    // Counts as arrived when within 1.5 units, when a wall blocks the way, or on
                    // the step after the tail-ready turn. The wall flag is cleared so that it only
                    // triggers once.
                    if(FFM.TargetDistance < 1.5f || FFM.FoundWallOnWayToDestination || IsReadyForTailAttack) {
                        FFM.FoundWallOnWayToDestination = false;

                        if (!IsReadyForTailAttack) {
                            // Slows down on the first arrival only, not again on the tail-ready
                            // pass.
                            FFM.ChangeSpeedMultiplier(0.15f, 0.2f);
                        }

                        // A close target goes back to chasing. If the enemy is still facing toward
                        // its own side, it turns to face across the screen and waits one pass.
                        // Otherwise the tail attack starts.
                        if (EnemyControl.DistanceToTarget < TriggerAttackDistance) {
                            SetAction(SoldierActionState.MeleeAttackChase);
                        } else if(TargetScreenSide == FacingDir) {
                            TurnModule.Turn(-TargetScreenSide, 0.2f);
                            IsReadyForTailAttack = true;
                        } else {
                            SetAction(SoldierActionState.TailAttack);
                        }
                    } 
                }
                break;
        }

        // Applied every step in every state, with the swivel's yaw fixed at 180 degrees.
        PitchAngle = Mathf.SmoothDampAngle(PitchAngle, PitchAngleTarget, ref PitchAngleVel, PitchAngleTime);
        SwivelTrans.transform.localEulerAngles = new Vector3(PitchAngle, 180f, 0);

    }

    /// <summary>
    /// Only the first report acts. In the MeleeAttack or TailAttack states the flag is just stored,
    /// and Finishing follows at the next SetAction, for example from AE_AttackFinished.
    /// </summary>
    private void WentOutOfBounds(Vector2Int side) {
        if(!HasGoneOutOfBounds) {
            HasGoneOutOfBounds = true;

            if (ActionState == SoldierActionState.FlyToRangedAttack || ActionState == SoldierActionState.MeleeAttackChase) {
                SetAction(SoldierActionState.Finishing);
            }
        }
    }

    /// <summary>
    /// Fires one homing plasma shot per difficulty threshold. Each shot charges for 0.8 seconds
    /// once the gap between the enemy's axis X and the stage's drops below the current threshold.
    /// For example, on Normal it charges at 6.5, fires, then waits for the gap to fall below 0 and
    /// fires once more.
    /// </summary>
    private IEnumerator RoutineFastFlyingShot() {
        int attackCurrent = 0;
        float[] axisFireStart = null;

		switch (this.CurrentGameData.DifficultyLevel) {
			case DifficultyType.Easy:
				axisFireStart = new float[] { 3f };
				break;
			case DifficultyType.Normal:
				axisFireStart = new float[] { 6.5f, 0f };
				break;
			case DifficultyType.Hard:
				axisFireStart = new float[] { 8.5f, 3.5f, -1.5f };
				break;
		}

		int attackState = 0;
        float attackCounter = 0;

        while (IsAlive && attackState < 2) {
            if(Stage.CanUpdate) {
                switch (attackState) {
                    case 0:
                        if ((AxisPosition.x - RunnerStage.AxisPosition.x) < axisFireStart[attackCurrent]) {
                            attackState++;
                            ChargeUp.Play();
                        }
                        break;
                    case 1:
                        attackCounter += Time.deltaTime;

                        if (attackCounter >= 0.8f) {
                            Vector3 firePos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
                            Vector3 fireDir = -PersonalRight;
                            RunnerStage.FirePooledProjectile(PooledProjectileType.YellowHomingPlasma, firePos, fireDir, PersonalForward, Turret, AttackerType.Enemy);
                            ChargeUp.Stop();
                            attackCounter = 0;

                            attackCurrent++;

                            if (attackCurrent >= axisFireStart.Length) {
                                attackState++;
                            } else {
                                attackState = 0;
                            }
                        }
                        break;
                }
            }

            // Steps every frame rather than every fixed update, so the 0.8-second charge is
            // measured in frame time.
            yield return null;
        }

    }
    /// <summary>
    /// Switches on free flight before entering the chosen attack state, because FreeFlightUpdate
    /// drives those states.
    /// </summary>
    protected override void RunAttackAction(FlyingEnemyAttackType attackType, FlyingEnemyActivityData previousActivityData) {
        FFM.EnableFreeFlight(true);

        switch (attackType) {
            case FlyingEnemyAttackType.Ranged:
                SetAction(SoldierActionState.FlyToRangedAttack);
                break;

            case FlyingEnemyAttackType.Melee:
                SetAction(SoldierActionState.MeleeAttackChase);
                break;
        }
    }

    public override void AE_SlashStart(int i) {
        if(IsAlive) {
            foreach (MeleeWeapon claw in ClawArray) {
                claw.Slash(MeleeAttackType.Normal, 1, 1, true);
            }
        }
    }

    public override void AE_SlashFinish(int i) {
        if (IsAlive) {
            foreach (MeleeWeapon claw in ClawArray) {
                claw.StopSlash();
            }
        }
    }

    /// <summary>
    /// Fires BarbTotal barbs from the turret point. Each barb is rotated about MainRouteForward
    /// from the swivel's backward direction by an angle that Calculations.GetSpacedPosition gives
    /// for its index.
    /// </summary>
    public override void AE_AttackHit(int i) {
        if(IsAlive) {
            SoundPlayer.PlaySound(FireSound, transform.position);
            ChargeUp.Stop();

            Vector3 fireDir = RunnerStage.GetFlattenedZDir(-SwivelTrans.transform.forward, PersonalForward);
            Vector3 firePos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);

			for (int i2 = 0; i2 < BarbTotal; i2++) {
				bool useAsReference = false;

				// Only the first barb of each volley is flagged as the reference.
				if (i2 == 0) {
					useAsReference = true;
				}

				Vector3 barbFireDir = Quaternion.AngleAxis(Calculations.GetSpacedPosition(i2, BarbTotal, BarbAngleSpacing), MainRouteForward) * fireDir;

				RunnerStage.FirePooledProjectile(PooledProjectileType.HiveBarb, firePos, barbFireDir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed, useAsReference);
			}
        }
    }

    /// <summary>
    /// After a melee swing, the enemy chases again if the target is close and otherwise heads off
    /// to fire. After a tail attack, it always chases again, which also restarts the chase clock.
    /// </summary>
    public override void AE_AttackFinished(int i) {
        if(IsAlive) {
            PlayAnim(Constants.AnimationStates.Fly, 0.1f);

            switch (ActionState) {
                case SoldierActionState.MeleeAttack:
                    if (EnemyControl.DistanceToTarget < TriggerAttackDistance) {
                        SetAction(SoldierActionState.MeleeAttackChase);
                    } else {
                        SetAction(SoldierActionState.FlyToRangedAttack);
                    }
                    break;
                case SoldierActionState.TailAttack:
                    SetAction(SoldierActionState.MeleeAttackChase);
                    break;
            }
        }
    }

    public override void TurnModuleUpdate(float turnAngle) {
        // Uses the same CamSwivel-plus-90 convention as the fly-in target rotation, with the turn
        // module supplying the swing angle.
        Rotation = Quaternion.AngleAxis((CamSwivel + turnAngle) + 90, PersonalUp);
        RB.MoveRotation(Rotation);
    }

    public override void Freeze(bool freeze) {
        FFM.Freeze(freeze);

        if (freeze) {
            // Freezing sets HP to zero.
            HP = 0;
        }
    }

    /// <summary>
    /// Knockback defaults to force 4 for 0.3 seconds, and to 6 for 0.45 seconds when
    /// super-powerful. Thrusts use a lighter push of 2 for 0.2 seconds. Weak impacts and below push
    /// nothing, which relies on the order of the enum values.
    /// </summary>
    protected override void NonLethalDamageTaken(DamageData damageData) {
        base.NonLethalDamageTaken(damageData);

        float force = 4;
        float time = 0.3f;

        if (damageData.ImpactLevel == ImpactLevelType.SuperPowerful) {
            force = 6;
            time = TurnDuration;
        }

        if (damageData.ImpactLevel > ImpactLevelType.Weak) {
            if (damageData.AttackType != AttackType.Thrust) {
                FFM.ForceVelocity(damageData.HitDir3D * force, time, 0.4f);
            } else {
                FFM.ForceVelocity(damageData.HitDir3D * 2, 0.2f, 0.2f);
            }
        }
    }

    public override void ReceivedClash(Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength) {
        foreach (MeleeWeapon claw in ClawArray) {
            claw.ClashInternal();
        }

        // Every claw clash is ended, and the enemy is pushed backward at 6 along the opposite of
        // its facing.
        FFM.ForceVelocity(PersonalRight * -FacingDir * 6, 0.15f, 0.6f);
    }

    protected override void RunDeathAction(DamageData damageData) {
        bool hasMeltedIce = false;

        // The frozen check is made before the base death handling runs, and its result picks the
        // branch at the end.
        if(BurnHandler.BurnState == BurnStateType.Frozen) {
            BurnHandler.BurnState = BurnStateType.FrozenFall;
            hasMeltedIce = true;
        }

        base.RunDeathAction(damageData);
        FFM.EnableTerrainCollider(false);

        DropItem(CentralPoint);

        foreach (MeleeWeapon claw in ClawArray) {
            claw.CancelSlash();
        }

        ChargeUp.Remove();

        if(!hasMeltedIce) {
            ExplodeParts(damageData, false);
            Destroy(gameObject);
        } else {
            // Tints the mesh, stops control and turning, and unlocks every rigidbody axis so the
            // frozen fall module can tumble the body, using the damage that caused the freeze.
            MeshFX.MeshList[0].Renderer.material.SetColor("_Color", new Color(0, 0, 1, 1));

            EnemyControl.Activate(false, SpawnType.Instant);
            TurnModule.ForceStop();
            RB.constraints = RigidbodyConstraints.None;
            FrozenFallModule.Go(BurnHandler.BurnOrFreezeTriggerDamageData);
        }
    }

    /// <summary>
    /// Shatters the frozen body with empty damage data and removes it.
    /// </summary>
    public override void FrozenExplosion() {
        ExplodeParts(new DamageData(), false);
        Destroy(gameObject);
    }

    private enum SoldierActionState {
        /// <summary>
        /// The default state until the first SetAction call.
        /// </summary>
        None,
        MeleeAttackChase,
        MeleeAttack,
        FlyToRangedAttack,
        TailAttack,
        Finishing
    }
}
