/*
 * Leads a group of flying enemies by laying down a spline path behind itself as it moves. Initiate
 * adds an EnemySplinePath and starts a coroutine that seeds the path with points next to the spawn
 * position. Each fixed step the leader steers in the stage's axis space toward the player when the
 * player is on one side, straightens out when terrain is found above or below, moves on, and
 * appends a path point after every 1.5 units travelled. Once it falls far enough behind the route
 * position, it removes the living enemies in EnemyList and destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public class SplineEnemyLeader : MonoBehaviour
{
    private RunnerStage RunnerStage { get; set; }
    private RouteData MainRouteData { get { return this.RunnerStage.MainRouteData; } }
    public EnemySplinePath SplinePath { get; set; }

    public List<FlyingEnemy> EnemyList { get; set; }

    public float OffScreenFinishLength { get; set; }

    private float RadialSpacing { get; set; }

    public void Initiate(RunnerStage runnerStage, Vector3 spawnPos, float speed, float startOffset)
    {
        this.RunnerStage = runnerStage;

        EnemyList = new List<FlyingEnemy>();

        // Faces opposite the route's right direction, with the route's up as up.
        transform.rotation = Quaternion.LookRotation(-MainRouteData.RightDir, MainRouteData.UpDir);

        SplinePath = gameObject.AddComponent<EnemySplinePath>();
        SplinePath.BetweenNodeCount = 0;
        SplinePath.RotationStyle = RotationStyleType.Worm;
        // Points starts empty and is filled only by AddPathPoint.
        SplinePath.Points = new List<Transform>();


        StartCoroutine(RoutineUpdateFixed(spawnPos, speed, startOffset));
    }

    IEnumerator RoutineUpdateFixed(Vector3 posV3, float speed, float startOffset)
    {
        Player player = RunnerStage.Player;


        float distancePerPoint = 1.5f;


        // Spawn x and y are offsets along the route's right and up directions from the current
        // route position.
        Vector3 pos3D = MainRouteData.Position + (MainRouteData.RightDir * posV3.x) + (MainRouteData.UpDir * posV3.y);
        AddPathPoint(pos3D + (MainRouteData.RightDir * startOffset));

        // The first point's event node sets both speed and spacing multipliers to 1.
        SplinePathEventNode SplinePathEventNode = SplinePath.Points[0].gameObject.AddComponent<SplinePathEventNode>();
        SplinePathEventNode.ChangeSpeed = true;
        SplinePathEventNode.ChangeSpacing = true;
        SplinePathEventNode.SpeedMultiplier = 1.0f;
        SplinePathEventNode.SpacingMultiplier = 1.0f;

        // Adds points at 4.5, 3, 1.5 and 0 units along RightDir from the spawn position, in that
        // order, after the startOffset point.
        for (int i = 3; i >= 0; i--)
        {
            AddPathPoint(pos3D + (MainRouteData.RightDir * distancePerPoint * i));
        }

        SplinePath.CalculatePath();

        bool isActive = true;

        // Turn rate in degrees per second: speed 3 gives 60, and 240 while the terrain check below
        // multiplies it by 4.
        float rotSpeed = speed * 20;
        Vector3 movementDir = MainRouteData.RightDir;
        Vector3 upDir = MainRouteData.UpDir;
        Vector3 axisPos = RunnerStage.GetAxisPos(pos3D, upDir, movementDir);
        bool firstMovement = true;

        float angle = 0;
        // Flips the terrain ray between downward and upward along upDir.
        int[] dirInverter = new int[] { -1, 1 };
        float angleStraight = 0;
        float extraDetectionRange = 0.7f;
        float angleLimit = 45f;
        // Steering toward the player is limited to 45 degrees either side of straight.
        float angleLimitUpper = angleLimit;
        float angleLimitLower = -angleLimit;




        while (isActive)
        {
            // While updates are paused, the loop keeps yielding without moving.
            if (Stage.CanUpdate)
            {
                float angleTarget = angleStraight;


                // Steers toward the player only when the player's axis x is less than the
                // leader's; otherwise the target stays straight.
                if((player.AxisPosition - axisPos).x < 0)
                {
                    Vector3 dirPlayer = Calculations.GetDirBetween2Vectors(axisPos, player.AxisPosition);
                    angleTarget = 90 + Calculations.GetAngle(dirPlayer);
                    angleTarget = Mathf.Clamp(angleTarget, angleLimitLower, angleLimitUpper);
                }


                float rotSpeedNew = 1;
                for (int i = 0; i < 2; i++)
                {
                    // A terrain hit within RadialSpacing plus 0.7 in either direction overrides
                    // steering back to straight and quadruples the turn rate.
                    if (Physics.Raycast(pos3D, upDir * dirInverter[i], out RaycastHit hit, RadialSpacing + extraDetectionRange, RunnerStage.ReferenceHolder.LayerMaskTerrain))
                    {
                        angleTarget = angleStraight;
                        rotSpeedNew = 4;
                    }
                }

                // The first step takes the target angle at once instead of turning toward it.
                if (firstMovement)
                {
                    firstMovement = false;
                    angle = angleTarget;
                }
                else
                {
                    angle = Mathf.MoveTowardsAngle(angle, angleTarget, Time.deltaTime * rotSpeed * rotSpeedNew);
                }

                Vector3 directionV2 = Calculations.ConvertAngleToDirection(180 - angle);
                // Moves speed units per second in axis space, then converts back to a world
                // position.
                axisPos += directionV2 * speed * Time.deltaTime;


                pos3D = RunnerStage.GetPosition3DFromAxisPos(axisPos);


                // A new point is added only after at least 1.5 units from the last one, and the
                // whole path is recalculated each time.
                if (Vector3.Distance(pos3D, SplinePath.Points[SplinePath.Points.Count - 1].position) >= distancePerPoint)
                {
                    AddPathPoint(pos3D);
                    SplinePath.CalculatePath();
                }

                Vector3 offsetToRoute = RunnerStage.RoutePosition - pos3D;
                // Ends once the route position is more than 9.5 plus OffScreenFinishLength ahead
                // of the leader along RightDir.
                if (Vector3.Dot(MainRouteData.RightDir, offsetToRoute) > 9.5f + OffScreenFinishLength)
                {
                    isActive = false;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }


        // Only enemies still present and alive are removed.
        for (int i = 0; i < EnemyList.Count; i++)
        {
            if (EnemyList[i] != null && EnemyList[i].IsAlive)
            {
                EnemyList[i].RemoveInstantly();
            }
        }

        Destroy(gameObject);
    }
    void AddPathPoint(Vector3 point)
    {
        GameObject go = new GameObject("Spline Point " + SplinePath.Points.Count);
        // Points are children of the leader, so they are destroyed together with it.
        go.transform.SetParent(transform);
        go.transform.position = point;
        SplinePath.Points.Add(go.transform);
    }

    public void UpdateRadialSpacing(float radialSpacing)
    {
        // Keeps the largest spacing reported so far; smaller values are ignored.
        if(radialSpacing >= RadialSpacing)
        {
            RadialSpacing = radialSpacing;
        }
    }
}
