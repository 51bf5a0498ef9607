/*
 * Turns the child transforms of a route object into a dense array of RouteSplineNode samples, each
 * carrying position, distance, rotations and blended camera settings. CalculatePath reads the
 * children through GetPoints and stamps each camera and event component with the sample index of
 * its point. It lets camera nodes inherit unchanged settings from the node before, which for this
 * route's first camera node is the last camera node of PreviousRoute. It then samples
 * Interpolate.NewCatmullRom through the points and walks the samples to build distances, rotations
 * and camera values. Every call replaces NodeArray, CameraNodeList, EventNodeList, RouteLength,
 * StartDistance, EndDistance and StartPoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class RouteSpline : MonoBehaviour
{
	/// <summary>
	/// Forwarded to Interpolate.NewCatmullRom as its loop flag.
	/// </summary>
	public bool Loop;
	/// <summary>
	/// Each editor point therefore spans BetweenNodeCount + 1 sample indices: with 5, points 0, 1
	/// and 2 map to nodes 0, 6 and 12.
	/// </summary>
	public int BetweenNodeCount = 5; // these are essentially the number of nodes to add between those created in the editor
	/// <summary>
	/// Cleared and set by RouteSwapper when the next route is exchanged; CalculatePath does not
	/// read it.
	/// </summary>
	public bool IsActive = true;
	public bool IsVisible = true;
	/// <summary>
	/// Rebuilt by every CalculatePath call with one entry per sample, where index i is the same
	/// number stamped into the Node fields of camera and event components.
	/// </summary>
	public RouteSplineNode[] NodeArray;
	/// <summary>
	/// Its CameraNodeList supplies the inherited settings for this route's first camera node.
	/// </summary>
	public RouteSpline PreviousRoute;
	public RouteSpline NextRoute;
	/// <summary>
	/// Camera components in child order, rebuilt by CalculatePath; a following route inherits from
	/// the last entry.
	/// </summary>
	public List<RouteSplineCameraNode> CameraNodeList;
	public List<RouteSplineEventBase> EventNodeList;
	/// <summary>
	/// Sum of all sample spacings, with coincident samples after the first counted as 1.
	/// </summary>
	public float RouteLength;
	public float StartDistance;
	/// <summary>
	/// Always StartDistance + RouteLength after CalculatePath: a start of 100 with a length of 40
	/// ends at 140.
	/// </summary>
	public float EndDistance;
	/// <summary>
	/// Position of the first child, and the point the first sample's spacing is measured from.
	/// </summary>
	public Vector3 StartPoint;

	/// <summary>
	/// RouteSwapper calls UpdateEventNodes on it after relinking routes.
	/// </summary>
	public Area Area;

	public bool HighSpeedModeOn;

	public bool HasAlreadyBeenExplored { get; set; }

	/// <summary>
	/// Returns the direct children in hierarchy order. With updateName set, children that carry a
	/// RouteSplineEventBase also get a suffix naming what they refer to. Only the first matching
	/// kind below contributes, checked in the order EnemySpawnTrigger, EnemySplineSpawnTrigger,
	/// RouteSplineEventNode with a trigger, EnemySpawnTriggerSingular.
	/// </summary>
	public Transform[] GetPoints(bool updateName)
	{
		Transform[] childPoints = new Transform[transform.childCount];
		int counter = 0;
		foreach (Transform child in transform)
		{
			if (updateName)
			{
                // The name is rebuilt from scratch, so repeated calls do not pile up suffixes.
                child.name = "Point(" + counter + ")";

				if (child.GetComponent<RouteSplineEventBase>())
				{
					// Each non-null reference on this trigger appends its own suffix, so a name
					// can carry an object name and a pool type together.
					EnemySpawnTrigger enemyTrigger = child.GetComponent<EnemySpawnTrigger>();
					if (enemyTrigger)
					{
						if (enemyTrigger.EnemyObj != null)
						{
							child.name += " " + enemyTrigger.EnemyObj.gameObject.name;
						}
						if (enemyTrigger.EnemyPool != null)
						{
							child.name += " " + enemyTrigger.EnemyPool.EnemyType;
						}
                        if (enemyTrigger.SingularEnemyToken != null)
                        {
                            child.name += " " + enemyTrigger.SingularEnemyToken.gameObject.name;
                        }
					}
					else
					{
                        EnemySplineSpawnTrigger splineEnemyTrigger = child.GetComponent<EnemySplineSpawnTrigger>();
                        if (splineEnemyTrigger)
                        {
                            if (splineEnemyTrigger.EnemyObj != null)
                            {
                                child.name += " spline " + splineEnemyTrigger.EnemyObj.gameObject.name;
                            }
                            if (splineEnemyTrigger.EnemyPool != null)
                            {
                                child.name += " spline " + splineEnemyTrigger.EnemyPool.EnemyType;
                            }
                        }
                        else
                        { 
                            RouteSplineEventNode eventNode = child.GetComponent<RouteSplineEventNode>();
                            if (eventNode != null && eventNode.EventTrigger != null)
                            {
                                // Rename the event node with name of trigger.
                                if (eventNode.EventTrigger.transform != child)
                                {
                                    child.name += " " + eventNode.EventTrigger.gameObject.name;
                                }
                                else
                                {
                                    child.name += " Trigger";
                                }
                            }
                            else
                            {
                                EnemySpawnTriggerSingular singularEnemyTrigger = child.GetComponent<EnemySpawnTriggerSingular>();
                                if (singularEnemyTrigger && singularEnemyTrigger.EnemyObj != null)
                                {
                                    child.name += " " + singularEnemyTrigger.EnemyObj.gameObject.name;
                                }
                            }
                        }

					}

				}

			}

			childPoints[counter] = child;
			counter++;
		}
		return childPoints;
	}

	/// <summary>
	/// Needs at least one child, because points[0] is read. It also needs at least one
	/// RouteSplineCameraNode among the children, because the first sample takes CameraNodeList[0].
	/// Every cumulative distance is offset by startDistance.
	/// </summary>
	public void CalculatePath(float startDistance)
	{
        RouteLength = 0;
		StartDistance = startDistance;

        // Names are left as they are here; only GetPoints(true) renames.
        Transform[] points = GetPoints(false);
        // Both lists are recreated, so removed components drop out and no component appears twice.
        CameraNodeList = new List<RouteSplineCameraNode>();
        EventNodeList = new List<RouteSplineEventBase>();

		for (int i = 0; i < points.Length; i++)
		{
            // With BetweenNodeCount 5, the third point (i = 2) gets node 12.
            int nodeNumber = i * (BetweenNodeCount + 1);

            RouteSplineCameraNode splineCamerNode = points[i].GetComponent<RouteSplineCameraNode>();
            if (splineCamerNode)
            {
                splineCamerNode.Node = nodeNumber;

                // Presets are applied first, and the carry-over below overwrites any group whose
                // Change flag is off. A preset therefore only shows on a node that enables that
                // change, or on a node with nothing to inherit from.
                splineCamerNode.SetCamDepth();
                splineCamerNode.SetCamFov();
                splineCamerNode.SetCamSpeed();

                // Settings this node doesn't change are carried over from the previous camera node
                RouteSplineCameraNode previousCamNode = null;
                // Carry-over chains, because the previous node has already inherited from its own
                // predecessor; an unchanged setting flows down from the last node that changed it.
                if (CameraNodeList.Count > 0)
                {
                    previousCamNode = CameraNodeList[CameraNodeList.Count - 1];
                }
                else if (PreviousRoute != null && PreviousRoute.CameraNodeList != null && PreviousRoute.CameraNodeList.Count > 0)
                {
                    // Reached only for this route's first camera node. PreviousRoute's list holds
                    // entries only once its own CalculatePath has run.
                    previousCamNode = PreviousRoute.CameraNodeList[PreviousRoute.CameraNodeList.Count - 1];
                }

                if (previousCamNode != null)
                {
                    if (!splineCamerNode.ChangeDepth)
                    {
                        splineCamerNode.DepthZ = previousCamNode.DepthZ;
                    }
                    if (!splineCamerNode.ChangeFov)
                    {
                        splineCamerNode.Fov = previousCamNode.Fov;
                    }
                    if (!splineCamerNode.ChangePositionOffset)
                    {
                        splineCamerNode.PositionOffsetX = previousCamNode.PositionOffsetX;
                        splineCamerNode.PositionOffsetY = previousCamNode.PositionOffsetY;
                    }
                    if (!splineCamerNode.ChangeViewAngle)
                    {
                        splineCamerNode.ViewAngleOffsetX = previousCamNode.ViewAngleOffsetX;
                        splineCamerNode.ViewAngleOffsetY = previousCamNode.ViewAngleOffsetY;
                        splineCamerNode.ViewAngleOffsetZ = previousCamNode.ViewAngleOffsetZ;
                        splineCamerNode.RouteAngleX = previousCamNode.RouteAngleX;
                        splineCamerNode.RouteAngleY = previousCamNode.RouteAngleY;
                        splineCamerNode.RouteAngleZ = previousCamNode.RouteAngleZ;
                    }
                    if (!splineCamerNode.ChangeScreenSize)
                    {
                        splineCamerNode.ScreenExtensionUpper = previousCamNode.ScreenExtensionUpper;
                        splineCamerNode.ScreenExtensionLower = previousCamNode.ScreenExtensionLower;
                        splineCamerNode.ScreenExtensionForward = previousCamNode.ScreenExtensionForward;
                        splineCamerNode.ScreenExtensionBackward = previousCamNode.ScreenExtensionBackward;
                        splineCamerNode.ScreenExtensionPercentUpper = previousCamNode.ScreenExtensionPercentUpper;
                        splineCamerNode.ScreenExtensionPercentLower = previousCamNode.ScreenExtensionPercentLower;
                        splineCamerNode.ScreenExtensionPercentForward = previousCamNode.ScreenExtensionPercentForward;
                        splineCamerNode.ScreenExtensionPercentBackward = previousCamNode.ScreenExtensionPercentBackward;
                    }
                    if (!splineCamerNode.ChangeMovementArea)
                    {
                        splineCamerNode.MovementAreaExtensionUpper = previousCamNode.MovementAreaExtensionUpper;
                        splineCamerNode.MovementAreaExtensionLower = previousCamNode.MovementAreaExtensionLower;
                        splineCamerNode.MovementAreaExtensionForward = previousCamNode.MovementAreaExtensionForward;
                        splineCamerNode.MovementAreaExtensionBackward = previousCamNode.MovementAreaExtensionBackward;
                    }
                    if (!splineCamerNode.ChangeSpeed)
                    {
                        splineCamerNode.Speed = previousCamNode.Speed;
                    }
                    if (!splineCamerNode.ChangeRollAngle)
                    {
                        splineCamerNode.RollAngleOffset = previousCamNode.RollAngleOffset;
                    }
                }

                CameraNodeList.Add(splineCamerNode);
            }

            // Every event component on the point gets the same node, so several events can share
            // one point, listed in component order.
            RouteSplineEventBase[] eventNodes = points[i].GetComponents<RouteSplineEventBase>();
            if (eventNodes != null && eventNodes.Length > 0)
            {
                foreach (RouteSplineEventBase eventNode in eventNodes)
                {
                    eventNode.Node = nodeNumber;

                    EventNodeList.Add(eventNode);
                }
            }
		}

		// The sampled positions are enumerated once by the loop below, which may stop before the
		// sequence ends.
		IEnumerable<Vector3> nodePositionList = Interpolate.NewCatmullRom(points, BetweenNodeCount, Loop);
		
		List<Vector3> nodes = new List<Vector3>();
		List<float> distances = new List<float>();
        List<float> routeDistances = new List<float>();

        // The first sample's spacing is measured from here, so a first sample that coincides with
        // the first point adds 0.
        StartPoint = points[0].transform.position;
        Vector3 lastPos = StartPoint;
        bool hasPlayedOnce = false;
		int count = 0;
		int samplesPerNode = BetweenNodeCount + 1;
        int nodeNumberTracker = 0;
        int counter = 0;
        // Running total seeded with StartDistance. With StartDistance 10 and spacings 0, 2 and 3,
        // the entries are 10, 12 and 15; EndDistance is 15 and RouteLength is 5.
        float lastDistance = StartDistance;
		foreach (Vector3 nodePos in nodePositionList)
		{
			nodes.Add(nodePos);

			// Calculate distance
			float distance = Vector3.Distance(lastPos, nodePos);
            // A zero distance after the first node would be wrong, so use the default spacing of 1 instead.
            if (counter > 0 && Mathf.Approximately(distance, 0))
            {
                // This keeps the cumulative distances strictly increasing after the first sample.
                distance = 1;
            }

			distances.Add(distance);
			RouteLength += distance;
            lastDistance += distance;
            routeDistances.Add(lastDistance);

            // Replace last position with new, for loop again
            lastPos = nodePos;

            count++;
            counter++;

            // Check for change in node
            if (count == samplesPerNode)
            {
                count = 0;
                nodeNumberTracker++;
            }

            // The sample is already stored, so a second return to StartPoint becomes the final
            // node and enumeration stops; the first match only arms the flag. Unity's Vector3 ==
            // tolerates tiny differences.
            if (lastPos == StartPoint)
			{
                if (hasPlayedOnce)
				{
					break;
				}

				hasPlayedOnce = true;
			}
		}

        EndDistance = lastDistance;

        // These values persist across iterations. A sample whose successor coincides with it, and
        // the last sample, reuse the rotations and angle change of the sample before. If the first
        // pair coincide, identity and zero are stored.
        Quaternion rotation = Quaternion.identity;
        Quaternion rotationViewAngle = Quaternion.identity;
        Quaternion forwardsRotation = Quaternion.identity;
        Vector2 angleChangeToUse = Vector2.zero;
        Vector3 oldGoalPostion = Vector3.zero;
        // This flag and hasAlternativeRollContextAngle change only on samples where a camera node
        // begins, and stay in force until the next camera node.
        bool usingIndependentAngles = false;
        
        List<Quaternion> routeRotationList = new List<Quaternion>();
        List<Quaternion> routeViewAngleList = new List<Quaternion>();
        List<Quaternion> forwardsRotationList = new List<Quaternion>();
        List<Vector3> routeFacingDirectionList = new List<Vector3>();

        List<Vector2> viewRollList = new List<Vector2>();
        bool hasAlternativeRollContextAngle = false;
        List<float> depthZList = new List<float>();
        List<float> fovList = new List<float>();
        List<Vector2> cameraOffsetsXYList = new List<Vector2>();
        List<float> speedList = new List<float>();
        List<float> screenUpperList = new List<float>();
        List<float> screenLowerList = new List<float>();
        List<float> screenForwardList = new List<float>();
        List<float> screenBackwardList = new List<float>();
        List<float> screenPercentUpperList = new List<float>();
        List<float> screenPercentLowerList = new List<float>();
        List<float> screenPercentForwardList = new List<float>();
        List<float> screenPercentBackwardList = new List<float>();
        List<float> movementUpperList = new List<float>();
        List<float> movementLowerList = new List<float>();
        List<float> movementForwardList = new List<float>();
        List<float> movementBackwardList = new List<float>();

        // Walk state: camNode is the active camera node and nextCamNode the one being blended
        // toward. camNodeCounter counts samples since camNode began, and spacingChange is the
        // blend step per sample.
        int nodeTrack = 0; 
        RouteSplineCameraNode camNode = null;
        RouteSplineCameraNode nextCamNode = null;
        float spacingChange = 0;
        int camNodeCounter = 0;
        for (int i = 0; i < nodes.Count; i++)
        {
            bool newNode = false;
            // Check to see if we have reached a new cam node
            if (nextCamNode == null || i == nextCamNode.Node)
            {
                // On the first sample, the first camera node is taken whatever its Node, so its
                // settings also cover any samples before it.
                newNode = true;

                camNode = CameraNodeList[nodeTrack];
                camNodeCounter = 0;

                nodeTrack++;
                if (nodeTrack < CameraNodeList.Count)
                {
                    nextCamNode = CameraNodeList[nodeTrack];

                    // Nodes 6 and 18 give nodeDiff 12 and a step of 1/12, so six samples past node
                    // 6 the blend factor is 0.5.
                    int nodeDiff = nextCamNode.Node - camNode.Node;
                    spacingChange = 1f / (float)nodeDiff;
                }
                else
                {
                    // After the last camera node the walk blends toward itself, so its values hold
                    // to the end of the route.
                    nextCamNode = camNode;

                    spacingChange = 1;
                }
            }
            

            float depth = 0;
            float fov = 0;
            float speed = 0;
            Vector3 routeAngle = Vector3.zero;
            Vector3 viewAngle = Vector3.zero;
            Vector2 posOffset = Vector2.zero;
            float rollAngle = 0;
            float extensionUpper = 0;
            float extensionLower = 0;
            float extensionForward = 0;
            float extensionBackward = 0;
            float extensionPercentUpper = 0;
            float extensionPercentLower = 0;
            float extensionPercentForward = 0;
            float extensionPercentBackward = 0;
            float movementUp = 0;
            float movementDown = 0;
            float movementForward = 0;
            float movementBackward = 0;

            // It is 0 at the camera node and approaches 1 just before the next one; Mathf.Lerp and
            // Vector3.Lerp clamp any overshoot.
            float interpolate = (float)camNodeCounter * spacingChange;

            // At a camera node the values are copied directly, which are the same numbers Lerp at
            // 0 would give, and the two angle-mode flags are refreshed.
            if (newNode)
            {
                speed = camNode.Speed;
                depth = camNode.DepthZ;
                fov = camNode.Fov;
                rollAngle = camNode.RollAngleOffset;
                viewAngle = new Vector3(camNode.ViewAngleOffsetX, camNode.ViewAngleOffsetY, camNode.ViewAngleOffsetZ);
                posOffset = new Vector2(camNode.PositionOffsetX, camNode.PositionOffsetY);
                extensionUpper = camNode.ScreenExtensionUpper;
                extensionLower = camNode.ScreenExtensionLower;
                extensionForward = camNode.ScreenExtensionForward;
                extensionBackward = camNode.ScreenExtensionBackward;
                extensionPercentUpper = camNode.ScreenExtensionPercentUpper;
                extensionPercentLower = camNode.ScreenExtensionPercentLower;
                extensionPercentForward = camNode.ScreenExtensionPercentForward;
                extensionPercentBackward = camNode.ScreenExtensionPercentBackward;
                movementUp = camNode.MovementAreaExtensionUpper;
                movementDown = camNode.MovementAreaExtensionLower;
                movementForward = camNode.MovementAreaExtensionForward;
                movementBackward = camNode.MovementAreaExtensionBackward;
                routeAngle = new Vector3(camNode.RouteAngleX, camNode.RouteAngleY, camNode.RouteAngleZ);
                usingIndependentAngles = camNode.UseIndependentViewAngle;
                hasAlternativeRollContextAngle = camNode.UseIndependentRouteAngle;
            }
            else
            {
                speed = Mathf.Lerp(camNode.Speed, nextCamNode.Speed, interpolate);
                depth = Mathf.Lerp(camNode.DepthZ, nextCamNode.DepthZ, interpolate);
                fov = Mathf.Lerp(camNode.Fov, nextCamNode.Fov, interpolate);
                rollAngle = Mathf.Lerp(camNode.RollAngleOffset, nextCamNode.RollAngleOffset, interpolate);
                viewAngle = Vector3.Lerp(camNode.ViewAngleOffset, nextCamNode.ViewAngleOffset, interpolate);
                posOffset = Vector2.Lerp(camNode.PositionOffset, nextCamNode.PositionOffset, interpolate);
                extensionUpper = Mathf.Lerp(camNode.ScreenExtensionUpper, nextCamNode.ScreenExtensionUpper, interpolate);
                extensionLower = Mathf.Lerp(camNode.ScreenExtensionLower, nextCamNode.ScreenExtensionLower, interpolate);
                extensionForward = Mathf.Lerp(camNode.ScreenExtensionForward, nextCamNode.ScreenExtensionForward, interpolate);
                extensionBackward = Mathf.Lerp(camNode.ScreenExtensionBackward, nextCamNode.ScreenExtensionBackward, interpolate);
                extensionPercentUpper = Mathf.Lerp(camNode.ScreenExtensionPercentUpper, nextCamNode.ScreenExtensionPercentUpper, interpolate);
                extensionPercentLower = Mathf.Lerp(camNode.ScreenExtensionPercentLower, nextCamNode.ScreenExtensionPercentLower, interpolate);
                extensionPercentForward = Mathf.Lerp(camNode.ScreenExtensionPercentForward, nextCamNode.ScreenExtensionPercentForward, interpolate);
                extensionPercentBackward = Mathf.Lerp(camNode.ScreenExtensionPercentBackward, nextCamNode.ScreenExtensionPercentBackward, interpolate);
                movementUp = Mathf.Lerp(camNode.MovementAreaExtensionUpper, nextCamNode.MovementAreaExtensionUpper, interpolate);
                movementDown = Mathf.Lerp(camNode.MovementAreaExtensionLower, nextCamNode.MovementAreaExtensionLower, interpolate);
                movementForward = Mathf.Lerp(camNode.MovementAreaExtensionForward, nextCamNode.MovementAreaExtensionForward, interpolate);
                movementBackward = Mathf.Lerp(camNode.MovementAreaExtensionBackward, nextCamNode.MovementAreaExtensionBackward, interpolate);
                routeAngle = Vector3.Lerp(camNode.RouteAngle, nextCamNode.RouteAngle, interpolate);
            }

            speedList.Add(speed);
            depthZList.Add(depth);
            fovList.Add(fov);
            cameraOffsetsXYList.Add(posOffset);
            screenUpperList.Add(extensionUpper);
            screenLowerList.Add(extensionLower);
            screenForwardList.Add(extensionForward);
            screenBackwardList.Add(extensionBackward);
            screenPercentUpperList.Add(extensionPercentUpper);
            screenPercentLowerList.Add(extensionPercentLower);
            screenPercentForwardList.Add(extensionPercentForward);
            screenPercentBackwardList.Add(extensionPercentBackward);
            movementUpperList.Add(movementUp);
            movementLowerList.Add(movementDown);
            movementForwardList.Add(movementForward);
            movementBackwardList.Add(movementBackward);

            camNodeCounter++;

            // The last sample has no successor and keeps the previous sample's rotations.
            if (i < (nodes.Count - 1))
            {
                // Calculate rotation and look at
                int next = i + 1;
                // Coincident consecutive samples give no direction, so the rotations are left as
                // they were.
                if (!Mathf.Approximately(Vector3.Distance(nodes[i], nodes[next]), 0))
                {
                    // Heights are dropped so the yaw follows the route on the horizontal plane
                    // only.
                    Vector3 forwardRelative = new Vector3(nodes[i].x, 0, nodes[i].z);
                    Vector3 forwardRelativeTarget = new Vector3(nodes[next].x, 0, nodes[next].z);
                    Vector3 facingDirection = Calculations.GetDirBetween2Vectors(forwardRelative, forwardRelativeTarget);

                    // Stored per sample as the facing direction, with the slope included.
                    oldGoalPostion = Calculations.GetDirBetween2Vectors(nodes[i], nodes[next]);

                    if (!float.IsNaN(facingDirection.x))
                    {
                        // Yaws toward the horizontal direction, then rolls by rollAngle degrees
                        // around the resulting forward axis.
                        rotation = Quaternion.LookRotation(facingDirection, Vector3.up) * Quaternion.AngleAxis(rollAngle, Vector3.forward);
                    }
                    else
                    {
                        // Fallback when the direction helper yields NaN: no yaw, roll only.
                        rotation = Quaternion.identity * Quaternion.AngleAxis(rollAngle, Vector3.forward);
                    }

                    // If a route does not use independent angles for view, forward rotation, the angles for rotation that we would usually use in calculation here
                    // are based on the forward facing direction.
                    if (!usingIndependentAngles)
                    {
                        // The -90 makes a zero X offset look along the route's local left.
                        // AngleAxis(-90, up) turns forward into left, so with all offsets zero,
                        // forwardsRotation * forward equals rotation * left.
                        forwardsRotation = rotation * Quaternion.AngleAxis(viewAngle.x - 90, Vector3.up) * Quaternion.AngleAxis(viewAngle.y, Vector3.right) * Quaternion.AngleAxis(viewAngle.z, Vector3.forward);
                    }
                    else
                    {
                        // Independent mode ignores the route's yaw and roll, so zero offsets look
                        // along world forward.
                        forwardsRotation = Quaternion.AngleAxis(viewAngle.x, Vector3.up) * Quaternion.AngleAxis(viewAngle.y, Vector3.right) * Quaternion.AngleAxis(viewAngle.z, Vector3.forward);
                    }
                    

                    // In the independent case a zero route angle gives AngleAxis(90, up) * left,
                    // which is world forward and matches an independent view angle of zero.
                    // Otherwise the reference is the route rotation itself.
                    if (!hasAlternativeRollContextAngle)
                    {
                        // Except for these extra angles, which changes not just where our character is facing, but the direction they consider forward (since we take their forward vector into account). The roll context
                        // may only be used in situations where we have independent angles - otherwise the position of the route node calculated above already factors it in
                        rotationViewAngle = rotation;
                    }
                    else
                    {
                        // This position is pretty arbitrary since we apply it as the context angle - basically like it was left
                        rotationViewAngle = Quaternion.AngleAxis(routeAngle.x + 90, Vector3.up) * Quaternion.AngleAxis(routeAngle.y, Vector3.right) * Quaternion.AngleAxis(routeAngle.z, Vector3.forward);
                    }

                    // This is the reference the view is compared with. In the default case both it
                    // and the view forward equal rotation * left, so no angle change results.
                    Vector3 localForwardDir = rotationViewAngle * Vector3.left;

                    // This rotation carries the view's forward onto the reference, and its Euler
                    // angles become the per-sample yaw and pitch correction.
                    Quaternion quat = Quaternion.FromToRotation(forwardsRotation * Vector3.forward, localForwardDir);

                    // Convert the resulting pitch and yaw to -180/180 scale, plus reduce strength by half
                    float y = quat.eulerAngles.y;
                    // An eulerAngles.y of 350 becomes -10, is negated to 10 and is stored as 5.
                    if (y > 180) { y = y - 360; }
                    y = -y;

                    // DeltaAngle gives the signed shortest turn from -x to z, within -180 to 180.
                    // With an Euler x of 10 and z of 0 it is 10, which is negated to -10 and
                    // stored as -5.
                    float x = Mathf.DeltaAngle(-quat.eulerAngles.x, quat.eulerAngles.z);
                    if (x > 180) { x = x - 360; }
                    x = -x;

                    // Stored as (yaw, pitch) in the view roll slot of the node.
                    angleChangeToUse = new Vector2(y * 0.5f, x * 0.5f);

                }
            }

            // Every list gets exactly one entry per sample, keeping them index-aligned with nodes,
            // distances and routeDistances for the build below.
            routeFacingDirectionList.Add(oldGoalPostion);
            routeRotationList.Add(rotation);
            routeViewAngleList.Add(rotationViewAngle);
            forwardsRotationList.Add(forwardsRotation);
            viewRollList.Add(angleChangeToUse);
        }

        // NodeArray is replaced rather than updated.
        NodeArray = new RouteSplineNode[nodes.Count];

        for (int i = 0; i < NodeArray.Length; i++)
        {
            RouteSplineNode routeSplineNode = new RouteSplineNode(i, nodes[i], routeFacingDirectionList[i],
                routeRotationList[i], routeViewAngleList[i], forwardsRotationList[i],
                distances[i], routeDistances[i],
                speedList[i], depthZList[i], fovList[i], cameraOffsetsXYList[i], viewRollList[i],
                screenUpperList[i], screenLowerList[i], screenForwardList[i], screenBackwardList[i],
                screenPercentUpperList[i], screenPercentLowerList[i], screenPercentForwardList[i], screenPercentBackwardList[i],
                movementUpperList[i], movementLowerList[i], movementForwardList[i], movementBackwardList[i]);
            NodeArray[i] = routeSplineNode;
        }
    }
    
	/// <summary>
	/// Per-axis difference Angle2 - Angle1, wrapped once by 360, so Euler angles within 0 to 360
	/// give a result within -180 to 180. An x going from 350 to 10 gives -340, corrected to 20.
	/// </summary>
	private Vector3 AngleDifference(Vector3 Angle1, Vector3 Angle2)
	{
		Vector3 ReturnVec;
		ReturnVec = new Vector3();
		ReturnVec.x = Angle2.x - Angle1.x;
		if (ReturnVec.x > 180)
		{
			ReturnVec.x -= 360;
		}
		else if (ReturnVec.x < -180)
		{
			ReturnVec.x += 360;
		}
		
		ReturnVec.y = Angle2.y - Angle1.y;
		if (ReturnVec.y > 180)
		{
			ReturnVec.y -= 360;
		}
		else if (ReturnVec.y < -180)
		{
			ReturnVec.y += 360;
		}

		ReturnVec.z = Angle2.z - Angle1.z;
		if (ReturnVec.z > 180)
		{
			ReturnVec.z -= 360;
		}
		else if (ReturnVec.z < -180)
		{
			ReturnVec.z += 360;
		}

		return ReturnVec;
	}
}
