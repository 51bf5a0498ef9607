/*
 * Holds settings for scattering giblets: a list of gib types, a repeat count and a force class.
 * GibletExplodeGo makes NumberOfTimes passes over every list entry and picks a random direction
 * and a strength of 5 to 15 for each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GibletExploder : MonoBehaviour
{
	public void GibletExplodeGo(GoreManager goreManager, Vector3 pos)
	{
		for (int i = 0; i < this.NumberOfTimes; i++)
		{
			foreach (GibletData gibletData in this.GibList)
			{
				float @float = UnityEngine.Random.Range(5f, 15f);
				Vector3 normalized = UnityEngine.Random.insideUnitSphere.normalized;
				Vector3 force = normalized * @float;
			}
		}
	}

	/// <summary>
	/// Normal gives a random force of 14 to 20, Large gives 23 to 34, and any other value gives 0.
	/// </summary>
	public static float GetExplodeForce(GibletExplodeForceType explodeForce)
	{
		switch (explodeForce)
		{
		case GibletExplodeForceType.Normal:
			return UnityEngine.Random.Range(14f, 20f);
		case GibletExplodeForceType.Large:
			return UnityEngine.Random.Range(23f, 34f);
		default:
			return 0f;
		}
	}

	public List<GibletData> GibList;

	public GibletExplodeForceType ExplodeForce;

	public int NumberOfTimes = 1;

	public float ExplodeRadiusMin;

	public float ExplodeRadiusMax = 0.25f;

	public const float GibForceMultiplier = 0.1f;
}
