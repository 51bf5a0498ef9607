/*
 * Drives the boss through chase sections in response to event-trigger calls: it makes the boss
 * appear, keeps choosing new points ahead of the route, summons enemy groups and flies the boss
 * away. It has no position of its own and writes Parent.FlightPos, then calls
 * Parent.UpdatePosition, inside one fixed-step loop, RoutineChase, whose behaviour each step is
 * set by ChaserState. Summoning has two steps: an ET_ handler stores the group and plays the cast
 * animation, and a separate SummonGolems or SummonSpikes call activates it. Setting ChaserState to
 * None ends the loop.
 */
using System.Collections;
using UnityEngine;

public class TycridChaser : MonoBehaviour
{
	[SerializeField]
	private Tycrid Parent;

	[SerializeField]
	public Transform StartPointTrans;

	/// <summary>
	/// Chase height after the intro. The intro itself flies at height 1.
	/// </summary>
	private const float ChaseHeightY = 4.25f;

	private RunnerStage RunnerStage
	{
		get
		{
			return Parent.RunnerStage;
		}
	}

	private CircularMotionModule CircularMotionModule
	{
		get
		{
			return Parent.CircularMotionModule;
		}
	}

	private EnemyGroup GolemGroupToSummon { get; set; }

	private EnemyGroup SpikeGroupToSummon { get; set; }

	private Vector3 FlightPos
	{
		get
		{
			return Parent.FlightPos;
		}
		set
		{
			Parent.FlightPos = value;
		}
	}

	private TycridChaseState ChaserState { get; set; }

	private TycridGolemBattle GolemBattle { get; set; }

	private enum TycridChaseState
	{
		None,
		Chase,
		FlyAwayToRight,
		FlyAwayTowardsScreen
	}

	public void ET_Introduction()
	{
		// Make the boss appear and start chasing.
		Parent.Appear();
		transform.rotation = Quaternion.Euler(0, 270, 0);
		ChaserState = TycridChaseState.Chase;
		CircularMotionModule.EnableCircularMotion(1, 1.5f);

		// The intro starts 18 units to the left of the route at height 1, then moves in from
		// there.
		StartCoroutine(RoutineChase(false, 1));
		StartCoroutine(RoutineEntranceSoundDelay());
	}

	private IEnumerator RoutineEntranceSoundDelay()
	{
		yield return new WaitForSeconds(1.4f);
		Parent.PlayEntranceSound();
	}

	public void ET_FlyAwayAfterIntro()
	{
		ChaserState = TycridChaseState.FlyAwayToRight;
	}

	public void ET_StartChase()
	{
		// Make the boss appear but don't have it follow the player again, just keep following it. Same as intro but no entrance movement.
		Parent.Appear();
		transform.rotation = Quaternion.Euler(0, 180, 0);
		ChaserState = TycridChaseState.Chase;
		CircularMotionModule.EnableCircularMotion(1, 1.5f);

		StartCoroutine(RoutineChase(false, ChaseHeightY));
	}

	public void ET_SummonGolems(EventMessage eventMessage)
	{
		ForceChaseStart();
		GolemGroupToSummon = eventMessage.Object2.GetComponent<EnemyGroup>();
		Parent.PlaySummonGolemsAnimation();
	}

	public void ET_StartGolemBattle(EventMessage eventMessage)
	{
		ForceChaseStart();
		GolemBattle = eventMessage.Object2.GetComponent<TycridGolemBattle>();
		Parent.PlaySummonGolemsAnimation();
	}

	public void SummonGolems()
	{
		// A stored one-off group takes priority and is cleared after use. GolemBattle is kept, so
		// a later call with no group runs Go on it again.
		if (GolemGroupToSummon != null)
		{
			GolemGroupToSummon.Activate(RunnerStage);
			GolemGroupToSummon = null;
		}
		else if (GolemBattle != null)
		{
			GolemBattle.Go(RunnerStage);
		}
	}

	public void ET_SummonSpikes(EventMessage eventMessage)
	{
		ForceChaseStart();
		SpikeGroupToSummon = eventMessage.Object2.GetComponent<EnemyGroup>();
		Parent.PlaySummonSpikesAnimation();
	}

	public void SummonSpikes()
	{
		// Expects ET_SummonSpikes to have stored a group first. The field is cleared after
		// activation.
		SpikeGroupToSummon.Activate(RunnerStage);
		SpikeGroupToSummon = null;
	}

	public void ET_FlyAwayAfterChase()
	{
		ChaserState = TycridChaseState.FlyAwayTowardsScreen;
	}

