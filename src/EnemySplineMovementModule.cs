/*
 * Moves an enemy character along a spline path through a SplineMover, placing it at a sideways or
 * formation offset and driving its rigidbody. Setup registers UpdateFixed as the parent's
 * fixed-update callback, along with an end-of-path callback that removes the parent; a negative
 * start distance parks the enemy until its distance counts up to zero. Each step advances the
 * distance, lets the mover resolve it, and then smooths position and rotation toward the mover's
 * result. UpdateFixedWithFlightPos and UpdateDistanceAlongPath are alternative drivers that share
 * the same mover and smoothing state.
 */
using UnityEngine;

public class EnemySplineMovementModule : MonoBehaviour
{
    #region Public vars

    public SplineMover SplineMover;

    [SerializeField] private bool UseSmoothDamp = true;
    [SerializeField] public bool UseRotation = true;
    
    public float DistanceAlongPath { get; set; }

    public float Speed { get; set; }
    
    #endregion
    
    #region Private vars
    
    private Vector3 MoveVel;
    private float PathSideOffset { get; set; }
    
    private SplineMoverData MoverData => SplineMover.MoverData;

    private Character Parent { get; set; }
    private Rigidbody RB => Parent.RB;
    private RunnerStage RunnerStage => Parent.RunnerStage;
    public Quaternion RotationOffset { get; set; }

    private bool UsingFormationOffset { get; set; }
    private Vector3 FormationOffset { get; set; }

    private bool HasCrossedZeroDistance { get; set; }

    private FunctionReturnV3 MovementOffsetUpdateFunction { get; set; }

    public float EnemySpacing = 1f;
    private CircularMotionModule CircularMotionModule { get; set; }

    #endregion

    #region Methods
    public void SetupSplineMovement(Character parent, SplinePath path, float speed, float pathSideOffset, float distanceAlongPath, bool usesFormationOffset, 
        FunctionReturnV3 movementOffsetUpdateFunction, bool setRotationOnSetup = true)
    {
        Parent = parent;
        
        // Interpolation is off while the body is teleported and restored at the end, so the
        // rigidbody does not render a glide from its previous place.
        RB.interpolation = RigidbodyInterpolation.None;
        Parent.FixedUpdateFunction = UpdateFixed;

        RotationOffset = Quaternion.identity;

        UsingFormationOffset = usesFormationOffset;
        FormationOffset = path.transform.up * pathSideOffset;
        Speed = speed;
        PathSideOffset = pathSideOffset;
        SplineMover.EndOfPathFunction = ReachedEndOfPath;
        SplineMover.SetPath(path, RunnerStage);
        MovementOffsetUpdateFunction = movementOffsetUpdateFunction;
        if (distanceAlongPath >= 0)
        {
            // Non-negative start: places the enemy at once and marks it as already on the path, so
            // UpdatePosition will not snap it again.
            DistanceAlongPath = SplineMover.UpdateMovement(distanceAlongPath);
            Parent.Position3D = GetFormationPosition;
            if (UseRotation && setRotationOnSetup)
            {
                Parent.Rotation = MoverData.Rotation;
                transform.rotation = MoverData.Rotation;
            }
            HasCrossedZeroDistance = true;
        }
        else
        {
            DistanceAlongPath = distanceAlongPath;
            // Negative start: parks far above the scene until UpdateFixed counts the distance up
            // to zero.
            Parent.Position3D = new Vector3(0f, 100000f, 0f);
        }
        
        Parent.SetPosition3D(Parent.Position3D);
        Parent.UpdateAxisPosition(Parent.PersonalRight, Parent.PersonalUp);

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }
    
    public void UpdateFixed()
    {
        // Advances by speed scaled by the path's local speed multiplier; SplineMover may return an
        // adjusted distance, which is stored. Below zero the enemy is still parked: the distance
        // counts up at plain speed and the mover, which would clamp it to the path's start, waits.
        if (DistanceAlongPath < 0)
        {
            DistanceAlongPath += Speed * Time.deltaTime;
            return;
        }
        DistanceAlongPath += Speed * MoverData.SpeedMultiplier * Time.deltaTime;
        DistanceAlongPath = SplineMover.UpdateMovement(DistanceAlongPath);
        UpdatePosition();
    }

