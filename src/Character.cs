using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of the player and of every enemy: an Entity that is driven by an EnemyControl, can be
/// pooled, spawns at its token, faces and turns, locks swords and receives the animation events.
/// </summary>
public class Character : Entity {
    #region Properties

    private const string ROUTINE_CHANGE_ANIMATOR_VARIABLE = "RoutineChangeAnimatorVariable";
    private const string ROUTINE_RETURN_TO_POOL = "RoutineReturnToPool";

    // component references
    public EnemyControl EnemyControl;
    public TurnModule TurnModule;
    public Transform SwivelTrans;
    public Transform Turret;
    public List<BodyPart> BodyPartList;

    public float ProjectileSpeed;
    public SoundData DeathSound;

    public EnemyToken EnemyToken {
        // The player and other characters without an EnemyControl have no token.
        get { return EnemyControl != null ? EnemyControl.EnemyToken : null; }
    }

    public Vector3 TurretPoint {
        get { return Turret.position; }
    }

    public Vector3 TurretDir {
        get { return Turret.forward; }
    }

    /// <summary>
    /// Run by the subclasses in their own fixed updates; the movement modules swap it.
    /// </summary>
    public Function FixedUpdateFunction {
        get; set;
    }

    public virtual Quaternion Rotation {
        get; set;
    }

    /// <summary>
    /// Push added on top of Velocity by outside forces, such as a tentacle's boost or a weapon's
    /// recoil.
    /// </summary>
    public Vector3 VelocityExtra {
        get; set;
    }

    public Vector2 GroundedPosition {
        get; set;
    }

    protected virtual float SwivelAngle {
        get; set;
    }

    protected float SwivelAngleTarget {
        get; set;
    }

    /// <summary>
    /// The facing given in Initiate. 0 faces the camera.
    /// </summary>
    protected virtual int SetFacingDirOnSpawn {
        get { return 1; }
    }

    /// <summary>
    /// When set, a pooled character goes back to its pool a frame after it is unregistered.
    /// Characters that play out their death first clear it and return through EnemyControl
    /// themselves.
    /// </summary>
    protected virtual bool AutoReturnToPool {
        get { return true; }
    }

    protected virtual bool AutoMakeVisibleWhenRestoringFromPool {
        get { return true; }
    }

    /// <summary>
    /// When set, Explode drops the token's item at the explosion point.
    /// </summary>
    protected virtual bool DropItemOnExplode {
        get { return true; }
    }

    protected bool CanUpdate {
        get { return Stage.CanUpdate; }
    }

    protected BossItemCollectState BossWeaponCollectState {
        get; set;
    }

    #endregion

    #region initiate

    public override void Initiate(RunnerStage runnerStage) {
        base.Initiate(runnerStage);
        FacingDir = SetFacingDirOnSpawn;
        if (BodyPartList != null) {
            foreach (BodyPart bodyPart in BodyPartList) {
                bodyPart.Parent = this;
                bodyPart.Initiate(runnerStage);
            }
        }
    }

    /// <summary>
    /// Runs once, when the pool makes this character. IsPooled is set first, so Initiate and its
    /// overrides already see it.
    /// </summary>
    public virtual void InitiatePooled(RunnerStage runnerStage) {
        IsPooled = true;
        Initiate(runnerStage);
        if (ExplodingPartManager) {
            ExplodingPartManager.InitiatePooled();
        }
    }

    /// <summary>
    /// Puts a pooled character back to the state of a fresh one, before it is spawned again.
    /// </summary>
    public virtual void RestoreFromPool() {
        IsAlive = true;
        HP = HPMax;
        BloodMetalValueCurrent = BloodMetalValue;
        if (Animator) {
            Animator.enabled = true;
        }
        if (AutoMakeVisibleWhenRestoringFromPool) {
            IsVisible = true;
        }
        // After IsAlive, since colliders are not enabled on a dead entity.
        EnableAllColliders(true);
        if (ExplodingPartManager) {
            ExplodingPartManager.RestorePooled();
        }
    }

