/*
 * Performs one route event chosen by EventType when triggered with the running stage. It then
 * records its Id in the game data's soft or hard activated list, depending on SaveType. Most cases
 * call into the stage, its route traveller, the player or a referenced spawner, with On choosing
 * between starting and stopping.
 */
using UnityEngine;

public class RouteSplineEventNode : RouteSplineEventBase
{
    public RouteEventType EventType;
    
    // Object Triggered
    public EventTriggerBase EventTrigger;

    // Activate
    public EnemySpawnPoint EnemySpawnPoint;
	public EnemyToken EnemyToken; // - Similar to the above but only works with the Enemy Token class!
    
	public StraightLineGroupSpawner LineGroupSpawner; // Spawns enemies in a straight line
    // Off/On
    public bool On = true;

    // Move offset
    public Vector2 Offset;

    // Stop
    public float StopDistance;

    // Change speed
    public float Speed;

    public override void Trigger(RunnerStage runnerStage)
    {
        // A RequiresIDInList node whose Id is missing from the hard list is switched off for good,
        // since nothing here sets IsActive back.
        if (SaveType == EventNodeSaveType.RequiresIDInList 
            && !runnerStage.CurrentGameData.ActivatedEventListHard.Contains(Id))
        {
            IsActive = false;
        }
        
        if (IsActive)
        {
            // Only the EventTrigger case can veto recording, through the return value of Trigger;
            // every other case records.
            bool changePlayerPrefs = true;

            switch (EventType)
            {
                case RouteEventType.EventTrigger:
                    if (EventTrigger != null)
                    {
                        changePlayerPrefs = EventTrigger.Trigger(runnerStage);
                    }
                    break;
                case RouteEventType.EnemySpawn:
                    if (EnemySpawnPoint != null)
                    {
                        if (On)
                        {
                            EnemySpawnPoint.Go(runnerStage);
                        }
                        else
                        {
                            EnemySpawnPoint.Stop();
                        }
                    }
                    break;
                case RouteEventType.Stop:
                    // A positive StopDistance hands the stage this event's Distance and that
                    // length; zero or less stops the traveller at once.
                    if (StopDistance > 0)
                    {
                        runnerStage.SlowDown(Distance, StopDistance);
                    }
                    else
                    {
                        runnerStage.MainRouteTraveller.StopInstantly();
                    }
                    break;
                case RouteEventType.ChangeToRemoteControl:
                    // Use the passed bool to determine whether we are turning the remote playing on or off
                    runnerStage.MainRouteTraveller.ChangeToRemoteControl(On, Speed, Distance, StopDistance);
                    break;
                case RouteEventType.ChangeOffset:
					// This could be use to either centralise or jump to the side
                    runnerStage.ChangeCameraOffset(Node, Offset);
                    break;
                case RouteEventType.EnableHighSpeedMode:
                    if (On)
                    {
                        runnerStage.Player.PlayerControl.FlightMode = FlightMode.Fast;
                    }
                    else
                    {
                        runnerStage.Player.PlayerControl.FlightMode = FlightMode.Standard;
                    }
                    break;
                case RouteEventType.LineGroupSpawner:
                    if (LineGroupSpawner != null)
                    {
                        if (On)
                        {
                            // Passes the spawner transform's own right, up and forward axes.
                            LineGroupSpawner.Go(runnerStage, LineGroupSpawner.transform.right,
                                LineGroupSpawner.transform.up, LineGroupSpawner.transform.forward);
                        }
                        else
                        {
                            LineGroupSpawner.Stop();
                        }
                    }
                    break;
                case RouteEventType.EnemyTokenAction:
					// Similar to the above but only works with the Enemy Token class!
                    if (EnemyToken != null)
                    {
                        EnemyToken.StartTokenAction(On);
                    }
                    break;
            }

            // SoftSave adds the Id to the soft list and HardSave to the hard list; any other save
            // type, RequiresIDInList included, records nothing.
            if (changePlayerPrefs)
            {
                switch (SaveType)
                {
			    	case EventNodeSaveType.SoftSave:
			    		runnerStage.CurrentGameData.ActivatedEventListSoft.Add(Id);
			    		break;
			    	case EventNodeSaveType.HardSave:
			    		runnerStage.CurrentGameData.ActivatedEventListHard.Add(Id);
			    		break;
                }
            }
        }
    }
}
