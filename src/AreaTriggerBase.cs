/*
 * Base component for an area that reacts when the player enters or leaves it. It stores per-area
 * settings: extensions, transition duration, arrival and exit targets with route distances, axis
 * type, mood and the enemy tokens of the room. TriggerArea does nothing here, and IsWarp is false.
 * EnterRoom records the direction in Exiting, spawns or removes the room's enemies, then runs the
 * matching entry or exit trigger. SecretTriggered records a secret once, unlocks achievements at
 * set counts and saves.
 */
using UnityEngine;
using System.Collections.Generic;

public class AreaTriggerBase : MonoBehaviour {

    public RouteConnected RouteConnected;
    public bool Exiting { get; set; }
    public float ExtensionUpper;
    public float ExtensionLower;
    public float ExtensionForward;
    public float ExtensionBackward;
    public float ExtensionPercentUpper;
    public float ExtensionPercentLower;
    public float ExtensionPercentForward;
    public float ExtensionPercentBackward;
    public float TransitionDuration = 1;
    public string AreaID;
    public GameObject ArrivalTarget;
    public float ArrivalRouteDistance;
    public GameObject ExitTarget;
    public float ExitRouteDistance;
    public MovementEventAxisType AxisType;
    public EventTrigger EntryTrigger;
    public EventTrigger ExitTrigger;
    public List<EnemyToken> EnemyTokenList;
    public bool SingleUse;
    public SecretIndicator SecretIndicator;
    public Mood Mood;

    /// <summary>
    /// Readable and settable by subclasses; nothing in this class sets or reads it.
    /// </summary>
    protected bool HasBeenTriggered { get; set; }

    public virtual bool IsWarp {
        get {
            return false;
        }
    }

    public virtual void TriggerArea(RunnerStage runnerStage, CamRouteTraveller mainRouteTraveller, Vector3 playerPos) {
    }

    /// <summary>
    /// The AreaID is added only on first discovery, so repeat visits skip the achievements and the
    /// save, but the indicator below is still told every time.
    /// </summary>
    protected void SecretTriggered(RunnerStage runnerStage) {
        if (runnerStage.CurrentGameData.SecretsDiscovered.Contains(AreaID) == false) {
            runnerStage.CurrentGameData.SecretsDiscovered.Add(AreaID);

            // Count is read after the Add, so each threshold is met once as the list grows by one:
            // the first secret unlocks SECRET_AREA and reaching Constants.SecretTotal unlocks
            // ALL_SECRET_AREAS.
            if (runnerStage.CurrentGameData.SecretsDiscovered.Count == 1) {
                runnerStage.AchievementManager.UnlockAchievement(AchievementType.SECRET_AREA);
            }
            else if (runnerStage.CurrentGameData.SecretsDiscovered.Count == Constants.SecretTotal) {
                runnerStage.AchievementManager.UnlockAchievement(AchievementType.ALL_SECRET_AREAS);
            }

            runnerStage.GameSaver.SaveGame(SaveType.EquipmentOnly);
        }

        // Uses Unity's object truthiness, so an unassigned or destroyed indicator is skipped.
        if (SecretIndicator) {
            SecretIndicator.SecretRoomEntered();
        }
    }

    public void EnterRoom(bool entering, RunnerStage runnerStage) {
        // Exiting is set first, so it already holds the new state while enemies are spawned and
        // triggers run.
        Exiting = !entering;

        ActivateRoomObjects(runnerStage, entering);

        if (entering) {
            if (EntryTrigger != null) {
                EntryTrigger.Trigger(runnerStage);
            }
        }
        else {
            if (ExitTrigger != null) {
                ExitTrigger.Trigger(runnerStage);
            }
        }
    }

    /// <summary>
    /// When com is true, each token not yet defeated is spawned. When it is false, every token gets
    /// ChangedRouteRemoval, defeated or not. A null list does nothing.
    /// </summary>
    public void ActivateRoomObjects(RunnerStage runnerStage, bool com) {
        if (com) {
            if (EnemyTokenList != null) {
                foreach (EnemyToken token in EnemyTokenList) {
                    if (token.HasBeenDefeated == false) {
                        runnerStage.SpawnEnemy(token.SpawnObj, token, true);
                    }
                }
            }
        }
        else {
            if (EnemyTokenList != null) {
                foreach (EnemyToken token in EnemyTokenList) {
                    token.ChangedRouteRemoval();
                }
            }
        }
    }

    public void RestoreSecretAreaCollision() {
        // Single-use areas keep their current layer. Others go back to the player event trigger
        // layer.
        if (!SingleUse)
            gameObject.layer = Constants.Layers.PlayerEventTrigger;
    }
}
