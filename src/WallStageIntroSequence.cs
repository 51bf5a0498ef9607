/*
 * Opens the wall stage on a rising elevator. Go stops the route, puts the player on the elevator,
 * and pans the camera from the first intro point to the second over 8 seconds; after 3 seconds the
 * mood also blends to the city mood over 5 seconds. When the elevator reaches its end, the player
 * takes off and FinishedTrigger fires. ET_StartStage gives back control and speeds up the route,
 * then within 2.5 seconds switches to fast flight, shows the HUD and shortens a follower's follow
 * duration.
 */
using System.Collections;
using UnityEngine;

public class WallStageIntroSequence : CutsceneSequence {
	[SerializeField]
	private Elevator Elevator = default;
	[SerializeField]
	private CamTargetPoint[] IntroCamPoint = default;
	[SerializeField]
	private Mood CityMood = default;
	[SerializeField]
	private EventTrigger FinishedTrigger = default;
	[SerializeField]
	private ResistanceFighterManager ResistanceFighterManager = default;

	public override void Go(RunnerStage runnerStage) {
		base.Go(runnerStage);

		MainRouteTraveller.StopInstantly();

		Elevator.Initiate(runnerStage);
		Elevator.SetPlayerToElevator();
		Elevator.Rise(ElevatorReachedEnd);

		CamStage.SetFromCamTargetPointInstant(IntroCamPoint[0]);
		CamStage.TransitionBetweenCamTargets(IntroCamPoint[0], IntroCamPoint[1], 8f);

		StartCoroutine(RoutineMoodChangeDelay());
	}

	private IEnumerator RoutineMoodChangeDelay() {
		yield return new WaitForSeconds(3f);

		RunnerStage.MoodManager.ChangeMoodTimed(RunnerStage.MoodManager.MoodCurrent, CityMood, 5f);
	}

	private void ElevatorReachedEnd() {
		CamStage.ShiftWeightToCinematicCam(false, 2f);

		Elevator.PlayerTakeOffFromElevator();

		FinishedTrigger.Trigger(RunnerStage);
	}

	public void ET_StartStage() {
		PlayerControl.SetPlayerControl(true);
		MainRouteTraveller.SpeedUp(2.7f);

		StartCoroutine(RoutineStartStage());
	}

	private IEnumerator RoutineStartStage() {
		yield return new WaitForSeconds(0.8f);

		PlayerControl.FlightMode = FlightMode.Fast;
		RunnerStage.PlayerHUD.ShowHUD();

		yield return new WaitForSeconds(1.7f);

		ResistanceFighterManager.XylaMech.ChangeFollowDuration(0.7f);
	}
}
