/*
 * Moves a lift platform between this object's position and EndPointTrans along an eased path.
 * Initiate places it at the fraction InitialDistance of that path. Rise and Lower restart a single
 * coroutine started by name, so a new call replaces a move in progress. During a move the
 * activation collider sits on the Default layer. At the bottom it returns to the player trigger
 * layer, and at the top LowerSwitch is switched off.
 */
using System.Collections;
using UnityEngine;

public class Lift : AreaDependant
{
    public Rigidbody RB;
    public EaseType EaseType;
    public float MoveSpeed = 0.5f;
    public SwitchToken LowerSwitch;

    [Range( 0f, 1f )] public float InitialDistance;

    public Transform LiftTrans;
    public Transform EndPointTrans;
    public Collider ActivationCollider;
    /// <summary>
    /// The name is needed because StopCoroutine with a string only stops coroutines that were
    /// started with the string overload.
    /// </summary>
    private const string ROUTINE_MOVE = "RoutineMove";

    private Vector3 StartPoint { get { return transform.position; } }
    private Vector3 EndPoint { get { return EndPointTrans.transform.position; } }
    private Vector3 LiftPosition { get { return LiftTrans.transform.position; } }
    private float TotalDistance { get; set; }
    private float Distance { get; set; }

    public override void Initiate( RunnerStage runnerStage )
    {
        base.Initiate( runnerStage );

        TotalDistance = Vector3.Distance( StartPoint, EndPoint );
        // With an 8 unit path, InitialDistance 0.25 gives Distance 2, and the lift starts a
        // quarter of the way up.
        Distance = InitialDistance * TotalDistance;

        LiftTrans.transform.position = Vector3.Lerp( StartPoint, EndPoint, Distance / TotalDistance );
    }

    public void Rise()
    {
        Move( true );
    }

    public void Lower()
    {
        Move( false );
    }

    private void Move( bool raise )
    {
        StopCoroutine( ROUTINE_MOVE );
        StartCoroutine( ROUTINE_MOVE, raise );
    }

    private IEnumerator RoutineMove( bool raise )
    {
        ActivatePlayerTrigger( false );

        Vector3 startPoint = LiftPosition;
        Vector3 targetPoint = EndPoint;
        if ( !raise )
        {
            targetPoint = StartPoint;
        }

        // The duration is measured from the current position, so a move that takes over halfway
        // keeps the same speed: 4 units left at 0.5 units/s takes 8 s.
        float moveDuration = Vector3.Distance( LiftPosition, targetPoint ) / MoveSpeed;

        float timer = 0f;
        while ( timer < 1f )
        {
            if ( Stage.CanUpdate )
            {
                timer = Mathf.MoveTowards( timer, 1f, Time.deltaTime / moveDuration );

                float easeValue = Calculations.GetEaseValue( timer, EaseType );

                RB.MovePosition( Vector3.Lerp( startPoint, targetPoint, easeValue ) );
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        if ( raise )
        {
            if ( LowerSwitch )
            {
                LowerSwitch.SwitchOff();
            }
        }
        else
        {
            ActivatePlayerTrigger( true );
        }
    }

    public void PlayerEnteredLift()
    {
        Rise();
    }

    /// <summary>
    /// true puts the collider on the PlayerEventTrigger layer so the player can set it off; false
    /// puts it on Default.
    /// </summary>
    private void ActivatePlayerTrigger( bool com )
    {
        if ( com )
        {
            ActivationCollider.gameObject.layer = Constants.Layers.PlayerEventTrigger;
        }
        else
        {
            ActivationCollider.gameObject.layer = Constants.Layers.Default;
        }
    }
}
