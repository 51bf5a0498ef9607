/*
 * Flies a worm along a spline while its pincers snap in a loop. Powerful hits to the head knock
 * back its speed. SetSpeed sets both the current and target speed. Each fixed update raises speed
 * back toward the target, scales it by the mover and freeze multipliers, advances the path
 * distance through SplineMover, and shifts every segment by the same delta. When the path has no
 * next path, the worm removes its segments and itself on reaching the end.
 */
using UnityEngine;
using System.Collections;

public class FlyingWorm : SegmentedWorm
{
	private float Speed
	{
		get;
		set;
	}

	private float SpeedTarget
	{
		get;
		set;
	}

	private bool DestroyAtEnd
	{
		get;
		set;
	}

	public override void SetupSegments(SplinePath path, float distanceAlongPathBase)
	{
		base.SetupSegments(path, distanceAlongPathBase);

		if (path.NextPath == null)
		{
			DestroyAtEnd = true;
		}

		HeadSegment.GetComponent<WormHead>().BiteSoundId = 1;

		StartCoroutine(RoutineBite());
	}

	public override void SetSpeed(float speed)
	{
		Speed = speed;

		SpeedTarget = speed;
	}

	private const float Acc = 5f;

	private IEnumerator RoutineBite()
	{
		float biteDuration = 0.3f;
		float openDuration = 1f;
		// Both waits are built once and reused every cycle: shut for 0.3 s, open for 1 s.
		YieldInstruction yieldBite = new WaitForSeconds(biteDuration);
		YieldInstruction yieldOpen = new WaitForSeconds(openDuration);

		while (IsAlive)
		{
			if (IsAlive)
			{
				HeadSegment.OpenPincers(false, biteDuration);
			}

			yield return yieldBite;

			if (IsAlive)
			{
				HeadSegment.OpenPincers(true, openDuration);
			}

			yield return yieldOpen;
		}
	}

	public override void UpdateFixed()
	{
		if (Speed < SpeedTarget)
		{
			// Speed only rises here, at 5 units per second, while HeadDamaged pushes it down.
			Speed = Mathf.MoveTowards(Speed, SpeedTarget, Time.deltaTime * Acc);
		}

		float deltaMovement = Speed * MoverData.SpeedMultiplier * FrozenSpeedMultiplier * Time.deltaTime;

		DistanceAlongPath += deltaMovement;

		DistanceAlongPath = SplineMover.UpdateMovement(DistanceAlongPath);

		int totalSegments = Segments.Count;

		for (int i = 0; i < totalSegments; i++)
		{
			if (Segments[i] != null)
			{
				Segments[i].UpdateWormMovement(deltaMovement);
			}
		}

		// check if at end of path
		if (DestroyAtEnd && IsAlive)
		{
			if (DistanceAlongPath >= SplineMover.PathLength)
			{
				IsAlive = false;
				for (int i = 0; i < totalSegments; i++)
				{
					Segments[i].RemoveInstantly();
				}
				UnregisterEnemy();
				Destroy(gameObject);
			}
		}
	}

	public override void HeadDamaged(DamageData damageData)
	{
		float multiplier = 1f;

		if (damageData.AttackType == AttackType.Melee)
		{
			multiplier = 0.4f;
		}

		switch (damageData.ImpactLevel)
		{
			case ImpactLevelType.Powerful:
				Speed -= 2 * multiplier;
				break;

			case ImpactLevelType.SuperPowerful:
				Speed -= 8f * multiplier;
				break;
		}

		// Melee hits count at 0.4. With a target of 6, a SuperPowerful melee hit leaves 6 - 3.2 =
		// 2.8, kept between 0 and the target.
		Speed = Mathf.Clamp(Speed, 0f, SpeedTarget);
	}
}
