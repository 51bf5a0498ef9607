/*
 * Static helpers shared across gameplay code: angle and direction math, circle, ellipse and Bezier
 * sampling, projectile launch solving, easing wrappers, spline node lookup, time and number
 * formatting, and aspect-ratio reduction. None of the methods keep state. They read only their
 * arguments, plus Physics.gravity and UnityEngine.Random where used. Several build on each other:
 * the angle-from-points and Bezier tangent methods normalize through GetDirBetween2Vectors, the
 * Bezier length and tangent sample Bezier2, the easing and motion-time methods go through
 * Interpolate.Ease, and the aspect-ratio methods reduce by GCD. The spline lookups assume nodes
 * are ordered by ascending CumulativeDistance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Deriving from MonoBehaviour lets DestroyAllChildrenEditor call the inherited DestroyImmediate
/// without qualifying it.
/// </summary>
public class Calculations : MonoBehaviour {

    // ------------------------
    // ANGLES AND DIRECTIONS
    // ------------------------
    public static float GetAngle(float x, float y) {
        // Atan2(x, y) swaps the usual argument order, so the angle is measured from +Y toward +X:
        // (0,1) gives 0 and (1,0) gives 90, in the range -180 to 180.
        return Mathf.Atan2(x, y) * Mathf.Rad2Deg;
    }

    public static float GetAngle(Vector2 dir) {
        return Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
    }

    public static float GetSurfaceAngle(Vector3 normal) {
        // The angle is unsigned, from 0 to 180: flat ground with normal (0,1,0) gives 0 and a
        // vertical wall gives 90.
        return Vector3.Angle(normal, Vector3.up);
    }

    public static float Radians(float angle) {
        return angle * Mathf.Deg2Rad;
    }

    public static float GetAngle2D(Vector2 v0, Vector2 v1) {
        // This is the standard angle from +X counterclockwise, since 180/PI equals Rad2Deg: from
        // (0,0) to (0,1) gives 90.
        return Mathf.Atan2((v1.y - v0.y), (v1.x - v0.x)) * (180 / Mathf.PI);
    }

    public static float GetAngle3D(Vector3 v0, Vector3 v1) {
        // The angle is measured in the XZ plane from +X toward +Z: from the origin to (0,0,1)
        // gives 90.
        return (Mathf.Atan2((v1.z - v0.z), (v1.x - v0.x)) * (180 / Mathf.PI));
    }

	public static float GetAngle360(Vector3 from, Vector3 to, Vector3 forward) {
		Vector3 dir = GetDirBetween2Vectors(from, to);
		// With forward (0,0,1), up × forward is (1,0,0), the horizontal right-hand side of
		// forward.
		Vector3 cross = Vector3.Cross(Vector3.up, forward);
		float ang = Vector3.Angle (dir, forward);
		// Vector3.Angle gives 0 to 180. The dot with the right vector supplies a sign for the
		// side, and Mathf.Abs then keeps only the magnitude, so the result stays between 0 and
		// 180.
		return Mathf.Abs(Mathf.Sign(Vector3.Dot(dir, cross)) * ang);
	}

	public static float GetAngleFromDir(Vector3 dir, Vector3 forward) {
		Vector3 cross = Vector3.Cross(Vector3.up, forward);
		// dir need not be unit length, because Vector3.Angle normalizes its inputs.
		float ang = Vector3.Angle (dir, forward);
		return Mathf.Abs(Mathf.Sign(Vector3.Dot(dir, cross)) * ang);
	}

    /// <summary>
    /// The two cross products build a right/forward basis perpendicular to axis, so Atan2 gives the
    /// signed angle of v around axis, in -180 to 180. clockwise reverses right while forward comes
    /// out the same, which flips the sign. With a unit-length axis both basis vectors have equal
    /// length, so their scale cancels in Atan2.
    /// </summary>
    public static float AngleOffAroundAxis(Vector3 v, Vector3 forward, Vector3 axis, bool clockwise = false) {
        Vector3 right;
        if (clockwise) {
            right = Vector3.Cross(forward, axis);
            forward = Vector3.Cross(axis, right);
        }
        else {
            right = Vector3.Cross(axis, forward);
            forward = Vector3.Cross(right, axis);
        }
        return Mathf.Atan2(Vector3.Dot(v, right), Vector3.Dot(v, forward)) * Mathf.Rad2Deg;
    }

    public static Vector3 GetFlattenedDir(Vector3 dir) {
        // Dropping Y before normalizing gives a unit direction on the ground plane; a purely
        // vertical dir normalizes to Vector3.zero.
        Vector3 outputDir = new Vector3(dir.x , 0, dir.z);
        return outputDir.normalized;
    }

    public static float GetFlattenedDistance(Vector3 pos0, Vector3 pos1) {
        // Only X and Z are compared, so a height difference adds nothing to the distance.
        return Vector2.Distance(new Vector2(pos0.x , pos0.z), new Vector2(pos1.x , pos1.z));
    }

    public static float GetSpacedPosition(int i, int total, float spacing) {
        // The items are centred on zero. For total 3 and spacing 2, indices 0, 1 and 2 give -2, 0
        // and 2; for total 2 they give -1 and 1.
        float result = (i * spacing) - (total * spacing * 0.5f) + (spacing * 0.5f);
        return result;
    }

    public static Quaternion GetEffectRotation(int facingDir, Quaternion surfaceRotation, float angleOffset = 0) {
        // facingDir is expected to be 1 or -1. The offset is mirrored by the facing, and -1 turns
        // the result round by 180: with offset 10, facing 1 gives 100 and facing -1 gives 90 - 10
        // + 180 = 260.
        float angle = 90 + angleOffset * facingDir;
        if (facingDir == -1) {
            angle += 180;
        }
        // Multiplying on the right turns around the surface's own local up axis, not world up.
        Quaternion rotation = surfaceRotation * Quaternion.AngleAxis(angle, Vector3.up);

        return rotation;
    }

    // ------------------------
    // MATH
    // ------------------------
    public static Vector2 GetPointAroundCircle(float radius, float degrees) {
        float a = degrees * Mathf.Deg2Rad;

        // Angles run counterclockwise from +X: radius 2 at 90 degrees gives about (0,2).
        return new Vector2(radius * Mathf.Cos(a), radius * Mathf.Sin(a));
    }

    public static Vector3 GetPointAroundCircleV3(float radius, float degrees) {
        float a = degrees * Mathf.Deg2Rad;

        // This is the same point placed in the XY plane, with Z fixed at 0.
        return new Vector3(radius * Mathf.Cos(a), radius * Mathf.Sin(a), 0);
    }

    public static Vector2 GetPointAroundOval(float radius, float degrees, Vector2 elipse) {
        float a = degrees * Mathf.Deg2Rad;

        // Each axis is scaled separately: radius 1 at 0 degrees with elipse (2,1) gives (2,0).
        float dirX = radius * Mathf.Cos(a) * elipse.x;
        float dirY = radius * Mathf.Sin(a) * elipse.y;

        return new Vector2(dirX, dirY);
    }

    public static Vector3 GetPointAroundOval3D(float radius, float degrees, Vector3 elipse) {
        float a = degrees * Mathf.Deg2Rad;

        float dirX = radius * Mathf.Cos(a) * elipse.x;
        float dirY = radius * Mathf.Sin(a) * elipse.y;

        // The sine component goes into Z, so the oval lies flat on the XZ plane.
        return new Vector3(dirX, 0, dirY);
    }

    public static Vector2 ConvertAngleToDirection(float angle) {

        Vector2 direction;

        // 0 degrees gives (1,0) and 90 gives (0,1), matching GetAngle2D's convention rather than
        // GetAngle's Y-based one.
        float angleRadians = angle * Mathf.Deg2Rad;

        direction.x = Mathf.Cos(angleRadians);
        direction.y = Mathf.Sin(angleRadians);

        return direction;
    }

    public static Vector3 GetQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
        float u = 1 - t;
        float tt = t * t;

        // t = 0 gives p0 and t = 1 gives p2; t = 0.5 gives 0.25·p0 + 0.5·p1 + 0.25·p2. This is the
        // same curve as Bezier2.
        return u * u * p0 + 2 * u * t * p1 + tt * p2;
    }

    // ------------------------
    // QUATERNIONS
    // ------------------------
    public static Quaternion GetRandomInsideCone(float conicAngle, Vector3 spinDir, Vector3 upDir) {
        // The float overload is used because conicAngle is a float, so the tilt is any value from
        // 0 to conicAngle.
        Quaternion conicRotationOffset = Quaternion.AngleAxis(UnityEngine.Random.Range(0, conicAngle), upDir);
        Quaternion spinRotationOffset = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), spinDir);
        // The tilt about upDir is applied first and the random spin about spinDir second. The
        // result only sweeps a cone around spinDir when upDir is perpendicular to it.
        return spinRotationOffset * conicRotationOffset;
    }

    // ------------------------
    // DIRECTIONS
    // ------------------------
    public static int Convert8DirectionsTo2Directions(int dir) {
        // Only 6 maps to -1; every other value, including out-of-range ones, maps to 1.
        int faceDir = 1;
        if (dir == 6) {
            faceDir = -1;
        }
        return faceDir;
    }

    // Returns the 2D direction between two vectors, excluding Y axis
    public static Vector3 GetFlattenedDirBetween2Vectors(Vector3 from, Vector3 to) {
        Vector3 dir = to - from;
        // Y is zeroed before the length is taken, so the result is unit length on the ground
        // plane. The points must differ in X or Z, because that length is the divisor.
        dir.y = 0;
        float length = dir.magnitude;
        dir = dir / length;
        return dir;
    }

    // Returns the 2D rotation from one vector to another, excluding Y axis
    public static Quaternion GetFlattenedRotationToTarget(Vector3 from, Vector3 to) {
        Vector3 dir = GetFlattenedDirBetween2Vectors(from, to);
        // The direction is flat, so the rotation is a pure yaw about world up.
        return Quaternion.LookRotation(dir);
    }

    // Returns the direction of going from one vector to another
    public static Vector3 GetDirBetween2Vectors(Vector3 from, Vector3 to) {
        Vector3 dir = to - from;
        float length = dir.magnitude;
        // Dividing by the magnitude yields a unit vector; from and to must differ.
        dir = dir / length;
        return dir;
    }

    public static float GetAngleDifferenceWithDirection(Vector3 dir, Vector3 dirTarget, AngleAxisType angleAxisType) {
        // GetAngleDifference supplies 0 to 180 and GetAngleDirection adds a sign. Example: dir
        // (0,0,1), target (1,0,0) and axis Y give 90, and the cross product is (0,1,0), so the
        // result stays +90.
        float totalAngleDeg = GetAngleDifference(dir, dirTarget);

        totalAngleDeg = GetAngleDirection(dir, dirTarget, totalAngleDeg, angleAxisType);

        return totalAngleDeg;
    }

    public static float GetAngleDifference(Vector3 dir, Vector3 dirTarget) {
        //Returns a radian value representing the angle difference in the range of [0 , PI]
        float radianAngle = Mathf.Acos(Vector3.Dot(dir, dirTarget));
        // Both inputs must be unit vectors, so that the dot is a cosine within -1 to 1, the range
        // where Acos is defined.
        return radianAngle * Mathf.Rad2Deg;
    }

    public static float GetAngleDirection(Vector3 dir, Vector3 dirTarget, float angleDeg, AngleAxisType angleAxisType) {
        //Get cross product to determine difference in direction
        Vector3 crossProduct = Vector3.Cross(dir, dirTarget);

        // The chosen component of the cross product says which way round the chosen axis the turn
        // goes; a negative component makes the angle negative.
        switch (angleAxisType) {
            case AngleAxisType.X:
                if (crossProduct.x < 0.0f) { angleDeg = -angleDeg; }
                break;
            case AngleAxisType.Y:
                if (crossProduct.y < 0.0f) { angleDeg = -angleDeg; }
                break;
            case AngleAxisType.Z:
                if (crossProduct.z < 0.0f) { angleDeg = -angleDeg; }
                break;
            default:
                // Any AngleAxisType value other than X, Y or Z gives 0 rather than an angle.
                return 0f;
        }

        return angleDeg;
    }

    // ------------------------
    // BEZIER AND SPLINE
    // ------------------------
    public static Vector3 Bezier2(Vector3 start, Vector3 control, Vector3 end, float time) {
        return (1 - time) * (1 - time) * start + 2 * time * (1 - time) * control + time * time * end;
    }

    public static float GetBezierLength(Vector3 start, Vector3 control, Vector3 end, int sampleTotal) {
        float totalLength = 0;
        // The curve is approximated by sampleTotal straight chords. Chords are never longer than
        // the arc, so more samples approach the true length from below. With sampleTotal 0 the
        // loop does not run and the result is 0.
        float percentIncrement = 1f / (float)sampleTotal;
        Vector3 lastSamplePos = start;
        for (int i = 1; i < sampleTotal + 1; i++) {
            Vector3 newSamplePos = Bezier2(start, control, end, percentIncrement * i);
            float dist = Vector3.Distance(lastSamplePos, newSamplePos);
            totalLength += dist;
            lastSamplePos = newSamplePos;
        }

        return totalLength;
    }

    /// <summary>
    /// This is a backward difference from t - 0.04 to t, normalized to unit length. At t = 0 the
    /// earlier sample lies on the extrapolated curve before start.
    /// </summary>
    public static Vector3 GetBezierTangentAtPoint(Vector3 start, Vector3 control, Vector3 end, float tangentPoint) {
        //Get Previous Point for Direction
        Vector3 previousSample = Bezier2(start, control, end, tangentPoint - 0.04f);

        //Get Next Point For Tangent
        Vector3 nextSample = Bezier2(start, control, end, tangentPoint);

        //Tangent Between Them
        return Calculations.GetDirBetween2Vectors(previousSample, nextSample);
    }

    // ------------------------
    // MISC FORMULAS
    // ------------------------
    public static bool DirectionsAreFacingEachOther(int dir1, int dir2) {
        // True only for equal magnitudes of opposite sign, such as 1 and -1. Two zeros also count
        // as facing.
        if (dir1 == -dir2) {
            return true;
        } else {
            return false;
        }
    }

    public static float CalculateJumpForce(float gravityStrength, float jumpHeight) {
        // The formula is v = √(2gh): gravity 9.81 and height 2 give about 6.26.
        return Mathf.Sqrt(2 * gravityStrength * jumpHeight);
    }

    public static Vector3 GetJumpSpeed(float runSpeed, Vector3 jumpStart, Vector3 jumpDest, bool highJump) {

        // The absolute value means a drop uses the same speed as a climb of equal height.
        float jumpHeight = Mathf.Abs(jumpDest.y - jumpStart.y);

        float jumpSpeed = CalculateJumpForce(Physics.gravity.magnitude, jumpHeight) + runSpeed;

        Vector3 disp = jumpDest - jumpStart;

        float dispY = disp.y;
        disp.y = 0;
        float dispXZ = disp.magnitude;



        float speedSqr = jumpSpeed * jumpSpeed;
        float speedQur = jumpSpeed * jumpSpeed * jumpSpeed * jumpSpeed;

        Vector3 grav = Physics.gravity;
        float gravMag = grav.magnitude;

        // This is the projectile discriminant v⁴ − g(g·x² + 2·y·v²) at the fixed speed jumpSpeed;
        // when it is negative the target is out of reach and the zero vector is returned.
        if (speedQur - gravMag * (gravMag * (dispXZ * dispXZ) + 2 * dispY * speedSqr) >= 0) {

            float angleRadians= 0;

            // tan θ = (v² ± √disc) / (g·x). The + root chosen by highJump is the steeper, lobbed
            // angle and the − root the flatter one.
            if (highJump) { angleRadians = Mathf.Atan((speedSqr + Mathf.Sqrt(speedQur - gravMag * (gravMag * (dispXZ * dispXZ) + 2 * dispY * speedSqr))) / (gravMag * dispXZ)); }
            else { angleRadians = Mathf.Atan((speedSqr - Mathf.Sqrt(speedQur - gravMag * (gravMag * (dispXZ * dispXZ) + 2 * dispY * speedSqr))) / (gravMag * dispXZ)); }

            // The horizontal direction is scaled by cos θ and the upward direction (against
            // gravity) by sin θ, so the velocity's magnitude is jumpSpeed.
            return disp.normalized * jumpSpeed * Mathf.Cos(angleRadians) - grav.normalized * jumpSpeed * Mathf.Sin(angleRadians);
        }

        return Vector3.zero;
    }

    ///
    /// Calculate the launch velocity 
    /// given a start and end position and a fixed velocity
    ///
    public static bool SetTrajectory(Vector3 startPos, Vector3 targetPos, Vector3 gravity, float force, out Vector3 jumpForce, float arch = 0.5f) {
        jumpForce = Vector3.zero;
        // Only X and Y are solved. The sign is flipped so that Unity's downward gravity becomes a
        // positive strength.
        float gravityStrength = -gravity.y;
        arch = Mathf.Clamp(arch, 0, 1);

        float xDif = targetPos.x - startPos.x;
        float yDif = targetPos.y - startPos.y;

        float desiredXSum = (force * force) - ((yDif) * gravityStrength);

        // The flight times satisfy g²T² − 2(v² − g·y)·T + (x² + y²) = 0, where T = t² and v is
        // force. A negative discriminant means force cannot reach the target.
        float sqrRoot = (desiredXSum * desiredXSum) - (gravityStrength * gravityStrength * ((xDif * xDif) + (yDif * yDif)));

        if (sqrRoot < 0) {
            return false;
        }

        sqrRoot = Mathf.Sqrt(sqrRoot);

        // t1 is the shorter, flatter flight and t2 the longer, lobbed one; both need exactly force
        // as launch speed.
        float t1 = Mathf.Sqrt((desiredXSum - sqrRoot) * 2) / Mathf.Abs(gravityStrength);
        float t2 = Mathf.Sqrt((desiredXSum + sqrRoot) * 2) / Mathf.Abs(gravityStrength);

        // arch 0 picks t1 and 1 picks t2; values in between interpolate the flight time, and their
        // launch speed comes out below force.
        float t = (t2 - t1) * arch + t1;

        float xVel = xDif / t;
        // This follows from y = vy·t − g·t²/2, solved for vy so the arc lands at the target after
        // time t.
        float yVel = yDif / t + t * gravityStrength / 2;

        // The Vector2 converts implicitly to Vector3 with Z set to 0.
        jumpForce = new Vector2(xVel, yVel);

        return true;
    }

    //--------------------------
    // Prediction Algorithms
    //--------------------------
    public static Vector3 GetFireDirection(Vector3 startPos, Vector3 endPos, Vector3 gravity, float speed) {

        Vector3 direction = Vector3.zero;
        Vector3 disp = endPos - startPos;

        float a = Vector3.Dot(gravity, gravity);
        // Writing v = (2d − g·t²) / (2t) and requiring |v| = speed gives a quadratic in t², with
        // these coefficients a, b and c.
        float b = -4 * (Vector3.Dot(gravity, disp) + speed * speed);
        float c = 4 * Vector3.Dot(disp, disp);

        //If discrimnant negative, you cant hit it with this speed
        if (4 * a * c > b * b) {
            return direction;
        }

        float t1 = Mathf.Sqrt((-b + Mathf.Sqrt(b * b - 4 * a * c)) / (2 * a));
        float t2 = Mathf.Sqrt((-b - Mathf.Sqrt(b * b - 4 * a * c)) / (2 * a));

        // The smaller flight time is the flatter, faster shot.
        float t = 0;
        if (t1 < 0) {
            if (t2 < 0) {
                return direction;
            }
            else {
                t = t2;
            }
        }
        else {
            if (t2 < 0) {
                t = t1;
            }
            else {
                t = Mathf.Min(t1, t2);
            }
        }

        direction = (2 * disp - gravity * (t * t));
        // Dividing by speed makes the result unit length, since |v| equals speed; a zero vector
        // means the target is unreachable.
        direction = direction / (2 * speed * t);

        return direction;
    }

    public static Vector3 GetFireDirectionHigh(Vector3 startPos, Vector3 endPos, Vector3 gravity, float speed) {

        Vector3 direction = Vector3.zero;
        Vector3 displacement = endPos - startPos;

        float a = Vector3.Dot(gravity, gravity);
        float b = -4f * (Vector3.Dot(gravity, displacement) + speed * speed);
        float c = 4f * Vector3.Dot(displacement, displacement);

        if (4f * a * c > b * b) {
            return direction;
        }
        // Only the larger root is used, which gives the longer, lobbed trajectory.
        float t1 = Mathf.Sqrt((-b + Mathf.Sqrt(b * b - 4 * a * c)) / (2 * a));

        float t = t1;

        if (t < 0) {
            return direction;
        }

        direction = (2 * displacement - gravity * (t * t));
        direction = direction / (2 * speed * t);

        return direction;
    }

    // ------------------------
    // COLOR
    // ------------------------
    public static Color GetColour(int r, int g, int b) {
        // Alpha 255 means fully opaque.
        return GetColour(r, g, b, 255);
    }

    public static Color GetColour(int r, int g, int b, int a) {
        float rValue = (float)255;
        // Each 0–255 channel is mapped to 0–1, so 128 becomes about 0.502. Inputs are not clamped.
        return new Color((float)r / rValue, (float)g / rValue, (float)b / rValue, (float)a / rValue);
    }

    // ------------------------
    // EASE FUNCTIONS
    // ------------------------
    public static float GetEaseValue(float elapsedTime, EaseType easeType) {
        // With start 0, distance 1 and duration 1, elapsedTime acts as normalized progress.
        return GetEaseValue(0, 1, elapsedTime, 1f, easeType);
    }

    public static float GetEaseValue(float start, float distance, float elapsedTime, float duration, EaseType easeType) {
        return Interpolate.Ease(easeType).Invoke(start, distance, elapsedTime, duration);
    }

    // ------------------------
    // CONCEPT FUNCTIONS
    // ------------------------
    public static float GetAngleFromDOT(float dot) {
        // A dot of 0.5 gives 60 degrees; the dot must lie within -1 to 1.
        return Mathf.Acos(dot) * Mathf.Rad2Deg;
    }

    public static bool CastDetectionCone(Vector3 origin, Vector3 target, Vector3 dir, float dotLimit) {
        Vector3 dirToTarget = (target - origin).normalized;

        //Dot of 1 means that the vectors are completly lined up
        //Dot of 0 means that they are perpendicular
        //Dot of -1 means that they are facing the complete opposite direction

        float dot = Vector3.Dot(dirToTarget, dir);

        // dir should be unit length so that the dot is a cosine. dotLimit is then the cosine of
        // the cone's half-angle, about 0.707 for 45 degrees. The test is strict, so a target
        // exactly on the edge is outside.
        if (dot > dotLimit) {
            return true;
        }
        else {
            return false;
        }
    }

    // ------------------------
    // SPLINE UTILITY FUNCTIONS
    // ------------------------

    public static SplineNode GetCurrentNode(float distance, List<SplineNode> nodes) {
        int currentIndex = 0;

        for (int i = 0; i < nodes.Count; i++) {
            // This keeps the last node whose CumulativeDistance is at or below distance: for [0,
            // 5, 12] and distance 7 it returns index 1. A distance below every node gives index 0.
            if (distance >= nodes[i].CumulativeDistance) {
                currentIndex = i;
            }
        }

        return nodes[currentIndex];
    }

    public static SplineNode GetCurrentNodeForwards(float distance, List<SplineNode> nodes, int nodeSlot, bool looping) {

        SplineNode currentNode = nodes[nodeSlot];

        // The scan starts at nodeSlot and returns the node just before the first one that distance
        // has not reached; once every node is passed, the last node is returned.
        for (int i = nodeSlot; i < nodes.Count; i++) {
            if (distance >= nodes[i].CumulativeDistance) {
                currentNode = nodes[i];
            }
            else {
                return currentNode;
            }
        }

        return nodes[nodes.Count - 1];
    }

    public static SplineNode GetCurrentNodeBackwards(float distance, List<SplineNode> nodes, int nodeSlot) {

        SplineNode currentNode = nodes[nodeSlot];

        // The scan walks down from nodeSlot and returns the first node whose CumulativeDistance is
        // below distance: for [0, 5, 12], slot 2 and distance 7, it returns index 1. If none is
        // below, index 0 is returned.
        for (int i = nodeSlot; i >= 0; i--) {
            if (nodes[i].CumulativeDistance >= distance) {
                currentNode = nodes[i];
            }
            else {
                return nodes[i];
            }
        }

        return nodes[0];
    }

    public static SplineNode GetNextNode(int currentNodeId, List<SplineNode> nodes, out float distanceToPreviousNode) {

        int nextNodeIndex = currentNodeId + 1;

        // Past the end, the last node and its own distance are returned, so the caller stays on
        // the final node.
        if (nextNodeIndex < nodes.Count) {
            distanceToPreviousNode = nodes[nextNodeIndex].DistanceToPreviousNode;
            return nodes[nextNodeIndex];
        }

        distanceToPreviousNode = nodes[nodes.Count - 1].DistanceToPreviousNode;
        return nodes[nodes.Count - 1];
    }

    public static SplineNode GetNextNode(int currentNodeId, List<SplineNode> nodes, SplinePath path, out float distanceToPreviousNode) {

        int nextNodeIndex = currentNodeId + 1;

        if (nextNodeIndex < nodes.Count) {
            distanceToPreviousNode = nodes[nextNodeIndex].DistanceToPreviousNode;

            // When the step lands on this path's final node and a following path exists, the
            // following path's first node is returned instead. The distance still comes from this
            // path's node.
            if (path.NextPath != null && nextNodeIndex == nodes.Count - 1) {
                return path.NextPath.Nodes[0];
            }
            else {
                return nodes[nextNodeIndex];
            }
        }

        // Looping is checked before chaining, so a looping path returns to its own start even when
        // NextPath is set.
        if (path.Loop) {
            distanceToPreviousNode = nodes[0].DistanceToPreviousNode;
            return nodes[0];
        }

        if (path.NextPath != null) {
            distanceToPreviousNode = path.NextPath.Nodes[0].DistanceToPreviousNode;
            return path.NextPath.Nodes[0];
        }

        distanceToPreviousNode = nodes[nodes.Count - 1].DistanceToPreviousNode;
        return nodes[nodes.Count - 1];
    }


    public static int[] ConvertSecondsToHoursMinutesSeconds(float secondsF) {
        int hours = 0;
        int minutes = 0;
        // The input is floored, then minutes and hours are carried by repeated subtraction: 3725.9
        // gives [1, 2, 5]. Negative input leaves minutes and hours at 0.
        int seconds = Mathf.FloorToInt(secondsF);
        while (seconds >= 60) {
            minutes++;
            seconds -= 60;
        }
        while (minutes >= 60) {
            hours++;
            minutes -= 60;
        }
        return new int[] { hours, minutes, seconds };
    }

    public static string GetDoubleDigitValue(int value) {
        string str = "";

        // 7 becomes "07" and 12 stays "12".
        if (value < 10) { str += "0"; }
        str += value.ToString();

        return str;
    }

    public static string GetTripleDigitValue(int value) {
        string str = "";

        // 5 becomes "005" and 42 becomes "042".
        if (value < 100) {
            str += "0";
            if (value < 10) { str += "0"; }
        }

        str += value.ToString();

        return str;
    }

    public static float GetMotionTime(float time, EaseType easeType = EaseType.EaseInOutSine) {
        // Wrapping into [0, 2) and mirroring the upper half makes a triangle wave with period 2:
        // 2.5 wraps to 0.5 and 1.25 mirrors to 0.75.
        while (time >= 2) { time -= 2; }
        while (time < 0) { time += 2; }

        //In the flat ground
        if (time > 1) {
            time = 1 - (time - 1);
        }

        //Eased value
        //From [0 , 1] to [-1 , 1]
        time = GetEaseValue(time, easeType);
        // The eased value is stretched from the 0–1 range to -1 to 1.
        time = (time - 0.5f) * 2f;

        return time;
    }

    public static float GetMotionTimeZeroToOne(float time, EaseType easeType = EaseType.EaseInOutSine) {
        while (time >= 2) { time -= 2; }
        while (time < 0) { time += 2; }

        //In the flat ground
        if (time > 1) {
            // The same wave as GetMotionTime, but the eased value is left in its 0–1 range.
            time = 1 - (time - 1);
        }

        //Eased value
        time = GetEaseValue(time, easeType);

        return time;
    }

    public static float GetRigidMotionTime(float time) {
        while (time >= 2) { time -= 2; }
        while (time < 0) { time += 2; }

        //In the flat ground
        if (time > 1) {
            time = 1 - (time - 1);
        }

        // There is no easing, so the result is linear: 0 gives -1, 0.5 gives 0, 1 gives 1 and 1.5
        // gives 0 again.
        time = (time - 0.5f) * 2f;

        return time;
    }

    public static void DestroyAllChildrenEditor(Transform parent) {
        //Destroy children in edit mode
        List<Transform> transforms = new List<Transform>();
        // Enumerating a Transform yields its direct children. They are collected first so that the
        // loop that destroys them does not change the child list while it is being enumerated.
        foreach (Transform transformInList in parent.transform) {
            if (transformInList != parent.transform) {
                transforms.Add(transformInList);
            }
        }

        for (int i = 0; i < transforms.Count; i++) {
            // DestroyImmediate is needed because deferred Destroy is not allowed in edit mode.
            DestroyImmediate(transforms[i].gameObject);
        }
    }


    //-------------------------------------
    //CAMERA SCALING
    public static float GetOrthoDefault(int width, int height, float orthoMultiplier) {
        // 1920 by 1080 with multiplier 10 gives 5.625.
        float orthoSize = (float)height / (float)width * orthoMultiplier;
        return orthoSize;
    }

    public static int GetAspectRatioWidth(int width, int height) {
        // Dividing by the GCD reduces the ratio: 1920 and 1080 share 120, which gives 16.
        int GCD = Calculations.GCD(width, height);
        return width / GCD;
    }

    public static string GetAspectRatioStr(int width, int height) {
        int GCD = Calculations.GCD(width, height);
        int widthAspect = width / GCD;
        int heightAspect = height / GCD;

        // 1920 by 1080 gives "16:9".
        return widthAspect + ":" + heightAspect;
    }

    public static int GCD(int a, int b) {
        // This is Euclid's algorithm: (1920, 1080), (1080, 840), (840, 240), (240, 120), (120, 0),
        // which returns 120.
        return b == 0 ? a : GCD(b, a % b);
    }
}
