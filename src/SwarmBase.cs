/*
 * A base for swarm enemies that fly by force toward their target's central point and stay inside a
 * barricade's bounds when one is given. SetupSwarm positions the swarm and takes its axes from the
 * barricade or the main route. If the swarm is out of active view it is removed at once; otherwise
 * it grows in and its rigidbody switches to dynamic, interpolated physics. UpdateFixed steers it
 * on each physics step, and leaving active view later also removes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwarmBase : Character
{
	[SerializeField]
	protected ParticleSystem SwarmPTFX;
	
	[SerializeField]
	private Collider FlyingEnemyCollider;

	[SerializeField]
	private float ScaleMin = 0.2f;

	[SerializeField]
	private float MoveSpeed = 1f;

	[SerializeField]
	private bool RotatesToFaceDir;


	
	private Vector3 TargetDir
	{
		get;
		set;
	}
	
	protected bool CanUpdateDir
	{
		get;
		set;
	}
	
	protected MovementBarricade Barricade
	{
		get;
		set;
	}
	
	public override Vector3 PersonalRight
	{
		get;
		set;
	}
	
	protected virtual float GrowthDuration
	{
		get
		{
			return 0.5f;
		}
	}
	
	public virtual void SetupSwarm(Vector3 spawnPos, Vector3 spawnDir, MovementBarricade barricade, Collider[] ignoreColliderArray)
	{
		if (ignoreColliderArray != null)
		{
			foreach (Collider c in ignoreColliderArray)
			{
				// Null entries are skipped.
				if (c != null)
				{
					Physics.IgnoreCollision(FlyingEnemyCollider, c);
				}
			}
		}
		
		CanUpdateDir = true;

		SetPosition3D(spawnPos);
		Barricade = barricade;

		if (barricade != null)
		{
			PersonalRight = barricade.transform.right;
			PersonalUp = barricade.transform.up;
		}
		else
		{
			PersonalRight = MainRouteRight;
			PersonalUp = MainRouteUp;
		}
		
		CheckIfInView();

		// An out-of-view swarm is removed before growing, and the IsAlive check below then decides
		// whether setup continues.
		if (InActiveView == false)
		{
			RemoveInstantly();
		}
		
		if (IsAlive) 
		{
			Grow();
			ShowSwarm(true);
			RB.interpolation = RigidbodyInterpolation.Interpolate;
			RB.isKinematic = false;
			RB.collisionDetectionMode = CollisionDetectionMode.Discrete;
		}
	}
	
	public override void UpdateFixed()
	{
		// Pushing stops within 0.15 units of the target.
		if (IsAlive && EnemyControl.DistanceToTarget > 0.15f)
		{
			Vector3 tPos = EnemyControl.Target.CentralPoint;
						
			if (Barricade != null)
			{
				// Outside a bound, the target becomes a point 3 units back inward along
				// PersonalRight or PersonalUp. The Y check runs after X, so if both are out, the Y
				// correction wins.
				if (Barricade.UsesAxisX)
				{
					if (AxisPosition.x > Barricade.BoundaryXUpper)
					{
						tPos = (transform.position - PersonalRight * 3f);
					}
					else if (AxisPosition.x < Barricade.BoundaryXLower)
					{
						tPos = (transform.position + PersonalRight * 3f);
					}
				}
				
				if (Barricade.UsesAxisY)
				{
					if (AxisPosition.y > Barricade.BoundaryYUpper)
					{
						tPos = (transform.position - PersonalUp * 3f);
					}
					else if (AxisPosition.y < Barricade.BoundaryYLower)
					{
						tPos = (transform.position + PersonalUp * 3f);
					}
				}
			}

            // While CanUpdateDir is false, the previous TargetDir keeps being used.
            if (CanUpdateDir)
            {
                TargetDir = Calculations.GetDirBetween2Vectors(transform.position, tPos);
            }
			
			Vector3 moveVelocity = (TargetDir * MoveSpeed);

			RB.AddForce(moveVelocity);
		}
	}

	protected void Grow()
	{
		StartCoroutine(RoutineGrow());
	}
	
	/// <summary>
	/// Eases the scale from ScaleMin to 1 over GrowthDuration (0.5s by default). It pauses while
	/// the stage cannot update and stops early if the swarm dies. Subclasses receive each step
	/// through UpdateScale.
	/// </summary>
	private IEnumerator RoutineGrow()
	{		
		float timer = 0f;
		while (IsAlive && timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / GrowthDuration);
				float scaleProgress = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
				float scale = Mathf.Lerp(ScaleMin, 1f, scaleProgress);
				Vector3 scaleV3 = new Vector3(scale, scale, scale);
				UpdateScale(scaleProgress, scaleV3);
			}
			yield return null;
		}
	}
	
	protected virtual void UpdateScale(float progress, Vector3 scaleV3)
	{
		transform.localScale = scaleV3;
	}
	
	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);
		
		if (inView == false)
		{
			if (IsAlive)
			{
				RemoveInstantly();
			}
		}
	}
	
	protected virtual void ShowSwarm(bool com)
	{
		if (com)
		{
			SwarmPTFX.Play();
		}
		else
		{
			SwarmPTFX.Stop();
		}
		// The renderer is toggled as well, so a hidden swarm draws no leftover particles.
		SwarmPTFX.GetComponent<ParticleSystemRenderer>().enabled = com;
	}
	
	public override void EnableAllColliders(bool com)
	{
		base.EnableAllColliders(com);
		
		// The flying collider is toggled by activating or deactivating its game object.
		FlyingEnemyCollider.gameObject.SetActive(com);
	}
}
