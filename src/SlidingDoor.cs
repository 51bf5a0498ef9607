/*
 * Slides a door between ClosedPoint, where it was placed, and OpenPoint, OpenDistance along
 * SlideAxis in the door's local space. Open only acts when the status is closed and Close only
 * when it is open, and the coroutine flips the status as it starts. Closing can also sweep a
 * push-through collider from a start transform to its placed position. Sound and camera shake are
 * optional.
 */
using System.Collections;
using UnityEngine;

public class SlidingDoor : RouteDependant
{
    /// <summary>
    /// The inspector value is the starting state; at runtime it tracks the last requested state.
    /// </summary>
    [SerializeField] private OpenStatus OpenStatus;
    [SerializeField] private ShakeType OpenShakeType;
    [SerializeField] private SoundData OpenSound;
    [SerializeField] private SoundData CloseSound;

    [SerializeField] private bool ShakeScreenAndPlaySound = true;
    [SerializeField] private Vector3 SlideAxis = Vector3.up;
    [SerializeField] private float OpenDistance = 2f;
    [SerializeField] private float OpenSpeed = 2f;
    [SerializeField] private Collider PushThroughCollider;
    [SerializeField] private Transform PushThroughColliderStartTrans;
    [SerializeField] private bool UseLoopingSounds = true;

    private SoundLooper OpenSoundLoop { get; set; }
    private Vector3 ClosedPoint { get; set; }
    private Vector3 OpenPoint { get; set; }

    public override void Initiate( RunnerStage runnerStage )
    {
        base.Initiate( runnerStage );

        ClosedPoint = transform.position;
        // TransformDirection turns SlideAxis with the door's rotation, so the defaults move it 2
        // units along its own up.
        OpenPoint = transform.position + ( transform.TransformDirection( SlideAxis ) * OpenDistance );

        if ( ShakeScreenAndPlaySound && UseLoopingSounds )
        {
            // A looper is built only when both flags are set, and that is the only case in which
            // RoutineOpen uses it.
            OpenSoundLoop = RunnerStage.CreateSoundLooper( OpenSound, transform, true, true, false );
        }

        // ClosedPoint is recorded before this jump, so a door that starts open still closes back
        // to where it was placed.
        if ( OpenStatus == OpenStatus.Open )
        {
            transform.position = OpenPoint;
        }
    }

    public void Open()
    {
        if ( OpenStatus == OpenStatus.Closed )
        {
            StartCoroutine( RoutineOpen( true ) );
        }
    }

    public void Close()
    {
        if ( OpenStatus == OpenStatus.Open )
        {
            StartCoroutine( RoutineOpen( false ) );
        }
    }

    private IEnumerator RoutineOpen( bool open )
    {
        string shakeId = gameObject.name;

        Vector3 startPos = transform.position;
        Vector3 endPos = Vector3.zero;

        Vector3 pushThroughColliderTargetPos = Vector3.zero;

        if ( open )
        {
            OpenStatus = OpenStatus.Open;
            endPos = OpenPoint;
        }
        else
        {
            OpenStatus = OpenStatus.Closed;
            endPos = ClosedPoint;

            // The collider is switched on, its placed position becomes the target, and it jumps to
            // the start transform before sweeping back.
            if ( PushThroughCollider != null )
            {
                PushThroughCollider.gameObject.SetActive( true );
                pushThroughColliderTargetPos = PushThroughCollider.transform.position;
                PushThroughCollider.transform.position = PushThroughColliderStartTrans.transform.position;
            }
        }

        if ( ShakeScreenAndPlaySound )
        {
            if ( UseLoopingSounds )
            {
                // In looping mode the same OpenSound loop plays in both directions; CloseSound is
                // used only for one-shot sounds.
                OpenSoundLoop.FadeIn( 0.05f );
            }
            else if ( open )
            {
                SoundPlayer.PlaySound( OpenSound, transform.position );
            }
            else
            {
                SoundPlayer.PlaySound( CloseSound, transform.position );
            }

            if ( OpenShakeType == ShakeType.CameraShakeStandard )
            {
                RunnerStage.ShakeCamera( 0.1f, 10f, shakeId );
            }
        }

        float timer = 0f;
        // The duration comes from the current position, so a full 2 unit travel at speed 2 takes 1
        // s.
        float duration = Vector3.Distance( startPos, endPos ) / OpenSpeed;

        while ( timer < 1f )
        {
            if ( Stage.CanUpdate )
            {
                timer = Mathf.MoveTowards( timer, 1f, Time.deltaTime / duration );
                transform.position = Vector3.Lerp( startPos, endPos, timer );

                if ( !open && PushThroughCollider )
                {
                    // Doubling the timer finishes the collider sweep by the door's halfway point;
                    // a door timer of 0.25 puts it halfway along its sweep.
                    float tempTimer = Mathf.Clamp( timer * 2f, 0f, 1f );

                    PushThroughCollider.transform.position = Vector3.Lerp( PushThroughColliderStartTrans.transform.position, pushThroughColliderTargetPos, tempTimer );
                } 
            }

            yield return null;
        }

        if ( ShakeScreenAndPlaySound )
        {
            // The stop is called for any shake type except None, using the object's name as the
            // id.
            if ( OpenShakeType != ShakeType.None )
            {
                RunnerStage.StopCameraShake( shakeId );
            }

            if ( UseLoopingSounds )
            {
                OpenSoundLoop.FadeOut( 0.05f );
            }
        }
    }
}