    /// <summary>
    /// Called once a pulled character is linked to its token. A member of an enemy group reports
    /// its death and removal to the group.
    /// </summary>
    public virtual void GoPooled() {
        if (EnemyToken != null && EnemyToken.EnemyGroup != null) {
            EnemyToken.EnemyGroup.SetDeathAndUnregisterFunctions(this);
        }
    }

    /// <summary>
    /// A token enemy starts where its token stands.
    /// </summary>
    public virtual void Spawn(SpawnType spawnType) {
        if (EnemyToken != null) {
            SetPosition3D(EnemyToken.transform.position);
        }
    }

    /// <summary>
    /// Called when EnemyControl stops the updates, for what a subclass has to switch off with them.
    /// </summary>
    public virtual void Deactivate() {
    }

    public virtual void EnableActions(bool com) {
    }

    public virtual void StartTokenAction(bool com) {
    }

    public virtual void SetAsStationaryEnemy(Vector3 forward) {
    }

    public virtual void LaunchSelf() {
    }

    #endregion

    #region updates

    /// <summary>
    /// Checks the view every frame while alive, and after death too when CheckIfInViewAfterDeath
    /// is set.
    /// </summary>
    public override void UpdateNonFixed() {
        base.UpdateNonFixed();
        if (IsAlive || CheckIfInViewAfterDeath) {
            CheckIfInView();
        }
    }

    public virtual void UpdateRotation() {
    }

    #endregion

    #region position and physics

    /// <summary>
    /// Turns a screen point into a world point. The screen point runs from -1 to 1 across the
    /// screen and offset is in world units, both along PersonalRight and PersonalUp; depthZ pushes
    /// the point along PersonalForward. Without addRoutePosition the point is relative to the
    /// route position. With scaleWithDepth the screen widens with depth, by 0.75 a unit
    /// horizontally and 0.5 vertically, as the screen's edges do.
    /// </summary>
    protected Vector3 GetWorldPositionFromScreenPoint(Vector2 screenPoint, Vector2 offset, bool addRoutePosition = true, float depthZ = 0f, bool scaleWithDepth = false) {
        Vector2 screenSizeHalf = RunnerStage.ScreenController.ScreenSizeHalf;
        if (scaleWithDepth && depthZ > 0f) {
            screenSizeHalf += new Vector2(depthZ * 0.75f, depthZ * 0.5f);
        }
        Vector2 point = new Vector2(screenPoint.x * screenSizeHalf.x, screenPoint.y * screenSizeHalf.y) + offset;
        Vector3 pos = PersonalRight * point.x + PersonalUp * point.y + PersonalForward * depthZ;
        if (addRoutePosition) {
            pos += MainRouteData.Position;
        }
        return pos;
    }

    /// <summary>
    /// true hands the body to the physics engine; false makes it kinematic, moved by the
    /// character alone.
    /// </summary>
    public void SetRBMovementMode(bool physicsMode) {
        RB.isKinematic = !physicsMode;
    }

    /// <summary>
    /// Holds the body on the route's plane: a route running along the world x or z axis freezes
    /// the other one. freezeRotation also stops the body turning from collisions.
    /// </summary>
    public void SetConstraintsFromRightDir(Vector3 right, bool freezeRotation = false) {
        RigidbodyConstraints constraints = RigidbodyConstraints.None;
        if (Mathf.Approximately(Mathf.Abs(right.x), 1f)) {
            constraints = RigidbodyConstraints.FreezePositionZ;
        } else if (Mathf.Approximately(Mathf.Abs(right.z), 1f)) {
            constraints = RigidbodyConstraints.FreezePositionX;
        }
        if (freezeRotation) {
            constraints |= RigidbodyConstraints.FreezeRotation;
        }
        RB.constraints = constraints;
    }

