/*
 * Holds the positions that drones may fly to. NodeList is the authored set, and Initiate copies it
 * into NodeOpenList; a drone pulls a node by index to claim it and hands it back when it moves on.
 */
using System.Collections.Generic;
using UnityEngine;

public class DroneArea : RouteDependant
{
	public Vector2 Size = new Vector2(15f, 15f);
	public List<Vector3> NodeList;
	public List<Vector3> NodeOpenList {get;set;}
	private const float NodeSpacing = 2f;

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		// Copy, so claiming nodes never alters the authored list.
		NodeOpenList = new List<Vector3>(NodeList);
	}

	public Vector3 PullNodeFromSlot(int slot)
	{
		// RemoveAt shifts later entries down, so an index is valid only until the next pull.
		Vector3 pulledNode = NodeOpenList[slot];
		NodeOpenList.RemoveAt(slot);

		return pulledNode;
	}

	public void ReturnNodeToList(Vector3 nodePos)
	{
		NodeOpenList.Add(nodePos);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;

		if(NodeList != null)
		{
			foreach(Vector3 item in NodeList)
			{
				Gizmos.DrawSphere(item, 0.15f);
			}
		}

		Gizmos.color = Color.white;
		// Matrix makes the wire cube show the area in its own position, rotation and scale.
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
		Gizmos.DrawWireCube(Vector3.zero, Size);
	}
}
