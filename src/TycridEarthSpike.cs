/*
 * Spawns a flattened spike with no colliders at its enemy token; after a warning phase, the spike
 * bursts up out of the ground with an eased, decaying wobble. Initiate copies the token's
 * transform and zeroes the height, Spawn starts the emergence routine, and that routine scales the
 * mesh and the hit collider together. A spike that leaves the view while alive is removed. One
 * that dies explodes into parts and leaves a detached wreck mesh behind.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TycridEarthSpike : Character
{
	#region Renderer

	[SerializeField] private MeshRenderer MeshRenderer;
	#endregion

	#region VisualFX

	[SerializeField] private SoundData WarningSound;
	[SerializeField] private ParticleSystem WarningPTFX;
	[SerializeField] private SoundData EmergeSound;
	[SerializeField] private ParticleSystem BurstPTFX;

	#endregion

	#region Colliders

	[SerializeField] private Transform HitColliderTrans;

	#endregion

	#region Death

	[SerializeField] private MeshRenderer DestroyedMesh;
	[SerializeField] private ParticleSystem DeathPTFX;


	#endregion

	public override void Initiate(RunnerStage runnerStage)
	{
		// Done before base.Initiate so the base setup sees the scaled value; for example, HPMax 10
		// with a token x scale of 1.5 floors to 15.
		HPMax = Mathf.FloorToInt(HPMax * EnemyToken.transform.localScale.x);
		base.Initiate(runnerStage);

		PersonalForward = MainRouteForward;
		PersonalUp = MainRouteUp;
		MeshFX.IsVisible = false;
		transform.position = EnemyToken.transform.position;
		transform.rotation = EnemyToken.transform.rotation;
		transform.localScale = EnemyToken.transform.localScale;
		// A height of 0 keeps the spike hidden until it emerges.
		HitColliderTrans.transform.localScale = new Vector3(1, 0, 1);
		MeshRenderer.transform.localScale = new Vector3(1, 0, 1);
		EnableAllColliders(false);
	}

	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);

		StartCoroutine(RoutineSpawn());
	}

	private IEnumerator RoutineSpawn()
	{
		WarningPTFX.Play();
		SoundPlayer.PlaySound(WarningSound, CentralPoint);
		yield return new WaitForSeconds(1.5f);
		SoundPlayer.PlaySound(EmergeSound, CentralPoint);
		RunnerStage.ShakeCamera(0.125f, 0.25f);
		WarningPTFX.Stop();
		MeshFX.IsVisible = true;
		EnableAllColliders(true);
		BurstPTFX.Play();

		float growTime = 0;
		float growDuration = 0.6f;

		float vibrateTimer = 0;
		float vibrateTarget = 1.0f;
		float vibrateDuration = 0.03f;
		float vibrateMultiplier = 0.17f;

		bool hasBecomeNonLethal = false;

		float overallLengthHalf = 2.4f;

		// Ends early if the spike dies mid-growth, leaving it at its current height.
		while (growTime < 1.0f && IsAlive)
		{
			if (Stage.CanUpdate)
			{
				growTime = Mathf.MoveTowards(growTime, 1.0f, Time.deltaTime / growDuration);
				float scaleValue = Calculations.GetEaseValue(growTime, EaseType.EaseOutQuad);

				// Past 90% height, the first hit collider moves to a neutral destructible-terrain
				// layer, and this happens only once.
				if (!hasBecomeNonLethal && scaleValue > 0.9f)
				{
					hasBecomeNonLethal = true;
					HitColliders[0].SetLayer(Constants.Layers.DestructibleTerrainNeutral);
				}

				// The vibration is a triangle wave between -1 and 1 that moves one unit every 0.03
				// s.
				vibrateTimer = Mathf.MoveTowards(vibrateTimer, vibrateTarget, Time.deltaTime / vibrateDuration);
				if (Mathf.Approximately(vibrateTimer, vibrateTarget))
				{
					vibrateTarget = -vibrateTarget;
				}

				// The amplitude is 0.17 at the start and fades with (1 - scaleValue) to 0 at full
				// height; for example, scaleValue 0.5 at a wave peak gives 0.085.
				float vibrateSize = vibrateTimer * (1 - scaleValue) * vibrateMultiplier;

				float finalScale = scaleValue + vibrateSize;

				Vector3 finalScaleV3 = new Vector3(1, finalScale, 1);
				MeshRenderer.transform.localScale = finalScaleV3;
				HitColliderTrans.transform.localScale = finalScaleV3;

				// Keeps the central point halfway up the current height, which is 2.4 at full
				// size.
				CentralPointTrans.transform.localPosition = new Vector3(0, scaleValue * overallLengthHalf, 0);
			}

			yield return null;
		}
	}

	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);

		if (IsAlive && inView == false)
		{
			RemoveInstantly();
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		ExplodingPartManager.Explode(RunnerStage, transform.position, damageData, false);

		DestroyedMesh.enabled = true;
		// Unparented so the wreck stays behind after this object is destroyed.
		DestroyedMesh.transform.SetParent(null);
		DeathPTFX.Play();
		Destroy(DeathPTFX.gameObject, 7.5f);

		Explode();

		Destroy(gameObject);
	}
}