    /// <summary>
    /// The rotation a spline movement module gives this character for its path's rotation.
    /// </summary>
    public virtual Quaternion GetSplineMovementRotation(Quaternion pathRotation) {
        return pathRotation;
    }

    /// <summary>
    /// A grabbed character is carried by the grabber, so its own movement stops.
    /// </summary>
    public virtual void BecomeGrabbed() {
        Velocity = Vector3.zero;
    }

    public virtual void OrbiterSetup(Vector3 orbitCentre, Vector3 up, Vector3 right, Vector3 forward, int orbitDir, bool canFire) {
        PersonalUp = up;
        PersonalRight = right;
        PersonalForward = forward;
    }

    public virtual void UpdateOrbitMovement(Vector3 pos, Quaternion rot, float angularSpeed, float angle, float distanceMultiplier) {
        Position3D = pos;
        RB.MovePosition(pos);
        RB.MoveRotation(rot);
    }

    #endregion

    #region facing and turning

    /// <summary>
    /// Faces dir and aims the swivel at it; UpdateRotation or a subclass eases towards the target.
    /// </summary>
    public virtual void SetFacingDir(int dir) {
        FacingDir = dir;
        SwivelAngleTarget = GetSwivelAngleTargetFromFacingDir(dir, false);
    }

    /// <summary>
    /// Faces dir at once, with the swivel already there.
    /// </summary>
    public virtual void ForceFacingDir(int dir) {
        SetFacingDir(dir);
        SwivelAngle = SwivelAngleTarget;
    }

    /// <summary>
    /// Facing 1 gives 0 degrees, -1 gives 180 and 0, facing the camera, gives 90. With
    /// useNegativeAngles they run 0 to -180 instead, as the TurnModule's turn angle does.
    /// </summary>
    protected float GetSwivelAngleTargetFromFacingDir(int facingDir, bool useNegativeAngles) {
        float angle = (1 - facingDir) * 90f;
        if (useNegativeAngles) {
            angle = -angle;
        }
        return angle;
    }

    /// <summary>
    /// Called by the TurnModule on every step of a turn with the swivel angle it has reached.
    /// </summary>
    public virtual void TurnModuleUpdate(float turnAngle) {
    }

    #endregion

    #region sword lock

    public virtual void StartSwordLock(float weight) {
        PlayAnim(Constants.AnimationStates.Mech.SwordLock);
        Animator.SetFloat(Constants.AnimatorVariables.SwordLock, weight);
    }

    public virtual void UpdateSwordLock(float weight) {
    }

    public virtual void FinishSwordLock(bool win) {
        if (win) {
            PlayAnim(Constants.AnimationStates.Mech.SwordLockWin);
        } else {
            PlayAnim(Constants.AnimationStates.Mech.SwordLockLose);
        }
    }

    #endregion

    #region animation

    /// <summary>
    /// Eases a float of the Animator to targetValue over changeDuration seconds; a new change
    /// replaces the running one.
    /// </summary>
    protected void ChangeAnimatorVariable(string animatorVariable, float targetValue, float changeDuration) {
        StopCoroutine(ROUTINE_CHANGE_ANIMATOR_VARIABLE);
        StartCoroutine(ROUTINE_CHANGE_ANIMATOR_VARIABLE, new ChangeAnimatorVariableData(animatorVariable, targetValue, changeDuration));
    }

