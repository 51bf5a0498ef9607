/*
 * An enemy owned by a GroundedEnemyGroup that sits on the group's barricade. Setup takes the main
 * route axes and the barricade's right and up directions. It also computes the allowed x range and
 * the enemy's offset from the barricade centre, then snaps the enemy to terrain.
 * SetRotationFromSurface sphere-casts along the current normal, re-derives normal, movement right
 * and position, and rolls the body to match the slope. The group calls UpdateNonFixed, and
 * unregistering removes the member from the group's list.
 */
using UnityEngine;

public class GroundedEnemyGroupMember : Character
{
    private const float RaySphereRadius = 0.4f;
    private const float RayOffset = 1.5f;
    private const float RayDistance = 2f;

    public GroundedEnemyGroup GroundedEnemyGroup { get; set; }

    public float DotX { get; set; }
    
    public override Vector3 PersonalRight { get; set; }
    
    protected Quaternion RotationOffset { get; set; }
    protected Vector3 MovementRight { get; set; }
    protected Vector3 Normal { get; set; }

    /// <summary>
    /// The barricade comes from the token, so EnemyToken must be set before setup.
    /// </summary>
    protected MovementBarricade Barricade => EnemyToken.Barricade;

    protected float LimitXLower { get; set; }
    protected float LimitXUpper { get; set; }

    public virtual void SetupGroundedEnemy(GroundedEnemyGroup parentGroup, RouteData routeData)
    {
        // The argument is replaced, so the main route's axes are always used.
        routeData = RunnerStage.MainRouteData;
            
        GroundedEnemyGroup = parentGroup;

        PersonalForward = routeData.ForwardDir;
        PersonalRight = routeData.RightDir;

        RotationOffset = Quaternion.AngleAxis(routeData.SwivelAngle, routeData.UpDir);

        MovementRight = Barricade.transform.right;
        Normal = Barricade.transform.up;

        // These keep the whole body on the barricade. For example, WidthHalf 4 and radius 0.5 give
        // −3.5 to 3.5.
        LimitXLower = -Barricade.WidthHalf + CollisionRadius;
        LimitXUpper = Barricade.WidthHalf - CollisionRadius;

        Position3D = EnemyToken.transform.position;
        Vector3 delta = Position3D - Barricade.transform.position;

        // This is the signed offset from the barricade centre along its right direction.
        DotX = Vector3.Dot(MovementRight, delta);

        SetRotationFromSurface(true);
    }

    public override void UpdateNonFixed()
    {
        UpdateDamageAccumulation();

        CheckIfInHitViewOnly();
    }

    protected void SetRotationFromSurface(bool firstTime = false, float gsp = 0)
    {
        // The cast starts 1.5 above the position along the normal and travels 2, so it finds
        // terrain down to 0.5 below. A miss leaves everything unchanged.
        if (Physics.SphereCast(Position3D + Normal * RayOffset, RaySphereRadius, -Normal, out RaycastHit RayHit1,
            RayDistance,
            ReferenceHolder.LayerMaskTerrain))
        {
            Normal = RunnerStage.GetFlattenedZDir(RayHit1.normal, PersonalForward);
            // Rotating the normal −90° about forward gives the in-surface right direction.
            MovementRight = Quaternion.AngleAxis(-90, PersonalForward) * Normal;

            float theNewAngle = Vector3.SignedAngle(Vector3.up, Normal, PersonalForward);

            Vector3 rayPos = RunnerStage.GetFlattenedZPosition(RayHit1.point, PersonalForward);

            Position3D = rayPos;

            // The slope roll about the main route forward is applied on top of the route's swivel
            // rotation.
            Quaternion rotTarget = (Quaternion.AngleAxis(theNewAngle, MainRouteForward) * RotationOffset);

            // Dynamic surfaces and the first placement snap to the target rotation. Otherwise
            // rotation eases at rate 3.5, and only while speed is nonzero.
            if (EnemyToken.IsOnDynamicSurface || firstTime)
            {
                Rotation = rotTarget;
            }
            else if (gsp != 0)
            {
                Rotation = Quaternion.Slerp(Rotation, rotTarget, Time.deltaTime * 3.5f);
            }

            RB.MoveRotation(Rotation);
        }
    }

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();
        GroundedEnemyGroup.EnemyList.Remove(this);
    }
}
