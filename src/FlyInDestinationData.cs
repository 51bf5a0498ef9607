/*
 * Serializable value bundle holding a destination point, a direction and a speed multiplier, all
 * set together by its constructor.
 */
using System;
using UnityEngine;

[Serializable]
public struct FlyInDestinationData
{
	public Vector3 Destination;

	public Vector3 Dir;

	public float SpeedMultiplier;

	public FlyInDestinationData(Vector3 destination, Vector3 dir, float speedMultiplier)
	{
		Destination = destination;
		Dir = dir;
		SpeedMultiplier = speedMultiplier;
	}
}