    private IEnumerator RoutineChangeAnimatorVariable(ChangeAnimatorVariableData data) {
        float startValue = Animator.GetFloat(data.AnimatorVariable);
        float timer = 0f;
        while (timer < 1f) {
            if (Stage.CanUpdate) {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / data.ChangeDuration);
                Animator.SetFloat(data.AnimatorVariable, Mathf.Lerp(startValue, data.TargetValue, timer));
            }
            yield return null;
        }
    }

    // Animation events, sent by the Animator by name.
    public virtual void AE_AttackHit(int i) {
    }

    public virtual void AE_AttackFinished(int i) {
    }

    public virtual void AE_SlashStart(int i) {
    }

    public virtual void AE_SlashFinish(int i) {
    }

    public virtual void AE_AnimEvent(int i) {
    }

    public virtual void AE_Fire(int i) {
    }

    public virtual void AE_ChargeUp(int i) {
    }

    public virtual void AE_ReadyForNextAttack(int i) {
    }

    public virtual void AE_ReadyForNextAttackFast(int i) {
    }

    public virtual void AE_ReadyForNextAttackSlow(int i) {
    }

    public virtual void AE_PlaySound(int i) {
    }

    public virtual void AE_Footstep(int i) {
    }

    public virtual void AE_AnimationFinished(int i) {
    }

    public virtual void AE_DeathFinished() {
    }

    #endregion

    #region bosses

    protected void AddBossBar(BossType bossType, bool largeBar = true) {
        gameObject.AddComponent<BossModule>().Initiate(bossType, this, largeBar);
    }

    /// <summary>
    /// Collect function of a dropped boss item: true when the player took it.
    /// </summary>
    protected void BossItemCollected(bool com) {
        if (com) {
            BossWeaponCollectState = BossItemCollectState.ItemCollected;
        } else {
            BossWeaponCollectState = BossItemCollectState.FailedToCollected;
        }
    }

    #endregion

    #region body parts

    /// <summary>
    /// Called by a body part destroyed on its own.
    /// </summary>
    public virtual void BodyPartDestroyed(BodyPart bodyPart) {
    }

    protected void BodyPartsParentDestroyed() {
        foreach (BodyPart bodyPart in BodyPartList) {
            bodyPart.ParentDestroyed();
        }
    }

    #endregion

    #region death and removal

    protected override void RunDeathAction(DamageData damageData) {
        base.RunDeathAction(damageData);
        // Every enemy counts; AddsToKillCount also counts a boss or objective with no EnemyControl.
        if (AddsToKillCount || EnemyControl != null) {
            CurrentGameData.KillCount++;
        }
        // Keeps the token from spawning it again when its room is entered again.
        if (EnemyToken != null) {
            EnemyToken.HasBeenDefeated = true;
        }
    }

    public override void Explode(Vector3 explodePoint) {
        base.Explode(explodePoint);
        if (DropItemOnExplode) {
            DropItem(explodePoint);
        }
    }

    /// <summary>
    /// Drops the item the token carries, if any.
    /// </summary>
    protected void DropItem(Vector3 pos) {
        if (EnemyToken != null && EnemyToken.PooledItemRef != null) {
            RunnerStage.SpawnPooledItem(EnemyToken.PooledItemRef.ItemType, null, pos, Quaternion.identity, Vector3.zero, FindScreenType.On);
        }
    }

    /// <summary>
    /// Takes a living character out of play without a death: it is unregistered, and destroyed
    /// unless pooled.
    /// </summary>
    public override void RemoveInstantly() {
        if (IsAlive) {
            IsAlive = false;
            UnregisterEnemy();
            if (!IsPooled) {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Called when the route the token stands on is removed.
    /// </summary>
    public virtual void ChangedRouteRemoval() {
        RemoveInstantly();
    }

    public override void UnregisterEnemy() {
        base.UnregisterEnemy();
        if (IsPooled) {
            UnregisterPooled();
        }
    }

    /// <summary>
    /// Clears what a pooled character keeps between lives, then sends it back to its pool when
    /// AutoReturnToPool is set.
    /// </summary>
    protected virtual void UnregisterPooled() {
        if (IsPooled && AutoReturnToPool) {
            StartCoroutine(ROUTINE_RETURN_TO_POOL);
        }
    }

    /// <summary>
    /// Waits a frame, so the rest of the death or removal still finds the character linked to its
    /// token.
    /// </summary>
    private IEnumerator RoutineReturnToPool() {
        yield return null;
        EnemyControl.ReturnToPool();
    }

    #endregion
}
