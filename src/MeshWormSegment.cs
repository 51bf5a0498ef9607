/*
 * Serializable data for one mesh worm segment: physics, transform, mover, offset, runtime state.
 */
using UnityEngine;

[System.Serializable]
public class MeshWormSegment
{
	public Rigidbody RB;

	public Transform Transform;

	public SplineMover SplineMover;

	public float DistanceOffset;

	[HideInInspector]
	public float DistanceAlongPath;

	[HideInInspector]
	public bool IsAlive;
}
