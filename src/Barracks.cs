/*
 * Runs a stationary enemy placed at its token's pose. On its first entry into the active view, a
 * coroutine fires missiles on a difficulty-based interval and spins a radar. The loop stops when
 * the view is lost or any body part is destroyed. Initiate registers one phase, and phase 1 starts
 * heavy-damage particles while in view. On death the mesh, material and collider switch to
 * destroyed versions, an item drops, and explosion particles play; if the barracks is out of view
 * they are stopped after a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Barracks : Character
{
#region Variables

	[SerializeField]
	private Transform ItemDropPointTrans;

	[SerializeField]
	private MeshFilter MeshFilter;

	[SerializeField]
	private Mesh DestroyedMesh;

	[SerializeField]
	private Material DestroyedMaterial;

	[SerializeField]
	private ParticleSystem HeavyDamagePTFX;

	[SerializeField]
	private PooledPTFX ExplodePTFX;

	[SerializeField]
	private Collider DestroyedCollider;

	[SerializeField]
	private Transform WindowHolder;

    [SerializeField]
    private Transform RadarPivotTrans;

    private Collider[] IgnoreColliderArray { get; set; }
	private bool RadarAlive { get; set; }

#endregion

#region Initiate

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		// Registers one phase value; SetPhase below reacts only to phase 1.
		this.AddPhases(new float[]
		{
			0.3f
		});

		this.RadarAlive = true;

		// Passed as the ignore list with every missile RoutineFire launches, so the first hit
		// collider of the barracks is excluded for its own shots.
		this.IgnoreColliderArray = new Collider[]
		{
			this.HitColliders[0].Collider
		};

		// Position3D and the transform both copy the token's pose, so the logical position and the
		// object agree from the start.
		this.Position3D = this.EnemyToken.transform.position;
		this.transform.position = this.Position3D;
		this.transform.rotation = this.EnemyToken.transform.rotation;
	}

#endregion

#region Control

	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);

		// Both effects are stopped on leaving view, so they do not keep running off-screen.
		if (!inView)
		{
			this.HeavyDamagePTFX.Stop();
			this.ExplodePTFX.Stop(0.2f);
		}
	}

	protected override void InActiveViewForFirstTime()
	{
		// Firing starts only from this first-entry hook, and the loop exits once InActiveView
		// turns false.
		StartCoroutine(RoutineFire());
	}

#endregion

#region Fire

	private IEnumerator RoutineFire()
	{
		float counterLimit = 0f;
		// Any other difficulty leaves counterLimit at 0, so the counter passes it on every updated
		// frame.
		switch (this.CurrentGameData.DifficultyLevel)
		{
			case DifficultyType.Easy:
				counterLimit = 2.7f;
				break;
			case DifficultyType.Normal:
				counterLimit = 2.5f;
				break;
			case DifficultyType.Hard:
				counterLimit = 2.1f;
				break;
			default:
				break;
		}

		// Starting one second short makes the first shot come one second after activation. For
		// example, on Normal the counter starts at 1.5, reaches 2.5 after 1 s, and later shots
		// come every 2.5 s.
		float counter = counterLimit - 1;

        float radarAngle = 0f;
        float radarRotSpeed = 150f;


		while (this.InActiveView && this.RadarAlive)
		{
			// While Stage.CanUpdate is false, both the fire timer and the radar freeze, but the
			// loop keeps waiting frame by frame.
			if (Stage.CanUpdate)
			{
				counter += Time.deltaTime;
				if (counter >= counterLimit)
				{
					this.RunnerStage.FirePooledProjectile(PooledProjectileType.BarracksMissile, this.TurretPoint, this.TurretDir, this.transform.forward, this.transform, AttackerType.Enemy, 1f, true, this.IgnoreColliderArray, 1f);

					counter = 0f;
				}

                // At 150 degrees per second the radar turns once every 2.4 s; subtracting 360
                // keeps the angle in [0, 360).
                radarAngle += radarRotSpeed * Time.deltaTime;
                if (radarAngle >= 360f)
                {
                    radarAngle -= 360f;
                }
                this.RadarPivotTrans.transform.localEulerAngles = new Vector3(0f, radarAngle, 0f);
			}
			yield return null;
		}
	}

#endregion

#region Damage

	public override void BodyPartDestroyed(BodyPart bodyPart)
	{
		// Any destroyed body part ends the fire and radar loop on its next check, leaving the
		// radar at its last angle.
		this.RadarAlive = false;
	}

	protected override void SetPhase(int phase)
	{
		base.SetPhase(phase);
		// The heavy-damage effect plays only if phase 1 is reached while in view.
		if (phase == 1 && this.InActiveView)
		{
			this.HeavyDamagePTFX.Play();
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		this.BodyPartsParentDestroyed();

		// The separate destroyed collider is switched on for the wreck.
		this.DestroyedCollider.gameObject.SetActive(true);
		DropItem(this.ItemDropPointTrans.transform.position);

		this.MeshFX.StopDamageFlash();
		this.MeshFilter.mesh = this.DestroyedMesh;
		this.HeavyDamagePTFX.Stop();		
		this.ExplodePTFX.Go(this.RunnerStage, true);
		Destroy(this.WindowHolder.gameObject);

		// The first mesh entry's material is swapped so the wreck renders with the destroyed look.
		this.MeshFX.MeshList[0].Renderer.material = this.DestroyedMaterial;


		// Out of view, nothing else stops the explosion particles, so RoutineStopSmoke stops them
		// after one second, the same 0.2 s stop SetInActiveView uses.
		if (!this.InActiveView)
		{
			StartCoroutine(RoutineStopSmoke());
		}
	}

	private IEnumerator RoutineStopSmoke()
	{
		yield return new WaitForSeconds(1f);
		this.ExplodePTFX.Stop(0.2f);
	}

#endregion
}
