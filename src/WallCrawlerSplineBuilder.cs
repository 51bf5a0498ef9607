/*
 * Runs in edit mode and supplies helpers for wall-crawler path nodes. They flatten positions and
 * directions onto the plane through this transform, normal to a forward axis. They also prune
 * increment nodes that crowd a new node and create child node objects.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class WallCrawlerSplineBuilder : MonoBehaviour
{
	[SerializeField]
	private int PathDir = 1;

	[SerializeField]
	private float NoCollisionAfter;

	[SerializeField]
	private float CollisionOffsetX = 0.5f;

	[SerializeField]
	private RouteConnected RouteConnected;

	[SerializeField]
	private float PathLengthMax = 30f;

	private const float IncrementNodeDistanceMin = 0.6f;


	public void Build()
	{

	}

	private void AddNodeToList(WallCrawlerNode newNode, List<WallCrawlerNode> nodeList)
	{
		nodeList.Add(newNode);
	}

	private void RemovePreviousNodeTest(Vector3 newNodePos, List<WallCrawlerNode> nodeList)
	{
		if (nodeList.Count > 0)
		{
			// Iterates a copy because matching nodes are removed from the original list inside the
			// loop.
			List<WallCrawlerNode> nodeList2 = new List<WallCrawlerNode>(nodeList);

			foreach (WallCrawlerNode prevNode in nodeList2)
			{
				if (prevNode.IsIncrementNode)
				{
					Vector3 prevNodePos = prevNode.Pos;

					float distance = Vector3.Distance(newNodePos, prevNodePos);

					// Only increment nodes closer than 0.6 to the new position are dropped; other
					// nodes stay at any distance.
					if (distance < IncrementNodeDistanceMin)
					{
						nodeList.Remove(prevNode);
					}
				}
			}
		}
	}

	private Vector3 GetFlattenedZPosition(Vector3 pos, Vector3 forward)
	{
		// Moves pos along forward onto this transform's plane. With forward (0,0,1), the transform
		// at z=5 and pos at z=2, the dot is 3 and the result has z=5.
		float nodeDist = Vector3.Dot(forward, transform.position - pos);
		return (pos + (forward * nodeDist));
	}

	private Vector3 GetFlattenedZDir(Vector3 dir, Vector3 forward)
	{
		float nodeDist = Vector3.Dot(forward, dir);
		// Removes the forward component and renormalizes; a dir parallel to forward leaves a zero
		// vector.
		return ((dir - forward * nodeDist).normalized);
	}

	private void BuildNode(Vector3 pos, List<Transform> childList)
	{
		GameObject nodeObj = new GameObject("Node");
		nodeObj.transform.position = pos;
		nodeObj.transform.SetParent(transform);
		childList.Add(nodeObj.transform);
	}

	private struct WallCrawlerNode
	{
		public Vector3 Pos;
		public bool IsIncrementNode;

		public WallCrawlerNode(Vector3 pos, bool isIncrementNode = false)
		{
			Pos = pos;
			IsIncrementNode = isIncrementNode;
		}
	}
}
