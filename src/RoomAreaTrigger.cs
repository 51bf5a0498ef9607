/*
 * Handles the player crossing a room boundary. The side is found from the dot product of the
 * trigger's up axis with the vector from the player to the trigger: a positive value means
 * entering, anything else means exiting. Entering activates this room, passes its camera
 * extensions to the route traveller and deactivates the previous room's objects. Exiting either
 * continues the room series with this room's extensions or, when ExitRoomSeries is false,
 * reactivates PreviousRoom and restores its extensions.
 */
using UnityEngine;

public class RoomAreaTrigger : AreaTriggerBase
{
    #region Variables
    public bool ExitRoomSeries = true;
    public bool SpeedUpOnExit = false;
    public bool IsSecretRoom = false;
    public RoomAreaTrigger PreviousRoom = null;
    #endregion

    #region Overrides
    public override void TriggerArea(RunnerStage runnerStage, CamRouteTraveller mainRouteTraveller, Vector3 playerPos)
    {
        base.gameObject.layer = Constants.Layers.Default;
        Vector3 offsetDirection = base.transform.position - playerPos;
        // Example: with up (0,1,0), a trigger at y 10 and the player at y 8 give an offset of
        // (0,2,0) and a dot of 2, so the player is entering. A player at y 12 gives -2 and is
        // exiting. A dot of exactly 0 also counts as exiting.
        float objectDot = Vector3.Dot(base.transform.up, offsetDirection);

        CamExtensionData camData = new CamExtensionData(Vector2.zero, ExtensionUpper, ExtensionLower, ExtensionForward,
             ExtensionBackward, ExtensionPercentUpper, ExtensionPercentLower, ExtensionPercentForward, ExtensionPercentBackward,
             0, 0, 0, 0);

        #region Entering
        if (objectDot > 0) // Entering
        {
            if (HasBeenTriggered == false)
            {
                HasBeenTriggered = true;
                if (IsSecretRoom == true)
                {
                    SecretTriggered(runnerStage);
                }
            }

            EnterRoom(true, runnerStage);
            mainRouteTraveller.EnterRoomArea(camData, runnerStage, TransitionDuration, ArrivalRouteDistance, Exiting, ExitRoomSeries, SpeedUpOnExit);

            if (PreviousRoom != null)
            {
                PreviousRoom.ActivateRoomObjects(runnerStage, false);
            }
        }
        #endregion
        #region Exiting
        else // Exiting
        {
            EnterRoom(false, runnerStage);

            if (ExitRoomSeries == true)
            {
                mainRouteTraveller.EnterRoomArea(camData, runnerStage, TransitionDuration, ArrivalRouteDistance, Exiting, ExitRoomSeries, SpeedUpOnExit);
            }
            else
            {
                PreviousRoom.ActivateRoomObjects(runnerStage, true);
                CamExtensionData prevRoomCamData = new CamExtensionData(Vector2.zero, PreviousRoom.ExtensionUpper, PreviousRoom.ExtensionLower, PreviousRoom.ExtensionForward,
                    PreviousRoom.ExtensionBackward, PreviousRoom.ExtensionPercentUpper, PreviousRoom.ExtensionPercentLower, PreviousRoom.ExtensionPercentForward,
                    PreviousRoom.ExtensionPercentBackward, 0, 0, 0, 0);
                mainRouteTraveller.EnterRoomArea(prevRoomCamData, runnerStage, TransitionDuration, ArrivalRouteDistance, Exiting, ExitRoomSeries, SpeedUpOnExit);
            }
        }
        #endregion
    }
    #endregion
}
