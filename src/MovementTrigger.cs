/*
 * Drives scripted player movement. Trigger fires once, gets the PlayerControl from the stage's
 * RunnerStage, and starts a coroutine that works through MovementEventList in order. Each move
 * step gives PlayerControl the ReachedDestination callback and polls HasReachedDestination every
 * frame until it is set, so one move ends before the next item starts. When the list is done,
 * IsCompletelyFinished is set, which EventTrigger's WaitForEventToFinish polls for, and
 * FinishedFunction is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovementTrigger : EventTriggerBase
{
    #region Variables
    [HideInInspector]
    public List<MovementEventItem> MovementEventList = new List<MovementEventItem>();
    #endregion

    #region Private Properties
    bool HasReachedDestination { get; set; } = false;
    #endregion

    #region Overrides
    public override bool Trigger(Stage stage)
    {
        if(AlreadyTriggered == false)
        {
            PlayerControl playerControl = stage.GetComponent<RunnerStage>().Player.PlayerControl;
            // Set before the coroutine starts, so any further Trigger call returns false even
            // while the moves are still running.
            AlreadyTriggered = true;
            StartCoroutine(RoutineTrigger(playerControl));
            return true;
        }
        return false;
    }
    #endregion

    #region Behaviour
    IEnumerator RoutineTrigger(PlayerControl playerControl)
    {
        foreach (MovementEventItem movementEventItem in MovementEventList)
        {
            switch (movementEventItem.Instruction)
            {
                case MovementEventInstruction.Pause:
                    yield return new WaitForSeconds(movementEventItem.FloatTime);
                    break;
                case MovementEventInstruction.MoveToDestination:
                    // The flag is cleared before each move, so an arrival from an earlier step
                    // cannot end this wait early.
                    HasReachedDestination = false;
                    playerControl.MoveToDestination(new PlayerMoveToDestinationData(movementEventItem.DestinationObj, Vector2.zero, movementEventItem.SpeedType, 
                        movementEventItem.AxisType, new Function(ReachedDestination), true), false);
                    while(HasReachedDestination == false)
                    {
                        yield return null;
                    }
                    break;
                case MovementEventInstruction.MoveInStraightLine:
                    HasReachedDestination = false;
                    playerControl.MoveInStraightLine(new PlayerMoveInStraightLineData(movementEventItem.MovementDirAngle, movementEventItem.SpeedType, movementEventItem.AccelerationType, movementEventItem.DestinationObj, new Function(ReachedDestination)));
                    // With no DestinationObj there is no arrival to wait for, so the coroutine
                    // moves on in the same frame.
                    while (movementEventItem.DestinationObj != null && HasReachedDestination == false)
                    {
                        yield return null;
                    }
                    break;
                case MovementEventInstruction.MoveToAxisDestination:
                    // Instant speed snaps the player to Destination2D with SetToAxisDestination
                    // and needs no wait.
                    if(movementEventItem.SpeedType != MovementEventSpeedType.Instant)
                    {
                        HasReachedDestination = false;
                        playerControl.MoveToAxisDestination(new PlayerMoveToDestinationData(movementEventItem.DestinationObj, movementEventItem.Destination2D, movementEventItem.SpeedType,
                        movementEventItem.AxisType, new Function(ReachedDestination), true));

                        while (HasReachedDestination == false)
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        HasReachedDestination = true;
                        playerControl.SetToAxisDestination(movementEventItem.Destination2D);
                    }

                    break;
                case MovementEventInstruction.RestoreControl:
                    // Hands control back through PlayerAutoMovement after a FloatTime delay; the
                    // coroutine does not wait for that delay.
                    playerControl.PlayerAutoMovement.StopMoveToWithDelay(movementEventItem.FloatTime);
                    break;
            }
        }

        IsCompletelyFinished = true;
        if(FinishedFunction != null)
        {
            FinishedFunction();
        }
    }

    /// <summary>
    /// Callback passed to every move; it only sets the flag the coroutine polls.
    /// </summary>
    void ReachedDestination()
    {
        HasReachedDestination = true;
    }
    #endregion
}
