/*
 * Controls one physical gore chunk. Initiate stores the manager, raises the rigidbody's sleep
 * threshold and hides the chunk. LaunchGib places the chunk, swaps in the data's mesh at a random
 * uniform scale, and makes the body dynamic with the given velocity plus an equal impulse torque.
 * It then restarts a watcher coroutine. The watcher hides the chunk once it falls below y = -20.
 * It simply stops watching, leaving the chunk visible, once the body sleeps.
 */
using System;
using System.Collections;
using UnityEngine;

public class Giblet : MonoBehaviour
{
	[SerializeField]
	private Rigidbody RB;

	[SerializeField]
	private SphereCollider SphereCollider;

	[SerializeField]
	private MeshRenderer MeshRenderer;

	[SerializeField]
	private MeshFilter MeshFilter;

	private GoreManager GoreManager { get; set; }

	public void Initiate(GoreManager goreManager)
	{
		this.GoreManager = goreManager;
		// A threshold of 50 lets the body fall asleep sooner, which ends the watcher.
		this.RB.sleepThreshold = 50f;
		this.Hide();
	}

	public void LaunchGib(GibletData gibData, Vector3 pos, Vector3 force)
	{
		base.StopCoroutine("RoutineUpdate");
		base.transform.position = pos;
		this.MeshRenderer.enabled = true;
		this.MeshFilter.mesh = gibData.Mesh;
		float num = UnityEngine.Random.Range(gibData.ScaleMin, gibData.ScaleMax);
		base.transform.localScale = new Vector3(num, num, num);
		this.RB.isKinematic = false;
		this.RB.velocity = force;
		this.RB.AddTorque(force, ForceMode.Impulse);
		this.SphereCollider.enabled = true;
		this.SphereCollider.radius = gibData.ColliderScale;
		base.gameObject.layer = Constants.Layers.Giblet;
		base.StartCoroutine("RoutineUpdate");
	}

	private IEnumerator RoutineUpdate()
	{
		bool isUpdating = true;
		while (isUpdating)
		{
			if (base.transform.position.y < -20f)
			{
				isUpdating = false;
				this.Hide();
			}
			else if (this.RB.IsSleeping())
			{
				isUpdating = false;
			}
			yield return null;
		}
		yield break;
	}

	public void Hide()
	{
		base.gameObject.layer = Constants.Layers.Default;
		this.SphereCollider.enabled = false;
		this.RB.velocity = Vector3.zero;
		this.RB.angularVelocity = Vector3.zero;
		this.RB.isKinematic = true;
		this.MeshRenderer.enabled = false;
	}

	private const string ROUTINE_UPDATE = "RoutineUpdate";
}