	/// <summary>
	/// Only acts when no chase is running. It then starts one centred at chase height with a quick
	/// 0.2 s circle ramp.
	/// </summary>
	private void ForceChaseStart()
	{
		if (ChaserState == TycridChaseState.None)
		{
			Parent.EnemyControl.Activate(true);
			ChaserState = TycridChaseState.Chase;
			CircularMotionModule.EnableCircularMotion(1, 0.2f);
			StartCoroutine(RoutineChase(true, ChaseHeightY));
			Parent.Appear();
			transform.rotation = Quaternion.Euler(0, 270, 0);
		}
	}

	private IEnumerator RoutineChase(bool forceToCentre, float heightY)
	{
		float chaseDepthZ = 12;
		// The start point is 12 units ahead along the route, at the requested height.
		FlightPos = RunnerStage.RoutePosition + Parent.MainRouteForward * chaseDepthZ + Parent.MainRouteUp * heightY;

		if (forceToCentre == false)
		{
			FlightPos += Parent.MainRouteRight * -18;
		}

		Vector3 velRef = Vector3.zero;
		float moveSpeed = 15; // unit / sec

		float chaseUpdateInterval = 0.5f;
		// The timer starts at the interval, so the first step picks a target at once. After that a
		// new target comes every 0.5 s.
		float chaseUpdateTimer = chaseUpdateInterval;

		Vector3 targetPos = FlightPos;
		float movementTime = 1f;
		bool startedFlyingAway = false;
		float zStart = 0;
		bool firstUpdate = true;

		// Ensure no updates while chasing on first frame as the position has not been updated yet.
		Parent.RB.interpolation = RigidbodyInterpolation.None;

		while (ChaserState != TycridChaseState.None)
		{
			if (Stage.CanUpdate == true)
			{
				switch (ChaserState)
				{
					case TycridChaseState.Chase:
						{
							// Update chase to a new position.
							chaseUpdateTimer += Time.deltaTime;
							if (chaseUpdateTimer >= chaseUpdateInterval)
							{
								// The sideways offset grows with camera speed: 1.5 to 3 times
								// CamSpeed to the right.
								float moveOffsetAmount = RunnerStage.CamSpeed * Random.Range(1.5f, 3f);

								targetPos = RunnerStage.RoutePosition + Parent.MainRouteForward * chaseDepthZ + Parent.MainRouteRight * moveOffsetAmount + Parent.MainRouteUp * heightY;

								float distance = Vector3.Distance(FlightPos, targetPos);
								// Used as the SmoothDamp smoothing time: distance over 15, clamped
								// to 1.5–10 s.
								movementTime = Mathf.Clamp(distance / moveSpeed, 1.5f, 10f);

								chaseUpdateTimer = 0;
							}

							break;
						}

					case TycridChaseState.FlyAwayToRight:
						{
							if (startedFlyingAway == false)
							{
								// Fly away.
								startedFlyingAway = true;
								movementTime = 3f;
								zStart = FlightPos.z;
								targetPos = RunnerStage.RoutePosition + Parent.MainRouteRight * 60 + Parent.MainRouteUp * 2;
							}

							// Compares world z, not distance along the route. The chase ends once
							// FlightPos.z has dropped 30 below its value at the start of the
							// fly-away.
							if (zStart - FlightPos.z > 30)
							{
								ChaserState = TycridChaseState.None;
								Parent.EnemyControl.Activate(false);
							}

							break;
						}

					case TycridChaseState.FlyAwayTowardsScreen:
						{
							if (startedFlyingAway == false)
							{
								// Fly away.
								startedFlyingAway = true;
								zStart = FlightPos.z;
								targetPos = RunnerStage.RoutePosition + Parent.MainRouteForward * -45 + Parent.MainRouteUp * 32;
							}

							if (zStart - FlightPos.z > 40)
							{
								ChaserState = TycridChaseState.None;
								Parent.EnemyControl.Activate(false);
							}

							break;
						}
				}

				// velRef carries over between steps so SmoothDamp keeps its momentum when the
				// target changes.
				FlightPos = Vector3.SmoothDamp(FlightPos, targetPos, ref velRef, movementTime);
				Parent.UpdatePosition(1);

				if (firstUpdate == true)
				{
					firstUpdate = false;
					// After the first real position update, snaps the transform there and turns
					// interpolation back on. This keeps interpolation from smoothing from the old
					// position.
					Parent.transform.position = Parent.Position3D;
					Parent.RB.interpolation = RigidbodyInterpolation.Interpolate;
				}
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
	}
}
