/*
 * Keeps a worm buried under a point on the route, waits for the player to come within reach above
 * it, then bursts out along a curved spline toward them and sinks back. Initiate builds the spline
 * from a deep point, a point just under the surface and CurvePointTotal points running straight
 * up, and parks the segments at the rest distance. Three coroutines hand off in a cycle: the
 * search starts the wind-up, the wind-up starts the burst, and the burst restarts the search if
 * the worm is still alive and in view. The burst re-aims the shared curve points with
 * CreatePathToPlayer, eases DistanceAlongPath out and back, and pushes it to every segment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BurstWorm : SegmentedWorm
{
	public EnemySplinePath SplinePath { get; set; }

	[SerializeField]
	private ParticleSystem BurstPTFX;

	[SerializeField]
	private ParticleSystem RetractPTFX;

	[SerializeField]
	private float ReachLengthMin = 2f;

	[SerializeField]
	private float ReachLengthMax = 7f;

	[SerializeField]
	private float AngleLimit = 45f;

	[SerializeField]
	private SoundData AttackSound;

	[SerializeField]
	private SoundData BurstSound;

	/// <summary>
	/// The first path point sits this far below the token; with UndergroundOffset the rest distance
	/// along the path is 7 + (-1) = 6, about one unit short of the near-surface point, so the head
	/// stays below ground.
	/// </summary>
	private const float UndergroundDistance = 7f;
	private const float UndergroundOffset = -1f;
	/// <summary>
	/// Ten points with spacing 1/9 give curve parameters 0, 1/9, ..., 1, so the first point is at
	/// the worm's position and the last is at full reach.
	/// </summary>
	private const int CurvePointTotal = 10;

	private RouteData TokenRouteData
	{
		get
		{
			return EnemyToken.RouteTraveller.RouteData;
		}
	}

	private List<Transform> CurvePointTransList
	{
		get;
		set;
	}

	private float CurvePointSpacingMult
	{
		get;
		set;
	}

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		BurstPTFX.transform.localEulerAngles = Vector3.zero;
		RetractPTFX.transform.localEulerAngles = Vector3.zero;

		// position on route
		EnemyToken.RouteTraveller.Initiate(EnemyToken.RouteSpline);
		EnemyToken.RouteTraveller.UpdateRoutePosition(EnemyToken.DistanceAlongRoute);

		// Faces the token's up axis with the negated route forward as up, then rolls 90 degrees
		// about local z.
		transform.rotation = Quaternion.LookRotation(EnemyToken.transform.up, -EnemyToken.RouteTraveller.RouteData.ForwardDir) * Quaternion.AngleAxis(90f, Vector3.forward);

		SplinePath = gameObject.AddComponent<EnemySplinePath>();
		SplinePath.RotationStyle = RotationStyleType.Worm;
		SplinePath.BetweenNodeCount = 0;
		SplinePath.Points = new List<Transform>();
		transform.position = EnemyToken.transform.position;

		// worm length offset
		DistanceAlongPath = UndergroundDistance + UndergroundOffset;

		AddPathPoint(transform.position - EnemyToken.transform.up * UndergroundDistance);

		// The event node on the deep point sets speed and spacing multipliers of 1 and a roll of
		// 270.
		SplinePathEventNode moveNode = SplinePath.Points[0].gameObject.AddComponent<SplinePathEventNode>();
		moveNode.ChangeSpeed = true;
		moveNode.ChangeSpacing = true;
		moveNode.ChangeRoll = true;
		moveNode.SpeedMultiplier = 1f;
		moveNode.SpacingMultiplier = 1f;
		moveNode.Roll = 270f;

		AddPathPoint(transform.position - EnemyToken.transform.up * 0.3f);

		CurvePointTransList = new List<Transform>();
		CurvePointSpacingMult = 1f / (CurvePointTotal - 1);

		// curve points
		for (int i = 0; i < CurvePointTotal; i++)
		{
			// With the default reach of 7, point i sits i * 7/9 units above the worm, so point 9
			// is 7 units up.
			CurvePointTransList.Add(AddPathPoint(transform.position + EnemyToken.transform.up * i * CurvePointSpacingMult * ReachLengthMax));
		}

		// The path is recalculated only after all points exist, and before the segments are laid
		// along it.
		SplinePath.CalculatePath();

		SetupSegments(SplinePath, DistanceAlongPath);

		HeadSegment.OpenPincers(true, 0f);
		HeadSegment.EnableLockOn(false);

		UpdateSegmentPosition();

		// set inactive by default
		SetInActiveView(false);
	}

	/// <summary>
	/// Creates a child transform named by its index in the path, places it at the given world
	/// point, and appends it to the spline's points.
	/// </summary>
	private Transform AddPathPoint(Vector3 point)
	{
		Transform pathPoint = new GameObject("Spline Point " + SplinePath.Points.Count).transform;
		pathPoint.transform.SetParent(transform);
		pathPoint.transform.position = point;
		SplinePath.Points.Add(pathPoint);

		return pathPoint;
	}

	private enum BurstWormState
	{
		Waiting,
	}

	/// <summary>
	/// Only entering view starts a search; leaving view lets running loops end on their
	/// InActiveView checks. Colliders and visibility follow the view only while alive.
	/// </summary>
	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);

		if (inView)
		{
			StartCoroutine(RoutineSearchForPlayer());
		}

		if (IsAlive)
		{
			foreach (WormSegment segment in Segments)
			{
				segment.EnableAllColliders(inView);
			}

			IsVisible = inView;
		}
	}

	private IEnumerator RoutineSearchForPlayer()
	{
		bool isSearching = true;

		// With the default reach of 7 the player is detected within 9 units, two more than the
		// longest strike.
		float detectionRange = ReachLengthMax + 2f;

		while (IsAlive && InActiveView && isSearching)
		{
			if (RunnerStage.CanUpdate)
			{
				Vector3 dirToPlayer = RunnerStage.GetDotToPlayer(transform.position, EnemyToken.transform.right, EnemyToken.transform.up);
				float distance = dirToPlayer.magnitude;

				// Only a positive y component counts, so the player must be on the token's up
				// side, inside range, and visible from the head within 20 units.
				if (dirToPlayer.y > 0f)
				{
					if (distance < detectionRange)
					{
						if (EnemyControl.HasLineOfSightToTarget(HeadSegment.CentralPoint, 20f))
						{
							// Clearing the flag ends this loop, so one search starts exactly one
							// wind-up.
							isSearching = false;
							StartCoroutine(RoutineReadyToBurst());
						}
					}
				}
			}

			yield return null;
		}
	}

	private IEnumerator RoutineReadyToBurst()
	{
		HeadSegment.StartPincerJitter();

		SoundPlayer.PlaySound(AttackSound);

		float counter = 0f;
		// Counter rises at 1 / 0.5 per second, so the wind-up lasts half a second of updating
		// time; frames where the stage cannot update add nothing.
		float counterMax = 0.5f;

		while (IsAlive && counter < 1f)
		{
			if (RunnerStage.CanUpdate)
			{
				counter = Mathf.MoveTowards(counter, 1f, Time.deltaTime / counterMax);
			}

			yield return null;
		}

		if (IsAlive)
		{
			StartCoroutine(RoutineBurst());

			HeadSegment.StopPincerJitter();
		}
	}

	private IEnumerator RoutineBurst()
	{
		SoundPlayer.PlaySound(BurstSound);

		CreatePathToPlayer();

		const int SetupBurst = 0;
		const int Retract = 1;
		const int Relax = 2;

		int burstState = SetupBurst;

		// Length of path beyond the rest distance. For a path of 13 this is 13 - 6 = 7, so the
		// burst takes 7 / 5 = 1.4 s and the return 7 / 3 ≈ 2.33 s.
		float pathLen = SplinePath.PathLength - (UndergroundDistance + UndergroundOffset);

		float burstSpeed = 5f;
		float burstDuration = pathLen / burstSpeed;

		float retractSpeed = 3f;
		float retractDuration = pathLen / retractSpeed;

		float pathTime = 0f;

		bool hasClosedPincers = false;

		float waitTime = 0;

		BurstPTFX.Play();

		HeadSegment.EnableLockOn(true);

		float weaveTime = 0;
		float weaveTimeSpeed = 1f;

		float weaveMultiplier = 1;
		float weaveVolume = 15f;  //degrees

		// States run 0, 1, 2 in order; incrementing past Relax ends the loop.
		while (burstState < 3 && IsAlive)
		{
			if (RunnerStage.CanUpdate)
			{
				// weaveTime wraps into [0, 2) so the motion-time input stays bounded.
				weaveTime += Time.deltaTime * weaveTimeSpeed;

				if (weaveTime >= 2f)
				{
					weaveTime -= 2f;
				}

				for (int i = 0; i < Segments.Count; i++)
				{
					// Each segment lags 0.1 in phase behind the one before, so the sway travels
					// down the body with a swing scaled by 15 degrees and weaveMultiplier.
					float signSpacing = i * 0.1f;
					float animationTimer = Calculations.GetMotionTime(signSpacing + weaveTime);
					Segments[i].SplineMovementModule.RotationOffset = Quaternion.AngleAxis(animationTimer * weaveVolume * weaveMultiplier, Vector3.forward);
				}

				switch (burstState)
				{
					case SetupBurst:
						{
							pathTime = Mathf.MoveTowards(pathTime, 1f, Time.deltaTime / burstDuration);

							// EaseOutCubic makes the head leave fast and slow to a stop at full
							// reach. DistanceAlongPath runs from 6 to 6 + pathLen.
							DistanceAlongPath = (UndergroundDistance + UndergroundOffset) + (Calculations.GetEaseValue(pathTime, EaseType.EaseOutCubic) * pathLen);

							// MoveTowards lands exactly on the target, so the approximate test
							// fires on the final step.
							if (Mathf.Approximately(pathTime, 1f))
							{
								BurstPTFX.Stop();
								burstState++;
							}

							if (!hasClosedPincers)
							{
								// Pincers snap shut once, a quarter of the way through the burst.
								if (pathTime > 0.25f)
								{
									hasClosedPincers = true;
									HeadSegment.OpenPincers(false, 0.3f);
								}
							}

							UpdateSegmentPosition(true);
						}
						break;

					case Retract:
						{
							// Holds at full reach for 0.1 seconds of updating time before
							// withdrawing.
							waitTime += Time.deltaTime;

							if (waitTime >= 0.1f)
							{
								burstState++;

								RetractPTFX.Play();
							}
						}
						break;

					case Relax:
						{
							pathTime = Mathf.MoveTowards(pathTime, 0f, Time.deltaTime / retractDuration);

							// Sway fades with progress, reaching zero as the worm settles back to
							// the rest distance.
							weaveMultiplier = pathTime;

							DistanceAlongPath = (UndergroundDistance + UndergroundOffset) + (Calculations.GetEaseValue(pathTime, EaseType.EaseInOutSine) * pathLen);

							if (hasClosedPincers)
							{
								// Pincers reopen once, halfway back.
								if (pathTime < 0.5f)
								{
									hasClosedPincers = false;
									HeadSegment.OpenPincers(true, 1f);
								}
							}

							if (Mathf.Approximately(pathTime, 0f))
							{
								burstState++;
								RetractPTFX.Stop();
							}

							UpdateSegmentPosition(false);
						}
						break;
				}
			}

			// Steps run on the stage's fixed-update yield while still scaling by Time.deltaTime.
			yield return RunnerStage.YieldFixedUpdate;
		}

		// Lock-on is dropped and the search restarted only if still alive and in view; otherwise a
		// later SetInActiveView(true) restarts the search.
		if (IsAlive && InActiveView)
		{
			HeadSegment.EnableLockOn(false);
			StartCoroutine(RoutineSearchForPlayer());
		}
	}

	private void UpdateSegmentPosition(bool forwards = true)
	{
		foreach (WormSegment segment in Segments)
		{
			segment.UpdateSplineMovement(DistanceAlongPath, forwards);
		}
	}

	public override void UpdateFixed()
	{
		base.UpdateFixed();
	}

	private void CreatePathToPlayer()
	{
		Vector3 playerPos = EnemyControl.Target.Position3D;

		float playerOffset = 1.15f;

		Vector3 startPos = transform.position + (Vector3.up * 0.5f);
		Vector3 dirToPlayer = Calculations.GetDirBetween2Vectors(startPos, playerPos);

		// Casts toward the player over their distance plus 1.15. A terrain hit at 4.15 limits
		// reach to 3; a hit at 2 gives 0.85, clamped up to ReachLengthMin.
		float playerDistance = Vector3.Distance(startPos, playerPos) + playerOffset;

		float trueReachMax = ReachLengthMax;
		RaycastHit hitInfo;
		if (Physics.Raycast(startPos, dirToPlayer, out hitInfo, playerDistance, ReferenceHolder.LayerMaskBasicTerrain))
		{
			trueReachMax = Mathf.Clamp(hitInfo.distance - playerOffset, ReachLengthMin, ReachLengthMax);
		}

		Vector3 dirToPlayer2 = RunnerStage.GetDotToPlayer(transform.position, EnemyToken.transform.right, EnemyToken.transform.up);

		// The strike length is clamped between the minimum reach and the terrain-limited reach,
		// and the aim angle to ±AngleLimit.
		float trueDist = Mathf.Clamp(dirToPlayer2.magnitude, ReachLengthMin, trueReachMax);
		float correctionAngle = Mathf.Clamp((Calculations.GetAngle(dirToPlayer2.normalized)), -AngleLimit, AngleLimit);

		Vector2 forwardDir = Calculations.ConvertAngleToDirection(90f - correctionAngle);
		Vector2 rightDir = Quaternion.AngleAxis(90f, Vector3.forward) * forwardDir;

		Vector2 dirToTarget = forwardDir * trueDist;
		// The control point sits halfway along the strike line, pushed sideways by half the
		// player's x offset, so the curve bows toward that side.
		Vector2 bezierControlPoint = (dirToTarget * 0.5f) + (rightDir * dirToPlayer2.x * 0.5f);

		for (int i = 0; i < CurvePointTotal; i++)
		{
			// The points work in a 2D frame with the worm at the origin. Parameter i/9 runs from
			// the worm to dirToTarget, and each point is mapped to world space on the token's
			// right and up axes.
			Vector2 point = Calculations.GetQuadraticBezierPoint(i * CurvePointSpacingMult, Vector2.zero, bezierControlPoint, dirToTarget);
			Vector3 newPos = transform.position + (EnemyToken.transform.right * point.x) + (EnemyToken.transform.up * point.y);
			CurvePointTransList[i].transform.position = newPos;
		}

		// The path must be recalculated after moving the points, before RoutineBurst reads
		// PathLength.
		SplinePath.CalculatePath();
	}

	protected override void WormKilled()
	{
		base.WormKilled();

		BurstPTFX.Stop();

		// Effects are detached and destroyed 2.5 s later, so their lifetime no longer depends on
		// the worm's hierarchy.
		BurstPTFX.transform.SetParent(null);
		Destroy(BurstPTFX.gameObject, 2.5f);

		RetractPTFX.Stop();

		RetractPTFX.transform.SetParent(null);
		Destroy(RetractPTFX.gameObject, 2.5f);
	}
}
