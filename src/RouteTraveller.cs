/*
 * Places an object along a chain of route splines by a distance value. UpdateRoutePosition finds
 * the node segment that holds the distance, interpolates position, rotation and movement direction
 * between that node and the next, and stores the result in RouteData with PosOffsetV3 added. When
 * the distance falls outside the route it wraps on looping routes, steps to the next or previous
 * route and recurses, or clamps to the end node and invokes the matching callback. Subclasses that
 * report IsCamera can adjust the interpolated pose through UpdateCam. RouteCurrent must be set,
 * usually by Initiate, before any update, since every derived property reads it.
 */
using UnityEngine;

[System.Serializable]
public struct RouteData
{
    public Vector3 Position;
    public Quaternion Rotation;

    public Quaternion RotationRight;
    public Quaternion RotationLeft;
    public Vector3 ForwardDir;
    public Vector3 RightDir;
    public Vector3 UpDir;

    public Quaternion SurfaceRotation;
    public Vector3 MovementDir { get; set; }
    public float MovementDOT { get; set; }
    public float DistanceAlongRoute;
    public float SwivelAngle;

    public RouteData(Vector3 pos, Vector3 movementDir, Quaternion rotation, float distanceAlongRoute)
    {
        Position = pos;
        // The incoming rotation is kept as RotationRight; Rotation is a quarter turn back about
        // local up and RotationLeft a half turn, so the three direction vectors below come from
        // Rotation, not from the input.
        RotationRight = rotation;
        Rotation = rotation * Quaternion.AngleAxis(-90, Vector3.up);
        RotationLeft = rotation * Quaternion.AngleAxis(180, Vector3.up);
        ForwardDir = Rotation * Vector3.forward;
        RightDir = Rotation * Vector3.right;
        UpDir = Rotation * Vector3.up;

        // A -90 degree turn about the world-space ForwardDir axis, not about local forward.
        SurfaceRotation = Quaternion.AngleAxis(-90, ForwardDir);
        DistanceAlongRoute = distanceAlongRoute;

        // Yaw of Rotation in degrees, as Unity reports eulerAngles in the 0 to 360 range.
        SwivelAngle = Rotation.eulerAngles.y;

        MovementDir = movementDir;
        // Projection of the movement direction on RightDir: 1 when moving exactly along RightDir,
        // -1 when moving against it.
        MovementDOT = Vector3.Dot(movementDir, RightDir);
    }
}
public class RouteTraveller : MonoBehaviour
{
    public RouteData RouteData;
    public RouteSpline RouteCurrent { get; set; }

    public Function ReachedStartOfRouteFunction { get; set; }
    public Function ReachedEndOfRouteFunction { get; set; }


    private float RouteLength { get { return RouteCurrent.RouteLength; } }
    private float StartDistance { get { return RouteCurrent.StartDistance; } }
    /// <summary>
    /// Distances are shared across the route rather than starting at zero: StartDistance 100 and
    /// RouteLength 50 give EndDistance 150.
    /// </summary>
    private float EndDistance { get { return StartDistance + RouteLength; } }
    private RouteSplineNode[] NodeArray { get { return RouteCurrent.NodeArray; } }
    private RouteSplineNode StartNode { get { return NodeArray[0]; } }
    private RouteSplineNode EndNode { get { return NodeArray[NodeArray.Length - 1]; } }

    protected virtual bool IsCamera { get { return false; } }

    public RoutePreviousAndNewFunction NewRouteFunction { get; set; }

    public Vector3 PosOffsetV3 { get; set; }

    public bool RouteChangeTriggered { get; set; }

    public virtual void Initiate(RouteSpline initialRoute)
    {
        RouteCurrent = initialRoute;
    }

