/*
 * A point on a flying enemy's path, holding its position and rotation, the distance to the
 * previous node, and the running total of those distances.
 */
using UnityEngine;

public struct FlyingEnemyNode {
	public int Id;
	public Vector3 Position;
	public Quaternion Rotation;
	public float DistanceToPreviousNode;
	public float CumulativeDistance;
	public FlyingEnemyNode(int id, Vector3 pos, Quaternion rot, float distanceToPreviousNode, float cumulativeDistance) {
		Id = id;
		Position = pos;
		Rotation = rot;
		DistanceToPreviousNode = distanceToPreviousNode;
		CumulativeDistance = cumulativeDistance;
	}
}