    /// <summary>
    /// Advances like UpdateFixed but returns the smoothed position instead of moving the rigidbody.
    /// It has no parked-distance branch, and it shares MoveVel with UpdatePosition.
    /// </summary>
    public Vector3 UpdateFixedWithFlightPos(Vector3 flightPos)
    {
        DistanceAlongPath += Speed * MoverData.SpeedMultiplier * Time.deltaTime;
        DistanceAlongPath = SplineMover.UpdateMovement(DistanceAlongPath);
        
        Vector3 position = GetFormationPosition;
        if (UseSmoothDamp)
        {
            flightPos = Vector3.SmoothDamp(flightPos, position, ref MoveVel, 0.15f);
        }
        else
        {
            flightPos = position;
        }
        UpdateRotation();

        return flightPos;
    }

    public void UpdateDistanceAlongPath(float distanceAlongPath, bool forwards = true)
    {
        DistanceAlongPath = distanceAlongPath;
        DistanceAlongPath = SplineMover.UpdateMovement(DistanceAlongPath, forwards);
        
        UpdatePosition();
    }

    /// <summary>
    /// Example: a side offset of 2 with a spacing multiplier of 1.5 puts the enemy 3 units along
    /// the mover's sideways direction.
    /// </summary>
    private Vector3 GetPositionFromMoverData => MoverData.Position + MoverData.SidewaysDir * MoverData.SpacingMultiplier * PathSideOffset;
    /// <summary>
    /// Formation mode instead adds the path's up vector times the side offset, captured once at
    /// setup, and ignores spacing.
    /// </summary>
    private Vector3 GetFormationPosition
    {
        get
        {
            if (!UsingFormationOffset)
                return GetPositionFromMoverData;
            
            return MoverData.Position + FormationOffset;
        }
    }

    private void UpdatePosition()
    {
        Vector3 position = GetFormationPosition;
        Vector3 offset = Vector3.zero;
        if(MovementOffsetUpdateFunction != null)
        {
           offset = MovementOffsetUpdateFunction();
        }

        // The first update at or past distance zero snaps to the path, so smoothing does not drag
        // the enemy down from its parked position.
        if (!HasCrossedZeroDistance && DistanceAlongPath >= 0)
        {
            HasCrossedZeroDistance = true;
            Parent.Position3D = position;
        }
        
        if (UseSmoothDamp)
        {
            Parent.Position3D = Vector3.SmoothDamp(Parent.Position3D, position, ref MoveVel, 0.15f);
        }
        else
        {
            Parent.Position3D = position;
        }
        
        // The extra movement offset is added after smoothing, so it is not damped.
        RB.MovePosition(Parent.Position3D + offset);
        UpdateRotation();
    }

    private void UpdateRotation()
    {
        if (UseRotation)
        {
            Quaternion rot = Parent.GetSplineMovementRotation(MoverData.Rotation);
            if (UseSmoothDamp)
            {
                // With deltaTime 0.02 the slerp covers a tenth of the remaining angle per step.
                Parent.Rotation = Quaternion.Slerp(Parent.Rotation, rot, Time.deltaTime * 5f);
            }
            else
            {
                Parent.Rotation = rot;
            }
            RB.MoveRotation(Parent.Rotation);
        }
    }

    public void ResetSplineMovement()
    {
        // Clears both callbacks so the mover stops calling into this module; the current position
        // is left as is.
        DistanceAlongPath = 0f;
        HasCrossedZeroDistance = false;
        MovementOffsetUpdateFunction = null;

        SplineMover.EndOfPathFunction = null;
    }

    private void ReachedEndOfPath()
    {
        Parent.RemoveInstantly();
    }

    #endregion
}
