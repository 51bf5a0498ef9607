/*
 * Per-mesh giblet settings: mesh, random scale range and collider radius.
 */
using UnityEngine;

public class GibletData : MonoBehaviour
{
	public Mesh Mesh;

	public float ScaleMin = 1f;

	public float ScaleMax = 1f;

	public float ColliderScale = 1f;
}
