/*
 * Grows a stalk from a sliver to full width, keeps the eye mesh pinned to the tip of its bone
 * chain every late update, and fires a plasma orb each time an externally supplied attack timer
 * passes this stalk's attack time. SetupEyeStalk must run first, because it sets the width factor,
 * the timer baseline and the late-update hook. On death the mesh is hidden, an explosion plays,
 * and the grow routine runs in reverse, destroying the object once the stalk has shrunk.
 */
using System.Collections;
using UnityEngine;

public class EyeStalk : Character
{
	[SerializeField] private Transform EyeTrans;

	[SerializeField] private Transform[] BoneArray;

	[SerializeField] private Transform BoneBase;
	[SerializeField] private Transform BoneEnd;

	[SerializeField] private ParticleSystem ChargeUpPTFX;

	/// <summary>
	/// Scale fraction the stalk starts from and shrinks back to before it is destroyed.
	/// </summary>
	private const float ScaleStart = 0.05f;
	private float BaseScale { get; set; }

	private float Scale { get; set; }

	private float AttackTime { get; set; }
	private float AttackTimeFollow { get; set; }

	private bool IsChangingScale { get; set; }
	private bool HasFired { get; set; }

	public void SetupEyeStalk(float scale, float attackTime, float currentTime)
	{
		BaseScale = scale;

		AttackTime = attackTime;
		// Starting slightly below the current time keeps the first UpdateAttack call from reading
		// as a timer wrap.
		AttackTimeFollow = currentTime - 0.1f;

		gameObject.AddComponent<LateUpdater>().LateUpdateFunction = UpdateLate;

		Scale = ScaleStart;
		UpdateScale();
		// Started by name so that RunDeathAction can stop it by name.
		StartCoroutine("RoutineGrow", true);

	}

	private IEnumerator RoutineGrow(bool growing)
	{
		float scaleTarget = 1;
		float duration = 0.45f;
		IsChangingScale = true;
		if (growing == false)
		{
			scaleTarget = ScaleStart;
			duration = 0.7f;
		}
		while (Scale != scaleTarget)
		{
			if (Stage.CanUpdate)
			{
				// The rate is per full unit, so growing from 0.05 to 1 with a 0.45 duration takes
				// about 0.43 s.
				Scale = Mathf.MoveTowards(Scale, scaleTarget, Time.deltaTime / duration);
				UpdateScale();
			}
			yield return null;
		}
		IsChangingScale = false;

		if (growing == false)
		{
			Destroy(gameObject);
		}
	}

	private void UpdateScale()
	{
		// Only the base bone's local x is scaled; for example, Scale 0.5 with BaseScale 2 gives x
		// = 1.
		float horizontalScale = Scale * BaseScale;
		BoneBase.localScale = new Vector3(horizontalScale, 1, 1);
	}

	public override void UpdateLate()
	{
		EyeTrans.position = BoneEnd.position;
		EyeTrans.rotation = Quaternion.LookRotation(-BoneEnd.right);
	}

	public void UpdateAttack(float timer)
	{
		if (HasFired == false && timer > AttackTime && IsChangingScale == false)
		{
			HasFired = true;
			StartCoroutine(RoutineFire());
		}
		// A timer lower than last frame's value means it has looped, which rearms the shot for the
		// next pass.
		if (timer < AttackTimeFollow)
		{
			HasFired = false;
		}
		AttackTimeFollow = timer;

	}

	private IEnumerator RoutineFire()
	{
		ChargeUpPTFX.Play();
		yield return new WaitForSeconds(0.5f);

		// Checked after the 0.5 s charge-up, since the stalk can die in between.
		if (IsAlive)
		{
			Vector3 origin = RunnerStage.GetFlattenedZPosition(TurretPoint, MainRouteForward);
			Vector3 flightDir = RunnerStage.GetFlattenedZDir(TurretDir, MainRouteForward);

			RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, origin, flightDir, MainRouteForward, Turret, AttackerType.Enemy, 4.75f, true, 1);
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		MeshFX.MeshList[0].Renderer.enabled = false;

		SoundPlayer.PlaySound(ExplodeSound, GorePoint);

		RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, GorePoint, EyeTrans.transform.rotation);

		StopCoroutine("RoutineGrow");
		StartCoroutine("RoutineGrow", false);
	}
}
