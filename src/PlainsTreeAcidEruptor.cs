/*
 * ET_Erupt runs a timed sequence: 2.3 s of pre-eruption particles, then 6 s of eruption particles,
 * a one-shot sound, a fading-in loop and camera shake. The sequence ends by stopping the shake,
 * fading out the loop and destroying it. Starting 2 s into the eruption, a second coroutine drops
 * acid projectiles across the screen for 6 s. They come faster as time passes, and difficulty sets
 * the rate.
 */
using System.Collections;
using UnityEngine;

public class PlainsTreeAcidEruptor : RouteDependant
{
    [SerializeField] private ParticleSystem PreEruptionPTFX;
    [SerializeField] private ParticleSystem EruptionPTFX;

    [SerializeField] private SoundData EruptionSound;
    [SerializeField] private SoundData EruptionSoundLoop;

    protected override float ViewRadius { get { return 20f; } }

    public override void Initiate( RunnerStage runnerStage )
    {
        base.Initiate( runnerStage );
    }

    public void ET_Erupt()
    {
        StartCoroutine( RoutineEruption() );
    }

    private IEnumerator RoutineEruption()
    {
        SoundLooper eruptionLoop = RunnerStage.CreateSoundLooper( EruptionSoundLoop, transform, false, true, false );
        // The same id is used to start and stop this shake.
        string shakeId = "ACID_ERUPT";

        PreEruptionPTFX.Play();
        yield return new WaitForSeconds( 2.3f );

        PreEruptionPTFX.Stop();
        EruptionPTFX.Play();
        RunnerStage.SoundPlayer.PlaySound( EruptionSound );
        eruptionLoop.FadeIn( 1.5f );
        RunnerStage.ShakeCamera( 0.2f, 0f, shakeId );

        float duration = 6f;

        // The acid fall runs from 2 s to 8 s after the eruption starts, so it outlasts the
        // eruption effects by 2 s.
        StartCoroutine( RoutineAcidFall( 2f, duration ) );

        yield return new WaitForSeconds( duration );
        RunnerStage.StopCameraShake( shakeId );
        EruptionPTFX.Stop();
        eruptionLoop.FadeOut( 1.5f );

        // The 2 s delay leaves room for the 1.5 s fade-out before the looper is destroyed.
        Destroy( eruptionLoop.gameObject, 2f );
    }

    private IEnumerator RoutineAcidFall( float acidFallDelay, float acidFallDuration )
    {
        yield return new WaitForSeconds( acidFallDelay );

        float timer = 0f;
        float intervalMin = 0f;
        float intervalMax = 0f;
        // interval starts at 0, so the first ball fires on the first frame of the fall.
        float interval = 0f;
        float intervalTimer = 0f;

        // Any DifficultyType not listed leaves intervalMin and intervalMax at 0, so a ball fires
        // on every frame.
        switch ( RunnerStage.CurrentGameData.DifficultyLevel )
        {
            case DifficultyType.Easy: intervalMin = 0.25f; break;
            case DifficultyType.Normal: intervalMin = 0.19f; break;
            case DifficultyType.Hard: intervalMin = 0.15f; break;
        }

        intervalMax = intervalMin * 2f;

        int acidFallSlot = 0;
        // The slots are visited in order and wrap after the eleventh, giving a fixed repeating
        // pattern across the screen.
        float[] acidFallXArray = new float[ 11 ] { 0f, 0.6f, -0.2f, 0.4f, -0.7f, 0.1f, 0.9f, -0.5f, 0.6f, -0.9f, 0.3f };
        float acidFallXOffset = 4f;
        float acidFallY = 6.84375f;
        float screenMultiplierX = 11.5f;

        Vector3 up = RunnerStage.MainRouteData.UpDir;
        Vector3 right = RunnerStage.MainRouteData.RightDir;
        Vector3 forward = RunnerStage.MainRouteData.ForwardDir;

        // The route's up direction is tilted 155 degrees around the world z axis, so the balls
        // fall mostly downward at a slant.
        Vector3 fallDir = Quaternion.AngleAxis( 155f, Vector3.forward ) * up;

        float fallingAcidSpeed = 6f;

        while ( timer < 1f )
        {
            if ( Stage.CanUpdate )
            {
                timer = Mathf.MoveTowards( timer, 1f, Time.deltaTime / acidFallDuration );
                intervalTimer += Time.deltaTime;

                if ( intervalTimer >= interval )
                {
                    float easeValue = Calculations.GetEaseValue( timer, EaseType.EaseInSine );
                    // EaseInSine keeps the gap near intervalMax early on and closes it late; on
                    // Normal the gap goes from 0.38 s to 0.19 s.
                    interval = Mathf.Lerp( intervalMax, intervalMin, easeValue );

                    // Slot 1 gives 0.6 × 11.5 + 4 = 10.9 units right of the route position, and
                    // slot 4 gives -0.7 × 11.5 + 4 = -4.05.
                    float xOffset = ( acidFallXArray[ acidFallSlot ] * screenMultiplierX ) + acidFallXOffset;
                    Vector3 fallPos = RunnerStage.RoutePosition + ( right * xOffset ) + ( up * acidFallY );

                    RunnerStage.FirePooledProjectile( PooledProjectileType.FallingAcidBall, fallPos, fallDir, forward, null, AttackerType.Neutral, fallingAcidSpeed, false, 1f );

                    acidFallSlot++;
                    if ( acidFallSlot == acidFallXArray.Length )
                    {
                        acidFallSlot = 0;
                    }

                    intervalTimer = 0f;
                }
            }

            // This loop advances once per rendered frame, unlike the fixed-step loops elsewhere.
            yield return null;
        }
    }
}