    public float UpdateRoutePosition(float distanceAlongRoute)
    {
        // Node CumulativeDistance is compared directly with distanceAlongRoute, so both use the
        // same scale as StartDistance.
        RouteSplineNode nodeCurrent = GetCurrentNode(distanceAlongRoute);

        // Interpolation needs a following node, so it runs only when the current node is not the
        // last (node Id is used as the array index) and the distance has reached the route start.
        if(nodeCurrent.Id < NodeArray.Length - 1 && distanceAlongRoute >= StartDistance)
        {
            RouteSplineNode nodeNext = GetNextNode(nodeCurrent.Id);

            // The segment length is stored on the later node. Example: current node at cumulative
            // 10, next node DistanceToPreviousNode 4, distance 11 gives progress 0.25.
            float nodeProgress = (distanceAlongRoute - nodeCurrent.CumulativeDistance) / nodeNext.DistanceToPreviousNode;

            Vector3 pos = Vector3.Lerp(nodeCurrent.Position, nodeNext.Position, nodeProgress);
            Quaternion rot = Quaternion.Slerp(nodeCurrent.RotationRoute, nodeNext.RotationRoute, nodeProgress);
            Vector3 movementDir = Vector3.Lerp(nodeCurrent.MovementDir, nodeNext.MovementDir, nodeProgress);

            // The camera hook may also change distanceAlongRoute, and that changed value is what
            // this method returns.
            if (IsCamera)
            {
                CamUpdateData data = UpdateCam(distanceAlongRoute, nodeProgress, nodeCurrent, nodeNext, pos, rot);
                pos = data.Pos;
                rot = data.Rot;
                distanceAlongRoute = data.DistanceAlongRoute;
            }

            RouteData = new RouteData(pos + PosOffsetV3, movementDir, rot, distanceAlongRoute);
        }
        else if (distanceAlongRoute >= EndDistance) // End Of Route
        {
            // Past the end: looping routes wrap, otherwise the traveller moves onto NextRoute or
            // stops at the end node.
            if (!RouteCurrent.Loop)
            {
                if (RouteCurrent.NextRoute != null)
                {
                    RouteSpline prevRoute = RouteCurrent;
                    RouteCurrent = RouteCurrent.NextRoute;

                    if (RouteCurrent.Area != prevRoute.Area)
                    {
                        // Each area has its own distance scale, so leaving one subtracts its
                        // TotalDistance: an area total of 500 and a distance of 510 become 10 in
                        // the new area.
                        distanceAlongRoute -= prevRoute.Area.TotalDistance;
                    }

                    if (IsCamera)
                    {
                        // Set here only for cameras and not cleared by this class.
                        RouteChangeTriggered = true;
                    }


                    // The recursive call refreshes RouteData; its return value is not used, so
                    // this call returns the distance after this step's rebase only.
                    UpdateRoutePosition(distanceAlongRoute);
                }
                else
                {
                    // RouteData is pinned to the last node at EndDistance, but the returned
                    // distance is left unclamped, and the callback runs on every call that lands
                    // here.
                    RouteData = new RouteData(EndNode.Position + PosOffsetV3,
                                                                EndNode.MovementDir,
                                                                EndNode.RotationRoute,
                                                                EndDistance);

                    if (ReachedEndOfRouteFunction != null) { ReachedEndOfRouteFunction.Invoke(); }
                }
            }
            else
            {
                // Wraps forward: with RouteLength 50, a distance 3 past the end comes back as 3
                // past the start.
                distanceAlongRoute -= RouteLength;
                UpdateRoutePosition(distanceAlongRoute);
            }
        }
        else  // Start Of Route
        {
            // Handles a distance behind the route start, mirroring the end-of-route logic with
            // PreviousRoute.
            if (!RouteCurrent.Loop)
            {
                if (RouteCurrent.PreviousRoute != null)
                {
                    RouteSpline prevRoute = RouteCurrent;
                    RouteCurrent = RouteCurrent.PreviousRoute;

                    if (RouteCurrent.Area != prevRoute.Area)
                    {
                        // Moving back into a different area adds that area's TotalDistance, so the
                        // distance lands near the end of its scale.
                        distanceAlongRoute += RouteCurrent.Area.TotalDistance;
                    }


                    UpdateRoutePosition(distanceAlongRoute);
                }
                else
                {
                    // Pinned to the first node at StartDistance, and the start callback fires on
                    // each such call.
                    RouteData = new RouteData(StartNode.Position + PosOffsetV3,
                                                                StartNode.MovementDir,
                                                                StartNode.RotationRoute,
                                                                StartDistance);

                    if (ReachedStartOfRouteFunction != null) { ReachedStartOfRouteFunction.Invoke(); }
                }
            }
            else
            {
                // Wraps backward by adding the route length, so a distance 2 before the start maps
                // to 2 before the end.
                distanceAlongRoute += RouteLength;
                UpdateRoutePosition(distanceAlongRoute);
            }
        }

        return distanceAlongRoute;
    }

    /// <summary>
    /// Default camera hook returns the interpolated pose and distance unchanged; camera subclasses
    /// override it.
    /// </summary>
    protected virtual CamUpdateData UpdateCam(float distanceAlongRoute, float nodeProgress, RouteSplineNode nodeCurrent, RouteSplineNode nodeNext, Vector3 pos, Quaternion rot)
    {
        return new CamUpdateData(pos, rot, distanceAlongRoute);
    }

    public RouteSplineNode GetCurrentNode(float distance)
    {
        // Scans every node and keeps the last one whose CumulativeDistance is not above the
        // distance; the first node is returned when the distance is before all of them. With
        // cumulative distances 0, 5, 12 and distance 7, the node at 5 is returned.
        RouteSplineNode nodeCurrent = NodeArray[0];
        foreach (RouteSplineNode node in NodeArray)
        {
            if (distance >= node.CumulativeDistance)
            {
                nodeCurrent = node;
            }
        }

        return nodeCurrent;
    }
    public RouteSplineNode GetNextNode(int currentNodeId)
    {
        // Falls back in order: the next node in this array, the first node when looping, the first
        // node of NextRoute, and finally the last node of this route.
        int nodeNextId = currentNodeId + 1;
        if (nodeNextId < NodeArray.Length)
        {
            return NodeArray[nodeNextId];
        }

        // There is no next node in this route, if looping this will be the start of this route
        if (RouteCurrent.Loop)
        {
            return NodeArray[0];
        }
        else
        {
            // get next route

            if (RouteCurrent.NextRoute != null)
            {
                return RouteCurrent.NextRoute.NodeArray[0];
            }
        }


        return EndNode;
    }

    /// <summary>
    /// Pose and distance passed back from UpdateCam.
    /// </summary>
    public struct CamUpdateData
    {
        public Vector3 Pos;
        public Quaternion Rot;
        public float DistanceAlongRoute;

        public CamUpdateData(Vector3 pos, Quaternion rot, float distanceAlongRoute)
        {
            Pos = pos;
            Rot = rot;
            DistanceAlongRoute = distanceAlongRoute;
        }
    }
}
