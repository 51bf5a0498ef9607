/*
 * Plays the dragon mech's arrival cutscene, or jumps straight to its end state. Initiate places
 * the mech at the first intro point, facing back along PersonalForward. ET_IntroRise shows the
 * mech and flies it to the second point. On arrival, ReachedIntroHeight starts RoutineLand, which
 * slides it down to the third point with crash animation, particles, sound and camera shake, then
 * plays the beam-up that dissolves LordVroll and fires the second event trigger. SkipIntro and
 * ET_SkipIntro instead jump to the third point and destroy LordVroll. IntroHasBeenSkipped keeps
 * Initiate and repeated skips from placing the mech again.
 */
using UnityEngine;
using System.Collections;

public class DragonMechCutscene : MonoBehaviour
{
	[SerializeField] private DragonMech Parent = default;
	[SerializeField] private DragonBattleManager BattleManager = default;
	[SerializeField] private RouteSwapper RouteSwapper = default;
	[SerializeField] private Transform[] IntroPointTransArray = default;
	[SerializeField] private EventTrigger[] EventTriggerArray = default;
	[SerializeField] private MechBeamUp BeamUp = default;
	[SerializeField] private LordVroll LordVroll = default;
	[SerializeField] SoundData DistanceRiseSound = default;
	[SerializeField] private PooledPTFX SlideEntrancePTFX = default;
	[SerializeField] SoundData SlideLandingSound = default;
	private Vector3 BattleCentre => Parent.BattleCentre;
	private RunnerStage RunnerStage => Parent.RunnerStage;
	private SoundPlayer SoundPlayer => RunnerStage.SoundPlayer;
	private Rigidbody RB => Parent.RB;
	/// <summary>
	/// Reads and writes pass straight through to the DragonMech's FlightPos, which RoutineLand sets
	/// on each step.
	/// </summary>
	private Vector3 FlightPos { get => Parent.FlightPos; set => Parent.FlightPos = value; }
	private bool IntroHasBeenSkipped { get; set; }


	public void Initiate()
	{
		BeamUp.transform.SetParent( transform );
		// Interpolation is switched off around the teleport and back on after it, so the Rigidbody
		// does not smooth a visible slide from the old position.
		RB.interpolation = RigidbodyInterpolation.None;
		if ( !IntroHasBeenSkipped )
		{
			Parent.SetPosition3D( IntroPointTransArray[0].transform.position );
		}
		Parent.Rotation = Quaternion.LookRotation( -Parent.PersonalForward );
		transform.rotation = Parent.Rotation;
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		BeamUp.Initiate( RunnerStage );
	}


	public void SkipIntro()
	{
		 // Only SkipIntro swaps routes and activates enemy control; ET_SkipIntro on its own just
		 // repositions and resets the mech.
		 RouteSwapper.SwapRoutes();
		 Parent.EnemyControl.Activate( true, SpawnType.Instant );
		ET_SkipIntro();
	}

	public void ET_SkipIntro()
	{
		// The flag turns repeated skips into no-ops, which matters because LordVroll is destroyed
		// here and is gone on a second call.
		if ( !IntroHasBeenSkipped )
		{
			RB.interpolation = RigidbodyInterpolation.None;
			Parent.SetPosition3D( IntroPointTransArray[2].transform.position );
			Parent.Rotation = Quaternion.LookRotation( -Parent.PersonalForward );
			RB.interpolation = RigidbodyInterpolation.Interpolate;
			Destroy( LordVroll.gameObject );
			Parent.Animator.enabled = true;
			Parent.PlayAnim( Constants.AnimationStates.Idle );
			Parent.EnableAllColliders( false );
			Parent.IsVisible = true;
			IntroHasBeenSkipped = true;
		}
	}

	public void ET_IntroRise()
	{
		Parent.IsVisible = true;
		Parent.EnableAllColliders( false );
		Parent.PlayAnim( Constants.AnimationStates.Fly );
		Parent.MoveTo( IntroPointTransArray[1].transform.position, 14f, EaseType.EaseOutSine, ReachedIntroHeight );
		SoundPlayer.PlaySound( DistanceRiseSound );
		BattleManager.PlayDragonBattleMusic();
	}

	private void ReachedIntroHeight()
	{
		BattleManager.HideObjects();
		StartCoroutine( RoutineLand() );
		// The landing routine and the first event trigger start together.
		EventTriggerArray[0].Trigger( RunnerStage );
	}

	private IEnumerator RoutineLand()
	{
		Vector3 startPoint = FlightPos;
		Vector3 targetPoint = IntroPointTransArray[2].transform.position;
		float yPos = FlightPos.y;
		float duration = 4.5f;
		float timerOverall = 0f;

		float yFallDelay = 0.75f;
		// The vertical drop runs 1/0.75 times faster than the overall timer. It completes when
		// timerOverall reaches 0.75, about 3.4 s into the 4.5 s move, while the horizontal slide
		// keeps easing to the end.
		float fallTimeMultiplier = 1f / yFallDelay;
		float fallTime = 0f;
		int landingState = 0;
		while ( timerOverall < 1f )
		{
			if ( Stage.CanUpdate )
			{
				timerOverall = Mathf.MoveTowards( timerOverall, 1f, Time.deltaTime / duration );
				float ease = Calculations.GetEaseValue( timerOverall, EaseType.EaseInOutSine );
				Vector3 pos = Vector3.Lerp( startPoint, targetPoint, ease );

				// Each landing step fires once, as the eased progress passes 0.65, 0.77 and 0.95:
				// first the crash animation, then slide particles, sound and camera shake, then
				// the particles fade.
				switch ( landingState )
				{
					case 0:
						if ( ease >= 0.65f )
						{
							Parent.PlayAnim( Constants.AnimationStates.DragonMech.CrashDown, 0.05f );
							landingState++;
						}
						break;
					case 1:
						if ( ease >= 0.77f )
						{
							landingState++;
							SlideEntrancePTFX.Go( RunnerStage, true );
							SoundPlayer.PlaySound( SlideLandingSound );
							RunnerStage.ShakeCamera( 0.225f, 1.4f );
						}
						break;
					case 2:
						if ( ease >= 0.95f )
						{
							SlideEntrancePTFX.Stop( 0.2f );
							landingState++;
						}
						break;
				}

				if ( fallTime < 1f )
				{
					fallTime = Mathf.Clamp( timerOverall * fallTimeMultiplier, 0f, 1f );
					float yEase = Calculations.GetEaseValue( fallTime, EaseType.EaseInOutQuad );
					yPos = Mathf.Lerp( startPoint.y, targetPoint.y, yEase );
				}
				pos.y = yPos;
				FlightPos = pos;
				Parent.UpdatePosition( 1f );
			}

			yield return RunnerStage.YieldFixedUpdate;
		}

		// After landing, the mech rests 1.2 s, starts the beam-up animation, and fires the beam
		// 0.5 s later.
		yield return new WaitForSeconds( 1.2f );

		Parent.PlayAnim( Constants.AnimationStates.DragonMech.BeamUp, 0.55f );

		yield return new WaitForSeconds( 0.5f );

		// BeamUpFinished is the callback that sends the second event trigger and returns the mech
		// to idle.
		BeamUp.BeamUp( LordVroll.CentralPoint, LordVroll.DissolveVrollBeamUp, BeamUpFinished );
	}

	private void BeamUpFinished()
	{
		EventTriggerArray[1].Trigger( RunnerStage );
		Parent.PlayAnim( Constants.AnimationStates.Idle, 0.75f );
	}
}
