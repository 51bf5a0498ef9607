/*
 * Drives one whale that travels alongside the runner's route position, eases sideways into place,
 * and leaps out of the sea on a timer shared through its manager. Initiate must run before
 * anything else: it stores the stage, the manager and this whale's data, detaches the wake
 * particles, and places the body directly. Update watches the shared timer and starts the leap
 * coroutine, which writes LeapOffsetY and the pitch rotation. FixedUpdate smooths the sideways
 * offset and moves the body to the position that UpdatePosition builds from all the offsets.
 * Remove stops the leap loop and destroys both objects.
 */
using UnityEngine;

public class LeapingWhale : MonoBehaviour
{
    [SerializeField] private Rigidbody RB;
    [SerializeField] private Animator Animator;

    [SerializeField] private ParticleSystem WaterWadePTFX;
    [SerializeField] private SoundData SplashSound;

    private RunnerStage RunnerStage { get; set; }
    private LeapingWhaleManager WhaleManager { get; set; }
    private LeapingWhaleManager.LeapingWhaleData WhaleData { get; set; }
    private Vector3 Forward { get; set; }
    private Vector3 Right { get; set; }
    private Vector3 Up { get; set; }
    private bool WaterWadeOn { get; set; }
    private Vector3 Position3D { get; set; }
    private Vector3 PositionOffset { get; set; }
    private float LeapCounter { get; set; }
    private float LeapOffsetY { get; set; }
    private float SidewaysVelRef;
    private float SidewaysOffset { get; set; }
    private float SidewaysTarget { get; set; }
    private const float SidewaysMoveDuration = 2f;
    private bool IsAlive { get; set; }

