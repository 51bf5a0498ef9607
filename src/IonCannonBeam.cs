/*
 * Charges up and fires a laser beam while blending the scene mood toward this cannon's own mood.
 * Initiate stores the stage, remembers the current mood and detaches the beam. Go places the
 * cannon and starts RoutineFireBeam, which waits a charge time set by difficulty, starts the
 * darkening routine 1.85 s before firing, and then fires. CancelBeam switches to FadingOut, which
 * ends the firing routine and lets the darkening routine fade the mood back until it sets Off.
 */
using UnityEngine;
using System.Collections;

public class IonCannonBeam: MonoBehaviour
{
	[SerializeField] private SoundData ChargeUpSound = default;
	[SerializeField] private ParticleSystem TargetingBeamPTFX = default;
	[SerializeField] private LaserBeam Beam = default;
	[SerializeField] private Mood Mood = default;


	enum BeamStateType {Off, ChargingUp, Firing, FadingOut}

	BeamStateType BeamState { get; set; }
	private Mood PreviousMood { get; set; }
	private RunnerStage RunnerStage { get; set; }
	

    public void Initiate(RunnerStage runnerStage)
    {
		RunnerStage = runnerStage;
		
		// The mood in effect at Initiate is the one the screen blends away from and back to.
		PreviousMood = RunnerStage.MoodManager.MoodCurrent;
        Mood.Initiate(runnerStage.MoodManager, runnerStage);
		Mood.MainLightRotation = RunnerStage.MainRouteData.Rotation.eulerAngles;

		Beam.Initiate(runnerStage, AttackerType.Neutral);
		// The beam is unparented, but it still reads its origin from the transform that is passed
		// to Fire.
		Beam.transform.SetParent(null);	//Free moving
	}
	

	public void Go(Vector3 origin, Quaternion rotation)
	{
		transform.position = origin;
		transform.rotation = rotation;

		StartCoroutine(RoutineFireBeam());
	}



	IEnumerator RoutineFireBeam()
	{
		BeamState = BeamStateType.ChargingUp;

		TargetingBeamPTFX.Play();
		RunnerStage.SoundPlayer.PlaySound(ChargeUpSound);


		int state = 0;
		float timer = 0;
		float chargeUpTime = 0;
		float fadeInDuration = 1.85f;

		switch(RunnerStage.CurrentGameData.DifficultyLevel)
		{
			case DifficultyType.Easy: chargeUpTime = 2.75f; break;
			case DifficultyType.Normal: chargeUpTime = 2.2f; break;
			case DifficultyType.Hard: chargeUpTime = 1.7f; break;
		}

		// On Normal this is 2.2 - 1.85 = 0.35 s, so the darkening reaches full weight just as the
		// beam fires. On Hard it is -0.15, so darkening starts on the first update, and only about
		// 0.92 weight is reached before firing.
		float fadeInStartTime = chargeUpTime - fadeInDuration;

		// State 2 does nothing, so the loop idles while the beam fires and exits once FadingOut is
		// set.
		while(BeamState != BeamStateType.FadingOut)
		{
			if(Stage.CanUpdate)
			{
				timer +=Time.deltaTime;

				switch(state)
				{
					case 0:
					if(timer >= fadeInStartTime)
					{
						StartCoroutine(RoutineDarkenScreen(fadeInDuration));
						state ++;
					}
					break;


					case 1:
					if(timer >= chargeUpTime)
					{
						BeamState = BeamStateType.Firing;

						TargetingBeamPTFX.Stop();
						
						Beam.Fire(transform, 1.0f, true, false, 0, null);
						timer = 0;
						state ++;
					}
					break;
				}
			}
			
			yield return null;
		}
	}


	IEnumerator RoutineDarkenScreen(float fadeInDuration)
	{
		float moodTime = 0;
		float fadeOutDuration = 2.0f;

		while(BeamState != BeamStateType.Off)
		{
			if(Stage.CanUpdate)
			{
				// The fade-in runs only while charging. Once firing starts, the mood weight holds
				// at its current value.
				if(BeamState == BeamStateType.ChargingUp)	//Fade In
				{				
					moodTime = Mathf.MoveTowards(moodTime, 1, Time.deltaTime/fadeInDuration);
					RunnerStage.MoodManager.SetMoodWeight(PreviousMood, Mood, moodTime);
				}

				if(BeamState == BeamStateType.FadingOut)	//'FadingOut' state is set via timeline with a mood track, via Event Player.
				{
					moodTime = Mathf.MoveTowards(moodTime, 0, Time.deltaTime/fadeOutDuration);
					RunnerStage.MoodManager.SetMoodWeight(PreviousMood, Mood, moodTime);

					// When the weight returns to 0, Off is set, which ends this loop.
					if(Mathf.Approximately(moodTime, 0))
					BeamState = BeamStateType.Off;
				}
			}
			
			yield return null;
		}
	}





	public void CancelBeam()
	{
		// Calls made after the beam is fully off are ignored. The beam itself is only stopped if
		// it had actually fired.
		if(BeamState != BeamStateType.Off)
		{
			TargetingBeamPTFX.Stop();

			if(BeamState == BeamStateType.Firing)
			Beam.Stop();

			BeamState = BeamStateType.FadingOut;
		}
	}
}
