/*
 * Runs the armoured core of the Megaship boss. The core starts shut and, while shut, moves its
 * first hit collider onto the terrain layer. Go opens the case, adds the boss bar and starts a
 * coroutine that spawns lightning spinners for as long as the core lives. Death opens the case
 * further, clears those spinners, and three seconds later explodes and reports back to the
 * Megaship. Go creates LightningSpinnerList, which the lightning routine, the out-of-view callback
 * and the death handling all share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MegashipCore : Character
{
	[SerializeField]
	private Megaship Megaship;

	[SerializeField]
	private Transform[] CaseTransArray;

	[SerializeField]
	private GameObject LightningSpinnerObj;

	[SerializeField]
	private SoundData OpenCoreSound;

	[SerializeField]
	private PooledPTFX PreExplosionPTFX;

	[SerializeField]
	private ParticleSystem ExplodePTFX;

	private const float OpenAngleFull = 90f;

	/// <summary>
	/// Fraction of the full opening. UpdateCaseAngle multiplies it by 90, so 0.75 turns each half
	/// of the case 67.5 degrees.
	/// </summary>
	private float OpenAngleDecimal { get; set; }

	private List<Entity> LightningSpinnerList { get; set; }

	protected override bool AddsToKillCount
	{
		get
		{
			return true;
		}
	}

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		// With no duration, OpenCore snaps shut at once and moves the first hit collider onto the
		// terrain layer.
		OpenCore(0f);
	}

	public void Go(Vector3 up, Vector3 right, Vector3 forward)
	{
		LightningSpinnerList = new List<Entity>();
		PersonalUp = up;
		PersonalRight = right;
		PersonalForward = forward;
		SoundPlayer.PlaySound(OpenCoreSound);
		// Eases from the current fraction to 0.75 over one second and switches the colliders on
		// immediately.
		OpenCore(0.75f, 1f);
		StartCoroutine(RoutineLightning());
		AddBossBar(BossType.MegashipCore, false);
		RunnerStage.ActivateXylasRage(true);
	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
	}

	private IEnumerator RoutineLightning()
	{
		int spinDir = 1;
		float lightningInterval = 0f;
		float moveSpeed = 0f;
		float spinSpeed = 0f;
		float startAngle = 0f;
		switch (CurrentGameData.DifficultyLevel)
		{
		case DifficultyType.Easy:
			moveSpeed = -1.1f;
			spinSpeed = 55f;
			lightningInterval = 9.3f;
			break;
		case DifficultyType.Normal:
			moveSpeed = -1.5f;
			spinSpeed = 80f;
			lightningInterval = 6f;
			break;
		case DifficultyType.Hard:
			moveSpeed = -2.3f;
			spinSpeed = 120f;
			lightningInterval = 4.6f;
			break;
		}
		// Starting one second short of the interval makes the first spinner appear about one
		// second after Go. On Normal the timer starts at 5 and fires when it reaches 6.
		float timer = lightningInterval - 1f;
		while (IsAlive)
		{
			// Frames where the stage can't update don't advance the timer, so the spawn timing
			// pauses with the stage.
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				if (timer >= lightningInterval)
				{
					timer = 0f;
					LightningSpinner lightningSpinner = Object.Instantiate(LightningSpinnerObj).GetComponent<LightningSpinner>();
					// The out-of-view callback lets each spinner remove itself from the list once
					// it leaves view.
					lightningSpinner.Initiate(RunnerStage, Turret.transform.position, -1f, PersonalUp, PersonalRight, PersonalForward, startAngle, (float)spinDir * spinSpeed, moveSpeed, LightningSpinnerOutOfView);
					LightningSpinnerList.Add(lightningSpinner);
					// Spin direction alternates each spawn. Start angles run 0, 90, 180, 270, and
					// then 360 wraps to 180, so later spawns alternate between 180 and 270.
					spinDir = -spinDir;
					startAngle += 90f;
					if (startAngle >= 360f)
					{
						startAngle -= 180f;
					}
				}
			}
			yield return null;
		}
	}

	private void LightningSpinnerOutOfView(Entity lightningSpinner)
	{
		LightningSpinnerList.Remove(lightningSpinner);
	}

	protected override void InActiveViewForFirstTime()
	{
		base.InActiveViewForFirstTime();
		Megaship.CoreCameIntoView();
		StartCoroutine(RoutineUpdateScrollingTexture());
	}

	public override void EnableAllColliders(bool com)
	{
		// Passing true defers to the base class. Passing false only moves the first hit collider
		// onto the terrain layer and does not disable anything.
		if (com)
		{
			base.EnableAllColliders(true);
		}
		else
		{
			HitColliders[0].Collider.gameObject.layer = Constants.Layers.Terrain;
		}
	}

	private void OpenCore(float openAmount, float duration = 0f)
	{
		if (Mathf.Approximately(openAmount, 0f))
		{
			EnableAllColliders(false);
		}
		else
		{
			EnableAllColliders(true);
		}
		// A zero duration applies the angle in the same frame. Otherwise the coroutine eases it,
		// although the colliders have already been switched above.
		if (!Mathf.Approximately(duration, 0f))
		{
			StartCoroutine(RoutineOpenCore(openAmount, duration));
			return;
		}
		UpdateCaseAngle(openAmount);
	}

	private IEnumerator RoutineOpenCore(float openAmount, float duration = 0f)
	{
		float timer = 0f;
		float startAngleDecimal = OpenAngleDecimal;
		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				// The timer is normalised from 0 to 1 and advances by deltaTime/duration, so it
				// finishes after the given duration of updatable time.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseOutCubic);
				float angleDecimal = Mathf.Lerp(startAngleDecimal, openAmount, easeValue);
				UpdateCaseAngle(angleDecimal);
			}
			yield return null;
		}
	}

	private void UpdateCaseAngle(float angleDecimal)
	{
		OpenAngleDecimal = angleDecimal;
		// The two halves rotate in opposite directions around z.
		CaseTransArray[0].transform.localEulerAngles = new Vector3(-180f, 0f, OpenAngleDecimal * 90f);
		CaseTransArray[1].transform.localEulerAngles = new Vector3(-180f, 0f, OpenAngleDecimal * -90f);
	}

	private IEnumerator RoutineUpdateScrollingTexture()
	{
		Vector2 textureOffset = Vector2.zero;
		Vector2 textureMoveSpeed = new Vector2(0.1f, -0.5f);
		float speedMultiplier = 1f;
		// Loops for the object's lifetime and keeps scrolling after death.
		while (true)
		{
			if (Stage.CanUpdate)
			{
				if (!IsAlive)
				{
					// After death the multiplier climbs from 1 to 3.5 at 2 per second, which takes
					// 1.25 seconds.
					speedMultiplier = Mathf.MoveTowards(speedMultiplier, 3.5f, Time.deltaTime / 0.5f);
				}
				textureOffset += textureMoveSpeed * speedMultiplier * Time.deltaTime;
				// Wraps both offsets back into the 0–1 range; x increases and y decreases.
				if (textureOffset.x >= 1f)
				{
					textureOffset.x -= 1f;
				}
				if (textureOffset.y < 0f)
				{
					textureOffset.y += 1f;
				}
				MeshFX.MeshList[0].MaterialRuntime.SetTextureOffset("_MainTex", textureOffset);
			}
			yield return null;
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		PreExplosionPTFX.Go(RunnerStage, true);
		MeshFX.DamageFlash(0);
		OpenCore(0.875f, 0.5f);
		// A copy is iterated so that entries leaving LightningSpinnerList during removal don't
		// break the loop.
		foreach (Entity lightningSpinner in new List<Entity>(LightningSpinnerList))
		{
			lightningSpinner.RemoveInstantly();
		}
		StartCoroutine(RoutineDeath());
	}

	private IEnumerator RoutineDeath()
	{
		// The pre-explosion effect and damage flash run for these three seconds before the blast.
		yield return new WaitForSeconds(3f);
		ExplodePTFX.Play();
		Explode();
		RunnerStage.ActivateXylasRage(false);
		MeshFX.StopDamageFlash();
		PreExplosionPTFX.Stop(0.2f);
		MeshFX.IsVisible = false;
		RunnerStage.BossExplode(TurretPoint);
		RunnerStage.SpawnPooledItem(PooledItemType.VigorOrb, null, CentralPoint, Quaternion.identity, Vector3.zero, FindScreenType.Off, false, ItemMovementType.Static, 0);
		// The Megaship is told last, after the orb spawns and route movement resumes.
		RunnerStage.ContinueRouteMovement(1f);
		Megaship.CoreExploded();
	}
}