    public void Initiate( RunnerStage runnerStage, LeapingWhaleManager whaleManager, LeapingWhaleManager.LeapingWhaleData whaleData )
    {
        IsAlive = true;

        // Interpolation stays off while the body is placed by setting transform.position, then it
        // is restored at the end of Initiate, so the jump to the start position is not blended
        // from where the prefab spawned.
        RB.interpolation = RigidbodyInterpolation.None;

        this.RunnerStage = runnerStage;
        WhaleManager = whaleManager;
        WhaleData = whaleData;
        
        // Rotation

        transform.rotation = this.RunnerStage.MainRouteData.RotationRight;

        // Splash
        WaterWadePTFX.transform.SetParent( null );

        // The whale starts 17 units to the negative Right side and FixedUpdate eases it toward -2
        // over roughly SidewaysMoveDuration seconds; SwimAway later moves the target to 22.
        SidewaysOffset = -17f;
        SidewaysTarget = -2f;

        Forward = whaleManager.transform.forward;
        Right = whaleManager.transform.right;
        Up = Vector3.up;

        // Scale

        float whaleScale = whaleData.Scale;
        transform.localScale = new Vector3( whaleScale, whaleScale, whaleScale );

        // Position

        PositionOffset = Right * whaleData.PositionOffset.y + Forward * whaleData.PositionOffset.x;
        // Starting below any non-negative timer reading means the first Update does not see a drop
        // and does not start a leap.
        LeapCounter = -1f;

        UpdatePosition();
        transform.position = Position3D;
        WaterWadePTFX.Play();

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    private void Update()
    {
        if ( Stage.CanUpdate )
        {
            float tempLeapCounter = WhaleManager.UniversalTimer.GetCounterFromOffset( WhaleData.LeapTimerOffset );

            // A reading lower than the previous one means the timer has gone back to its start,
            // and each such drop starts one leap; LeapTimerOffset shifts when that happens for
            // each whale.
            if ( tempLeapCounter < LeapCounter )
            {
                Leap();
            }

            LeapCounter = tempLeapCounter;
        }
    }

    private void FixedUpdate()
    {
        if ( Stage.CanUpdate )
        {
            // SidewaysVelRef is a plain field, not a property, because SmoothDamp needs it by ref
            // to carry the velocity from one step to the next.
            SidewaysOffset = Mathf.SmoothDamp( SidewaysOffset, SidewaysTarget, ref SidewaysVelRef, SidewaysMoveDuration );
            UpdatePosition();

            RB.MovePosition( Position3D );
        }
    }

    private void UpdatePosition()
    {
        Vector3 routePosition = new Vector3( RunnerStage.RoutePosition.x, 0f, RunnerStage.RoutePosition.z );
        // The route position is flattened to y = 0 and SeaLevel supplies the height; SeaLevel is
        // added as a full vector, so its x and z shift the whale as well.
        Position3D = routePosition + WhaleManager.SeaLevel + PositionOffset + Up * LeapOffsetY + Right * SidewaysOffset;
        WaterWadePTFX.transform.position = new Vector3( Position3D.x, WhaleManager.SeaLevel.y, Position3D.z );
    }

    private void Leap()
    {
        StartCoroutine( RoutineLeap() );
    }

    /// <summary>
    /// State 0 eases the whale down over 0.7 s, 1 flies it ballistically, 2 slows it underwater, 3
    /// eases it back to the surface, and 4 ends the loop. Each pass waits on
    /// RunnerStage.YieldFixedUpdate, and the loop also ends once Remove clears IsAlive.
    /// </summary>
    private System.Collections.IEnumerator RoutineLeap()
    {
        int state = 0;
        float timer = 0f;
        float underwaterDepth = -1.8f; ;
        float yStart = 0f;

        float velY = 0f;
        float grav = 14f;
        float slowDownUnderwaterY = 23f;
        // The launch speed scales with size: Scale 1 gives 13 and Scale 2 gives 13 × 1.5 = 19.5.
        float leapStrength = 13f * ( 0.5f + ( WhaleData.Scale * 0.5f ) );
        float terminalVelocity = -14f;
        float returnToSurfaceSpeed = 2f;
        float returnToSurfaceDuration = 0f;

        float angle = 0f;
        float leapAngleVelMultiplier = 5f;

        int splashState = 0;

        // The wake is off while the whale is below or above the water and comes back halfway
        // through the return to the surface.
        WaterWadePTFX.Stop();

        bool waterWadeReturned = false;

        while ( state < 4 && IsAlive )
        {
            if ( Stage.CanUpdate )
            {
                switch ( state )
                {
                    case 0: // Submerge
                        timer = Mathf.MoveTowards( timer, 1f, Time.deltaTime / 0.7f );
                        LeapOffsetY = Calculations.GetEaseValue( timer, EaseType.EaseInOutSine ) * underwaterDepth * WhaleData.Scale;

                        if ( Mathf.Approximately( timer, 1f ) )
                        {
                            velY = leapStrength;
                            state++;
                            timer = 0f;
                        }

                        break;

                    case 1: // Leap

                        LeapOffsetY += velY * Time.deltaTime;
                        // Gravity takes 14 units/s² off the vertical speed, capped at -14; at
                        // Scale 1 the upward 13 reaches zero after about 0.93 s.
                        velY = Mathf.MoveTowards( velY, terminalVelocity, Time.deltaTime * grav );

                        angle = velY * leapAngleVelMultiplier;

                        // splashState limits the exit splash to one, fired on the way up when the
                        // whale crosses sea level.
                        if ( velY > 0f && splashState == 0 && Position3D.y >= WhaleManager.SeaLevel.y )
                        {
                            Splash( SplashSize.Large );
                            splashState = 1;
                        }

                        if ( Position3D.y < WhaleManager.SeaLevel.y && velY < 0f )
                        {
                            Splash( SplashSize.Large );
                            state++;
                        }

                        break;
                    case 2: // Slow down underwater

                        // Decelerating at 23 units/s², a sink speed of -14 reaches zero in about
                        // 0.61 s.
                        velY = Mathf.MoveTowards( velY, 0f, Time.deltaTime * slowDownUnderwaterY );

                        angle = velY * leapAngleVelMultiplier;

                        LeapOffsetY += velY * Time.deltaTime;

                        if ( Mathf.Approximately( velY, 0 ) )
                        {
                            angle = 0f;
                            timer = 0f;
                            yStart = LeapOffsetY;
                            // At 2 units/s, a whale 3 units below the sea gets 1.5 s to rise. At a
                            // depth of 0 the duration is 0, deltaTime / 0 is infinity, and
                            // MoveTowards sets the timer to 1 in one step.
                            returnToSurfaceDuration = Mathf.Abs( Position3D.y - WhaleManager.SeaLevel.y ) / returnToSurfaceSpeed;
                            state++;
                        }

                        break;

                    case 3:

                        timer = Mathf.MoveTowards( timer, 1f, Time.deltaTime / returnToSurfaceDuration );
                        LeapOffsetY = Mathf.Lerp( yStart, 0f, Calculations.GetEaseValue( timer, EaseType.EaseInOutSine ) );

                        if ( !waterWadeReturned && timer >= 0.5f )
                        {
                            waterWadeReturned = true;
                            WaterWadePTFX.Play();
                        }

                        if ( Mathf.Approximately( timer, 1f ) )
                        {
                            state++;
                        }
                        break;
                }

                RB.MoveRotation( RunnerStage.MainRouteData.RotationRight * Quaternion.AngleAxis( -angle, Vector3.right ) );
            }
            



            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void SwimAway()
    {
        // Only the target changes here; FixedUpdate's SmoothDamp carries the whale out to 22.
        SidewaysTarget = 22f;
    }

    private void Splash( SplashSize splashSize )
    {
        WhaleManager.Liquid.Splash( splashSize, Position3D );
        RunnerStage.SoundPlayer.PlaySound( SplashSound, Position3D );
    }

    public void Remove()
    {
        // Clearing IsAlive makes RoutineLeap's loop exit when it next checks.
        IsAlive = false;

        WaterWadePTFX.Stop();

        // The wake is not a child of the whale, so it needs its own Destroy; the 3 s delay after
        // Stop lets particles already emitted play out.
        Destroy( WaterWadePTFX.gameObject, 3f );
        Destroy( gameObject );
    }
}
