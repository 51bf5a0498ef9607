/*
 * Base for segmented worm enemies, holding the segment list, the spline mover, the distance along
 * the path and a freeze slowdown multiplier. Subclasses lay segments with GenerateSegment and read
 * FrozenSpeedMultiplier when advancing. Damage to any segment comes off the worm's shared HP. When
 * HP reaches zero, WormKilled runs, the worm is marked dead, its value is awarded, colliders turn
 * off and the chain-destroy routine starts.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class EnemyWormBase : Character
{
	protected List<WormSegment> Segments { get; set; }

	protected SplineMoverData MoverData
	{
		get
		{
			return SplineMover.MoverData;
		}
	}

	[SerializeField]
	protected GameObject HeadSegmentObj;

	protected float DistanceAlongPath
	{
		get;
		set;
	}

	[SerializeField]
	protected SplineMover SplineMover;

	/// <summary>
	/// Head is the first segment; reading it while Segments is empty throws.
	/// </summary>
	protected WormSegment HeadSegment
	{
		get
		{
			return Segments[0];
		}
	}

	private const float FrozenSpeed = 0.5f;

	protected float FrozenSpeedMultiplier
	{
		get;
		set;
	}

	private bool IsFrozen
	{
		get;
		set;
	}

	protected void GenerateSegment(GameObject segmentObj, SplinePath path, float scale, ref float distanceAlongPathOffset, float distanceAlongPathBase)
	{
		WormSegment newSegment = Instantiate(segmentObj).GetComponent<WormSegment>();
		newSegment.Initiate(RunnerStage);
		newSegment.SetupSplineMovement(this, path, scale, distanceAlongPathOffset, distanceAlongPathBase);

		// Each segment is placed behind the previous one by its scaled length. For example, an
		// offset of 0 with length 1.2 at scale 0.5 leaves -0.6 for the next segment.
		distanceAlongPathOffset -= newSegment.SegmentLength * scale;

		Segments.Add(newSegment);
	}

	protected override void SetVisibility(bool isVisible)
	{
		if (Segments != null)
		{
			foreach (WormSegment wormSegment in Segments)
			{
				wormSegment.IsVisible = isVisible;
			}
		}
	}

	public virtual void SetupSegments(SplinePath path, float distanceAlongPathBase)
	{
		FrozenSpeedMultiplier = 1f;

		SplineMover.SetPath(path, RunnerStage);
	}

	public virtual void SetSpeed(float speed)
	{

	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();

		// Count is checked first so an empty list never reaches HeadSegment.
		if (Segments.Count > 0 && HeadSegment)
		{
			HeadSegment.UpdateNonFixed();
		}

		if (!IsFrozen)
		{
			if (FrozenSpeedMultiplier < 1f)
			{
				// Recovers at 1 per second, so 0.5 back to 1 takes 0.5 s. Freezing drops at 2.5
				// per second, so 1 to 0.5 takes 0.2 s.
				FrozenSpeedMultiplier = Mathf.MoveTowards(FrozenSpeedMultiplier, 1f, Time.deltaTime / 1f);
			}
		}
		else
		{
			if (FrozenSpeedMultiplier > FrozenSpeed)
			{
				FrozenSpeedMultiplier = Mathf.MoveTowards(FrozenSpeedMultiplier, FrozenSpeed, Time.deltaTime / 0.4f);
			}
		}
	}

	public void StartDamageOffTime(float damageOffDuration)
	{
		EnableAllSegmentCollisions(false);

		StartCoroutine(RoutineDamageOff(damageOffDuration));
	}

	private IEnumerator RoutineDamageOff(float damageOffDuration)
	{
		float counter = 0f;

		// Only time while the stage can update counts toward the duration. If the worm dies first,
		// collisions stay off.
		while (IsAlive && counter < damageOffDuration)
		{
			if (RunnerStage.CanUpdate)
			{
				counter += Time.deltaTime;
			}

			yield return null;
		}

		if (IsAlive)
		{
			EnableAllSegmentCollisions(true);
		}
	}

	protected virtual void EnableAllSegmentCollisions(bool com)
	{
		foreach (WormSegment segment in Segments)
		{
			segment.EnableAllColliders(com);
		}
	}

	public override void RemoveInstantly()
	{
		// Each segment is removed before the list is cleared and base removal runs.
		int totalSegments = Segments.Count;
		for (int i = 0; i < totalSegments; i++)
		{
			Segments[i].RemoveInstantly();
		}
		Segments.Clear();

		base.RemoveInstantly();
	}

	public virtual void HeadDamaged(DamageData damageData)
	{

	}

	public virtual void SegmentDamaged(DamageData damageData)
	{
		if (IsAlive)
		{
			HP -= damageData.FinalDamage;

			if (HP == 0)
			{
				// WormKilled runs while IsAlive is still true, before collisions are cut and the
				// chain destroy starts.
				WormKilled();

				IsAlive = false;

				RunnerStage.CurrentGameData.AddToBloodMetalValue(BloodMetalValueCurrent, true, true);

				foreach (WormSegment segment in Segments)
				{
					segment.EnableAllColliders(false);
				}

				SoundPlayer.PlaySound(DeathSound);

				StartCoroutine(RoutineChainDestroy(damageData));
			}
		}
	}

	protected virtual IEnumerator RoutineChainDestroy(DamageData damageData)
	{
		yield return null;
	}

	protected virtual void WormKilled()
	{

	}

	public override void Freeze(bool freeze)
	{
		// Only the flag changes here; the multiplier eases toward it in UpdateNonFixed.
		if (IsFrozen != freeze)
		{
			IsFrozen = freeze;
		}
	}
}
