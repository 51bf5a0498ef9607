/*
 * Keeps one enemy's Character set up, switched on or off, and updated for a stage. Each enemy
 * starts through one of four paths: a level token, a group member, a loose enemy, or a pooled
 * instance. Activate runs the character's spawn or deactivation and also sets the component's
 * enabled flag, which gates Unity's Update and FixedUpdate. An optional late-update coroutine runs
 * while IsActive stays true. Target always resolves to the stage's Player, and the AI helpers
 * measure distances, facing and clamped aim directions against it. RunnerStage is set only by the
 * two initiators, so one of them must run before Target or any update is used.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyControl : MonoBehaviour
{
    public Character Character;

    private RunnerStage RunnerStage { get; set; }
    /// <summary>
    /// Read through RunnerStage on every access, so it always gives the stage's current player.
    /// </summary>
    private Player Player { get { return RunnerStage.Player; } }

    /// <summary>
    /// Only gates the Unity callbacks; the component must also be enabled for them to run.
    /// </summary>
    [SerializeField]
    private bool UsesUpdate = true;
    [SerializeField]
    private bool UsesFixedUpdate = true;
    /// <summary>
    /// Unlike the other two flags, this one starts a coroutine in StartUpdates rather than gating a
    /// callback.
    /// </summary>
    [SerializeField]
    private bool UsesLateUpdate;
    /// <summary>
    /// With no token, a loose enemy is only initiated and stays inactive until something calls
    /// Activate.
    /// </summary>
    [SerializeField]
    public bool IsLooseEnemy;

    #region References

    public Character Target { get { return Player; } }

    public Vector2 TargetPosition { get { return Target.Position; } }
    public Vector3 TargetPosition3D { get { return Target.Position3D; } }
    public Vector2 TargetGroundedPosition { get { return Target.GroundedPosition; } }
    public Vector3 TargetFlattenedPosition3D { get { return Target.FlattenedPosition3D; } }
    public Vector3 TargetAxisPosition { get { return Target.AxisPosition; } }

    #endregion


    public EnemyToken EnemyToken { get; set; }
    public EnemyPool EnemyPool { get; set; }

    public bool IsActive { get; set; }

    #region Initiators
    public void InitiateEnemyControl(RunnerStage runnerStage, EnemyToken enemyToken = null)
    {
        // Disabled first so Update and FixedUpdate cannot tick before the character is spawned;
        // StartUpdates re-enables it.
        enabled = false;
        RunnerStage = runnerStage;

        if (enemyToken != null)
        {
            // Token Spawn
            EnemyToken = enemyToken;
            EnemyToken.IsActive = true;
            EnemyToken.HasAlreadySpawned = true;
            // When ActiveAtStart is false, IsActive stays false, so a later Activate(true) passes
            // its state check and does the spawn then.
            IsActive = EnemyToken.ActiveAtStart;

            Character.Initiate(runnerStage);

            if (EnemyToken.ActiveAtStart)
            {
                // Set Position
                Character.Spawn(EnemyToken.SpawnType);
                StartUpdates();
            }
        }
        else if (!IsLooseEnemy)
        {
            // Group Enemy Spawn
            if (!IsActive)
            {
                IsActive = true;
                Character.Initiate(runnerStage);
                StartUpdates();
            }
        }
        else
        {
            // A loose enemy is initiated but left disabled and inactive.
            Character.Initiate(runnerStage);
        }
    }

    public void InitiatePooled(RunnerStage runnerStage, EnemyPool enemyPool)
    {
        // A pooled enemy starts disabled and inactive; RestoreFromPool later decides whether it
        // spawns.
        enabled = false;
        RunnerStage = runnerStage;
        EnemyPool = enemyPool;
        IsActive = false;

        Character.InitiatePooled(runnerStage);
    }
    #endregion

    #region Updates

    public void RestoreFromPool(SpawnType spawnType, bool isActive)
    {
        Character.RestoreFromPool();

        // Activate only acts on a state change, so restoring an enemy that is already active does
        // not spawn it again.
        if (isActive)
            Activate(true, spawnType);
    }

    public void GoPooled(EnemyToken enemyToken = null)
    {
        EnemyToken = enemyToken;

        if (EnemyToken != null)
        {
            // Links the token back to this control, so EnemyGroup.Activate finds it set and reuses
            // this enemy instead of spawning another.
            EnemyToken.EnemyControl = this;
            EnemyToken.IsActive = true;
        }

        Character.GoPooled();
    }

    // Return to Pool
    public void ReturnToPool()
    {
        // Deactivates the character and disables updates, unless the enemy is already inactive.
        Activate(false, SpawnType.Instant);

        // Clears the link from both sides before the pool takes the enemy back. EnemyPool must
        // have been set by InitiatePooled.
        if (EnemyToken != null)
        {
            EnemyToken.EnemyControl = null;
            EnemyToken = null;
        }

        EnemyPool.ReturnEnemy(this);
    }

    private void StartUpdates()
    {
        // Enabling the component is what lets Update and FixedUpdate run.
        enabled = true;
        if (UsesLateUpdate)
            StartCoroutine(RoutineUpdateLate());
    }

    private void Update()
    {
        // Stage.CanUpdate is a stage-wide static flag checked on every frame, on top of the
        // enabled flag.
        if (Stage.CanUpdate && UsesUpdate)
            Character.UpdateNonFixed();
    }

    private void FixedUpdate()
    {
        if (Stage.CanUpdate && UsesFixedUpdate)
            Character.UpdateFixed();
    }

    public void Activate(bool com, SpawnType spawnType = SpawnType.Instant)
    {
        // Repeating the current state does nothing, so double activations or deactivations are
        // harmless.
        if (com != IsActive)
        {
            IsActive = com;

            if (com)
            {
                // With a non-zero token delay the enemy counts as active at once but stays
                // disabled, and it spawns only after the delay. For example, SpawnDelay 0.5 spawns
                // it half a second later.
                if (EnemyToken != null && !Mathf.Approximately(EnemyToken.SpawnDelay, 0))
                {
                    enabled = false;
                    StartCoroutine(RoutineSpawnDelay(spawnType));
                }
                else
                {
                    Character.Spawn(spawnType);
                    StartUpdates();
                }
            }
            else
            {
                Character.Deactivate();
                // IsActive is already false, so the late-update coroutine ends at its next loop
                // check.
                enabled = false;
            }
        }
    }

    private IEnumerator<YieldInstruction> RoutineSpawnDelay(SpawnType spawnType)
    {
        // WaitForSeconds uses scaled game time.
        yield return new WaitForSeconds(EnemyToken.SpawnDelay);
        Character.Spawn(spawnType);
        StartUpdates();
    }

    public void EnableActions(bool com)
    {
        Character.EnableActions(com);
    }

    private IEnumerator<YieldInstruction> RoutineUpdate()
    {
        // The loop yields before it updates, so the first update comes one frame after the routine
        // starts.
        while (IsActive)
        {
            yield return null;
            if (Stage.CanUpdate)
                Character.UpdateNonFixed();
        }
    }

    private IEnumerator<YieldInstruction> RoutineUpdateFixed()
    {
        // Waits on the stage's shared fixed-update instruction, so each pass runs once per physics
        // step.
        while (IsActive)
        {
            yield return RunnerStage.YieldFixedUpdate;
            if (Stage.CanUpdate)
                Character.UpdateFixed();
        }
    }

    private IEnumerator<YieldInstruction> RoutineUpdateLate()
    {
        // IsActive is checked before the wait, so one UpdateLate can still run after deactivation
        // if it happens during that wait.
        while (IsActive)
        {
            yield return RunnerStage.YieldLateUpdate;
            if (Stage.CanUpdate)
                Character.UpdateLate();
        }
    }
    #endregion

    #region AI Quicklines

    /// <summary>
    /// A full 3D distance from this object's transform; the axis variant compares the 2D
    /// AxisPosition values instead.
    /// </summary>
    public float DistanceToTarget { get { return Vector3.Distance(transform.position, Target.Position3D); } }
    public float DistanceToTargetAxis { get { return Vector2.Distance(Character.AxisPosition, Target.AxisPosition); } }

    public float DistanceToTargetX(float origin, bool useTargetColliderWidth = false)
    {
        // With the collider width, the target's radius is subtracted and the result floored at 0.
        // For example, origin 10 and target x 13 with radius 1 gives 2, while origin 12.5 gives
        // max(0.5 - 1, 0) = 0.
        if (!useTargetColliderWidth)
            return Mathf.Abs(origin - TargetPosition.x);
        else
            return Mathf.Clamp(Mathf.Abs(origin - TargetPosition.x) - Target.CollisionRadius, 0, Mathf.Infinity);
    }

    public float DistanceToTargetAxisX { get { return Mathf.Abs(Character.AxisPosition.x - TargetAxisPosition.x); } }
    public bool IsFacingTarget
    {
        get
        {
            // FacingDir 1 means facing +x, and any other value is treated as facing -x. Equal x
            // positions count as not facing.
            if (Character.FacingDir == 1)
            {
                if (Character.AxisPosition.x < TargetAxisPosition.x)
                    return true;
                else
                    return false;
            }
            else
            {
                if (Character.AxisPosition.x > TargetAxisPosition.x)
                    return true;
                else
                    return false;
            }
        }
    }

    public int SideOfTarget
    {
        get
        {
            // Returns 1 when the character is at or to the right of the target, so a tie gives 1.
            if (Character.Position.x >= TargetPosition.x)
                return 1;
            else
                return -1;
        }
    }

    public void FaceTarget()
    {
        // Negating the side turns the character toward the target. For example, character x 5 and
        // target x 2 gives side 1, so facing becomes -1.
        Character.SetFacingDir(-SideOfTarget);
    }



    public float Flattened3DDistanceToTarget(Vector3 origin)
    {
        return Vector3.Distance(origin, TargetFlattenedPosition3D);
    }

    /// <summary>
    /// These three helpers differ only in which target point they aim at; each passes the raw
    /// direction to DirWithAngleLimit.
    /// </summary>
    public Vector2 DirToTargetAxisPositionWithAngleLimit(Vector2 origin, float upperAngleLimit, float lowerAngleLimit)
    {
        var dirToTarget = Calculations.GetDirBetween2Vectors(origin, Target.AxisPosition);
        return DirWithAngleLimit(dirToTarget, upperAngleLimit, lowerAngleLimit);
    }

    public Vector2 DirToTargetWithAngleLimit(Vector2 origin, Vector2 target, float upperAngleLimit, float lowerAngleLimit)
    {
        var dirToTarget = Calculations.GetDirBetween2Vectors(origin, target);
        return DirWithAngleLimit(dirToTarget, upperAngleLimit, lowerAngleLimit);
    }

    public Vector2 DirToTargetWithAngleLimit2D(Vector2 origin, float upperAngleLimit, float lowerAngleLimit)
    {
        var dirToTarget = Calculations.GetDirBetween2Vectors(origin, Target.Position);
        return DirWithAngleLimit(dirToTarget, upperAngleLimit, lowerAngleLimit);
    }

    public Vector2 DirToTargetBezLimit(Vector2 origin)
    {
        return DirToTargetBezLimit(origin, Target.Position);
    }

    /// <summary>
    /// Uses the same angle rebasing as DirWithAngleLimit but without clamping, so the result is the
    /// facing-mirrored direction to targetPos.
    /// </summary>
    public Vector2 DirToTargetBezLimit(Vector2 origin, Vector2 targetPos)
    {
        var dirToTarget = Calculations.GetDirBetween2Vectors(origin, targetPos);

        float angle = 0;
        // The angle is rebased by 90 degrees and mirrored by the facing sign, so both facings are
        // measured the same way.
        if (Character.FacingDir == 1)
            angle = 90 - Calculations.GetAngle(dirToTarget.x, dirToTarget.y);
        else
            angle = 90 + Calculations.GetAngle(dirToTarget.x, dirToTarget.y);

        // Wraps angles above 180 into negatives. For example, 270 becomes -(360 - 270) = -90.
        if (angle > 180)
            angle = -(360 - angle);

        dirToTarget = Calculations.ConvertAngleToDirection(angle);
        // Flips x back to the facing side, undoing the mirroring in the angle step.
        dirToTarget.x *= Character.FacingDir;

        return dirToTarget;
    }

    /// <summary>
    /// The limits are compared against the rebased, wrapped angle. For example, a wrapped angle of
    /// -160 with a lower limit of -45 is clamped to -45 before it becomes a direction again.
    /// </summary>
    public Vector2 DirWithAngleLimit(Vector2 dirToTarget, float upperAngleLimit, float lowerAngleLimit)
    {
        float angle = 0;
        if (Character.FacingDir == 1)
            angle = 90 - Calculations.GetAngle(dirToTarget.x, dirToTarget.y);
        else
            angle = 90 + Calculations.GetAngle(dirToTarget.x, dirToTarget.y);

        if (angle > 180)
            angle = -(360 - angle);

        dirToTarget = Calculations.ConvertAngleToDirection(Mathf.Clamp(angle, lowerAngleLimit, upperAngleLimit));
        dirToTarget.x *= Character.FacingDir;

        return dirToTarget;
    }

    /// <summary>
    /// Takes the facing sign as a parameter instead of reading Character.FacingDir, so directions
    /// can be limited for either facing.
    /// </summary>
    public Vector2 DirWithAngleLimit(Vector2 dirToTarget, int facingDir, float upperAngleLimit, float lowerAngleLimit)
    {
        float angle = 0;
        if (facingDir == 1)
            angle = 90 - Calculations.GetAngle(dirToTarget.x, dirToTarget.y);
        else
            angle = 90 + Calculations.GetAngle(dirToTarget.x, dirToTarget.y);

        if (angle > 180)
            angle = -(360 - angle);

        dirToTarget = Calculations.ConvertAngleToDirection(Mathf.Clamp(angle, lowerAngleLimit, upperAngleLimit));
        dirToTarget.x *= facingDir;

        return dirToTarget;
    }

    /// <summary>
    /// Casts toward the target's 3D position against the enemy line-of-sight mask. The default
    /// distance is unlimited.
    /// </summary>
    public bool HasLineOfSightToTarget(Vector3 origin, float distance = float.PositiveInfinity)
    {
        RaycastHit hit;
        if (Physics.Raycast(origin, Calculations.GetDirBetween2Vectors(origin, TargetPosition3D), out hit, distance, RunnerStage.ReferenceHolder.LayerMaskEnemyLineOfSight))
        {
            // Only a first hit on the player body or shield layer counts as sight. A hit on any
            // other masked layer blocks it, and no hit within range returns false.
            if (hit.collider.gameObject.layer == Constants.Layers.PlayerBody || hit.collider.gameObject.layer == Constants.Layers.Shield)
                return true;
        }

        return false;
    }
    #endregion
}
