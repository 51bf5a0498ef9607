/*
 * Runs a stored list of scripted stage instructions when a stage calls Trigger. Trigger first
 * decides whether this call should fire. It filters by new-game state, counts calls when several
 * are needed, and skips lists whose Id is already in the save data, passing such calls to
 * AlreadyTriggeredEvent instead. When it fires, RoutineTrigger works through EventList in order as
 * a coroutine, so Pause and the wait instructions delay every later item. Targets are found by
 * probing ObjectParam1 for known component types, and FinishedFunction is called once the list
 * ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventTrigger : EventTriggerBase
{
    #region Variables
    /// <summary>
    /// Ordered instructions executed by RoutineTrigger. Items whose Disable flag is set are
    /// skipped, and each instruction reads its own subset of the item's ObjectParam1, ObjectParam2,
    /// StringParam, FloatTime, FloatMagnitude, IntQuantity and BoolParam.
    /// </summary>
    [HideInInspector]
    public List<EventTriggerItem> EventList = new List<EventTriggerItem>();

    #region Activation

    /// <summary>
    /// When false, the first firing sets AlreadyTriggered, so Trigger returns false from then on.
    /// When true, firing instead resets ActivationCount so the count starts over.
    /// </summary>
    [SerializeField]
    bool CanTriggerMultipleTimes = false;

    /// <summary>
    /// With RequiresMultipleActivations set, only the call that brings ActivationCount to exactly
    /// TotalActivationsRequired fires the list. Example: with 3, the first two calls return true
    /// but run nothing, and the third starts RoutineTrigger.
    /// </summary>
    [SerializeField]
    bool RequiresMultipleActivations = false;
    [SerializeField]
    int TotalActivationsRequired = 1;

    /// <summary>
    /// Limits firing by CurrentGameData.NewGameCurrent. FirstPlaythroughOnly passes only when it is
    /// 0, NewGamePlusOnly only when it is above 0, and Any always passes. A mismatch closes this
    /// trigger for good.
    /// </summary>
    [SerializeField]
    NewGameTriggerType NewGameTrigger = NewGameTriggerType.Any;
    #endregion

    #region Save Data
    /// <summary>
    /// With SoftSave or HardSave, Id is the key looked up in the matching activated-event list of
    /// the current game data, and SaveSelf adds it there. None turns the save check off.
    /// </summary>
    public EventNodeSaveType SaveType = EventNodeSaveType.None;
    public string Id = "";
    #endregion

    #region Already Triggered
    /// <summary>
    /// Optional trigger that receives the call instead when new-game state or save data rules this
    /// one out.
    /// </summary>
    public EventTriggerBase AlreadyTriggeredEvent = null;
    #endregion

    #region Enums
    enum NewGameTriggerType
    {
        Any,
        FirstPlaythroughOnly,
        NewGamePlusOnly
    }
    #endregion

    #region Private Properties
    /// <summary>
    /// Counts calls that reached the multi-activation step; it is only compared when
    /// RequiresMultipleActivations is set.
    /// </summary>
    int ActivationCount { get; set; } = 0;
    #endregion
    #endregion

    #region Overrides
    /// <summary>
    /// Returns false only once AlreadyTriggered is set; otherwise it returns true whether or not
    /// the list was started. The checks run in a fixed order: new-game filter, activation count,
    /// then save lookup.
    /// </summary>
    public override bool Trigger(Stage stage)
    {
        if(AlreadyTriggered == false)
        {
            bool ActivationRequired = true;

            // RunnerStage is fetched from the same GameObject as stage, and both the routine and
            // any forwarded trigger use it.
            RunnerStage runnerStage = stage.GetComponent<RunnerStage>();

            #region New Game Trigger
            // The && pairs bind before ||, so this reads as two separate blocking conditions.
            // Example: FirstPlaythroughOnly with NewGameCurrent 1 blocks, and so does
            // NewGamePlusOnly with NewGameCurrent 0.
            if (NewGameTrigger == NewGameTriggerType.FirstPlaythroughOnly && stage.CurrentGameData.NewGameCurrent > 0
                || NewGameTrigger == NewGameTriggerType.NewGamePlusOnly && stage.CurrentGameData.NewGameCurrent == 0)
            {
                ActivationRequired = false;
            }
            #endregion

            if(ActivationRequired == true)
            {
                #region Multi Activation
                if(RequiresMultipleActivations == true)
                {
                    ActivationRequired = false;
                    // The count rises on every call that passes the new-game filter, including
                    // calls that the save check below then blocks.
                    ActivationCount++;
                    if(ActivationCount == TotalActivationsRequired)
                    {
                        ActivationRequired = true;
                    }
                }
                #endregion

                #region Save Triggered
                if(SaveType != EventNodeSaveType.None)
                {
                    // An Id already in the matching list means the list ran and saved itself
                    // earlier, so this call is swallowed and passed on to AlreadyTriggeredEvent.
                    // AlreadyTriggered is left unset here, so each later call repeats this lookup
                    // and forwards again.
                    if((SaveType == EventNodeSaveType.SoftSave && runnerStage.CurrentGameData.ActivatedEventListSoft.Contains(Id)) 
                        || (SaveType == EventNodeSaveType.HardSave && runnerStage.CurrentGameData.ActivatedEventListHard.Contains(Id)))
                    {
                        ActivationRequired = false;

                        #region Already Triggered Event
                        if(AlreadyTriggeredEvent != null)
                        {
                            AlreadyTriggeredEvent.Trigger(runnerStage);
                        }
                        #endregion
                    }
                }
                #endregion

                if(ActivationRequired == true)
                {
                    // The list runs as a coroutine on this component, so Trigger returns at once
                    // while the instructions play out over later frames.
                    StartCoroutine(RoutineTrigger(runnerStage));

                    if(CanTriggerMultipleTimes == false)
                    {
                        AlreadyTriggered = true;
                    }
                    else
                    {
                        // Resetting the count makes a repeatable multi-activation trigger need a
                        // full new set of calls before it fires again.
                        ActivationCount = 0;
                    }
                }
            }
            else
            {
                // A new-game mismatch closes the trigger permanently, so AlreadyTriggeredEvent is
                // forwarded only on this first call.
                AlreadyTriggered = true;
                #region Already Triggered Event
                if (AlreadyTriggeredEvent != null)
                {
                    AlreadyTriggeredEvent.Trigger(runnerStage);
                }
                #endregion
            }
            return true;
        }
        return false;
    }
    #endregion

    #region Behaviour
    /// <summary>
    /// Executes EventList item by item inside one switch. Pause, WaitForEventToFinish and
    /// WaitForEnemyToBeDestroyed yield and hold up every item after them; all other instructions
    /// take effect in the same frame as the item before. A break inside a case only leaves the
    /// switch, so the loop always moves on to the next item.
    /// </summary>
    IEnumerator RoutineTrigger(RunnerStage runnerStage)
    {
        // Shared across cases: ActivateOpen, SendMessageToTokenSpawn and EnableActions each
        // reassign it before use.
        EnemyToken enemyToken = null;
        foreach (EventTriggerItem eventTriggerItem in EventList)
        {
            if(eventTriggerItem.Disable == false)
            {
                switch (eventTriggerItem.Instruction)
                {
                    case EventTriggerInstruction.Pause:
                        // Waits FloatTime seconds of scaled game time before the next item runs.
                        yield return new WaitForSeconds(eventTriggerItem.FloatTime);
                        break;
                    // Both instructions share one path. activationType is true for ActivateOpen
                    // and false for DeactivateClose, and each handler below maps it to its own
                    // open/close, go/stop or on/off call.
                    case EventTriggerInstruction.ActivateOpen:
                    case EventTriggerInstruction.DeactivateClose:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            bool activationType = true;

                            #region Activation Type
                            if (eventTriggerItem.Instruction == EventTriggerInstruction.DeactivateClose)
                            {
                                activationType = false;
                            }
                            #endregion

                            #region Enemy Token

                            // Components are probed in a fixed order and the first match handles
                            // the item. An object carrying several of these types is therefore
                            // handled only as the earliest one. Only when none match is the
                            // GameObject itself set active or inactive at the end.
                            enemyToken = eventTriggerItem.ObjectParam1.GetComponent<EnemyToken>();
                            // A token acts only if the static Stage.CanSpawnEnemies flag is set
                            // and DifficultyLevel is at least the token's MinimumDifficultyMode.
                            // Otherwise the item is dropped without falling through to SetActive.
                            if (enemyToken)
                            {
                                if(Stage.CanSpawnEnemies && runnerStage.CurrentGameData.DifficultyLevel >= enemyToken.MinimumDifficultyMode)
                                {
                                    // A spawn is requested only when the token has no controller
                                    // yet and has a pooled enemy to take its type from. The
                                    // controller is then activated with the token's own spawn
                                    // type, on both open and close.
                                    if(!enemyToken.EnemyControl && enemyToken.PooledEnemy != null)
                                    {
                                        runnerStage.SpawnEnemy(enemyToken.PooledEnemy.EnemyType, enemyToken, enemyToken.CanSpawnChampion);
                                    }
                                    enemyToken.EnemyControl.Activate(activationType, enemyToken.SpawnType);
                                }
                                break;
                            }
                            #endregion

                            #region Enemy Spawn Point
                            EnemySpawnPoint enemySpawnPoint = eventTriggerItem.ObjectParam1.GetComponent<EnemySpawnPoint>();
                            // Spawn points, doors, sliding doors, encounters, straight-line
                            // spawners and particle systems each map activationType to a paired
                            // call: Go, Open or Play on ActivateOpen, and Stop or Close on
                            // DeactivateClose.
                            if(enemySpawnPoint)
                            {
                                if(activationType == true)
                                {
                                    enemySpawnPoint.Go(runnerStage);
                                }
                                else
                                {
                                    enemySpawnPoint.Stop();
                                }
                                break;
                            }
                            #endregion

                            #region Colapser
                            CollapserBase collapserBase = eventTriggerItem.ObjectParam1.GetComponent<CollapserBase>();
                            if(collapserBase)
                            {
                                // Collapsers ignore activationType, so DeactivateClose triggers
                                // them just as ActivateOpen does.
                                collapserBase.Trigger();
                                break;
                            }
                            #endregion

                            #region Door
                            Door door = eventTriggerItem.ObjectParam1.GetComponent<Door>();
                            if(door)
                            {
                                if (activationType == true)
                                {
                                    door.Open();
                                }
                                else
                                {
                                    door.Close();
                                }
                                break;
                            }
                            #endregion

                            #region Sladeing Door
                            SlidingDoor slDoor = eventTriggerItem.ObjectParam1.GetComponent<SlidingDoor>();
                            if(slDoor)
                            {
                                if (activationType == true)
                                {
                                    slDoor.Open();
                                }
                                else
                                {
                                    slDoor.Close();
                                }
                                break;
                            }
                            #endregion

                            #region Event Trigger
                            // Nested triggers fire only on ActivateOpen. On DeactivateClose this
                            // test fails, and the object falls through to the later checks, ending
                            // at SetActive(false) if nothing else matches.
                            EventTriggerBase eventTrigger = eventTriggerItem.ObjectParam1.GetComponent<EventTriggerBase>();
                            if(eventTrigger && activationType == true)
                            {
                                eventTrigger.Trigger(runnerStage);
                                break;
                            }
                            #endregion

                            #region Enemy Control
                            EnemyControl eController = eventTriggerItem.ObjectParam1.GetComponent<EnemyControl>();
                            if(eController)
                            {
                                // A bare EnemyControl with no token is always activated or
                                // deactivated with SpawnType.Instant.
                                eController.Activate(activationType, SpawnType.Instant);
                                break;
                            }
                            #endregion

                            #region Route Swapper
                            RouteSwapper rSwapper = eventTriggerItem.ObjectParam1.GetComponent<RouteSwapper>();
                            if (rSwapper)
                            {
                                // Route swappers, cutscene sequences and lightning strike managers
                                // are not given activationType, so they run on either instruction.
                                rSwapper.SwapRoutes();
                                break;
                            }
                            #endregion

                            #region Cutscene Sequence
                            CutsceneSequence cSequence = eventTriggerItem.ObjectParam1.GetComponent<CutsceneSequence>();
                            if(cSequence)
                            {
                                cSequence.Go(runnerStage);
                                break;
                            }
                            #endregion
                            
                            #region Enemy Encounter
                            EnemyEncounter enemyEncounter = eventTriggerItem.ObjectParam1.GetComponent<EnemyEncounter>();
                            if(enemyEncounter)
                            {
                                if(activationType == true)
                                {
                                    enemyEncounter.Go(runnerStage);
                                }
                                else
                                {
                                    enemyEncounter.Stop();
                                }
                                break;
                            }
                            #endregion

                            #region Enemny Group
                            EnemyGroup enemyGroup = eventTriggerItem.ObjectParam1.GetComponent<EnemyGroup>();
                            if(enemyGroup)
                            {
                                // Enemy groups and leaping worms respond only to ActivateOpen;
                                // DeactivateClose on them does nothing and does not fall through.
                                if(activationType == true)
                                {
                                    enemyGroup.Activate(runnerStage);
                                }
                                break;
                            }
                            #endregion
                            
                            #region Leaping Worm
                            LeapingWormTrigger leapinWorm = eventTriggerItem.ObjectParam1.GetComponent<LeapingWormTrigger>();
                            if(leapinWorm)
                            {
                                if(activationType == true)
                                {
                                    leapinWorm.Trigger(runnerStage);
                                }
                                break;
                            }
                            #endregion

                            #region Route Spline Event
                            RouteSplineEventBase rSplineEvent = eventTriggerItem.ObjectParam1.GetComponent<RouteSplineEventBase>();
                            if(rSplineEvent)
                            {
                                if (activationType == true)
                                {
                                    rSplineEvent.Trigger(runnerStage);
                                }
                                else
                                {
                                    // Deactivation does not call into the spline event; it only
                                    // clears its IsActive flag.
                                    rSplineEvent.IsActive = false;
                                }
                                break;
                            }
                            #endregion

                            #region Particle System
                            ParticleSystem pSystem = eventTriggerItem.ObjectParam1.GetComponent<ParticleSystem>();
                            if(pSystem != null)
                            {
                                if (activationType == true)
                                {
                                    pSystem.Play();
                                }
                                else
                                {
                                    pSystem.Stop();
                                }
                                break;
                            }
                            #endregion

                            #region Lightning Strike Manager
                            LightningStrikeManager lStrike = eventTriggerItem.ObjectParam1.GetComponent<LightningStrikeManager>();
                            if(lStrike)
                            {
                                lStrike.Trigger();
                                break;
                            }
                            #endregion

                            #region Beam Rail Base
                            BeamRailBase beamRailBase = eventTriggerItem.ObjectParam1.GetComponent<BeamRailBase>();
                            if(beamRailBase)
                            {
                                // Beam rails, spider generators, cable builders and warp portals
                                // take activationType directly as an argument.
                                beamRailBase.ExternalActivation(activationType);
                                break;
                            }
                            #endregion

                            #region StraightLine
                            StraightLineGroupSpawner straightGroup = eventTriggerItem.ObjectParam1.GetComponent<StraightLineGroupSpawner>();
                            if(straightGroup)
                            {
                                if(activationType == true)
                                {
                                    // The spawner receives the main route's right, up and forward
                                    // directions as read from MainRouteData at the moment this
                                    // item runs.
                                    straightGroup.Go(runnerStage, runnerStage.MainRouteData.RightDir, runnerStage.MainRouteData.UpDir, runnerStage.MainRouteData.ForwardDir);
                                }
                                else
                                {
                                    straightGroup.Stop();
                                }
                                break;
                            }
                            #endregion

                            #region Spider Generator
                            SpiderGenerator spdrGenerator = eventTriggerItem.ObjectParam1.GetComponent<SpiderGenerator>();
                            if(spdrGenerator)
                            {
                                spdrGenerator.Activate(activationType);
                                break;
                            }
                            #endregion

                            #region Cable Builder
                            CableBuilder cBuilder = eventTriggerItem.ObjectParam1.GetComponent<CableBuilder>();
                            if(cBuilder)
                            {
                                cBuilder.Activate(activationType);
                                break;
                            }
                            #endregion

                            #region Warp Portal trigger
                            WarpPortalTrigger warpTrigger = eventTriggerItem.ObjectParam1.GetComponent<WarpPortalTrigger>();
                            if(warpTrigger)
                            {
                                warpTrigger.Activate(runnerStage, activationType);
                                break;
                            }
                            #endregion

                            // Fallback for an object with none of the probed components: it is
                            // simply shown or hidden.
                            eventTriggerItem.ObjectParam1.SetActive(activationType);
                            break;
                        }
                        // Reached only when ObjectParam1 is empty; continue skips to the next
                        // item, which has the same effect here as break.
                        continue;
                    // Works like ActivateOpen, but only three effect components are probed. An
                    // object with none of them is left untouched, since there is no SetActive
                    // fallback.
                    case EventTriggerInstruction.PlayPTFX:
                    case EventTriggerInstruction.StopPTFX:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            bool activationType = true;

                            #region Activation Type
                            if (eventTriggerItem.Instruction == EventTriggerInstruction.StopPTFX)
                            {
                                activationType = false;
                            }
                            #endregion

                            #region PTFX
                            PooledPTFX pooledPtfx = eventTriggerItem.ObjectParam1.GetComponent<PooledPTFX>();
                            if(pooledPtfx)
                            {
                                if(activationType == true)
                                {
                                    pooledPtfx.Go(runnerStage);
                                }
                                else
                                {
                                    // Pooled effects stop with a fixed 0.2 argument, while
                                    // Speedlines use the item's FloatTime for both starting and
                                    // stopping.
                                    pooledPtfx.Stop(0.2f);
                                }
                                break;
                            }
                            #endregion

                            #region Mood PTFX
                            MoodPTFX moodPtfx = eventTriggerItem.ObjectParam1.GetComponent<MoodPTFX>();
                            if(moodPtfx)
                            {
                                moodPtfx.Activate(activationType, false);
                                break;
                            }
                            #endregion

                            #region Speedlines
                            Speedlines speedLines = eventTriggerItem.ObjectParam1.GetComponent<Speedlines>();
                            if(speedLines)
                            {
                                if(activationType == true)
                                {
                                    speedLines.Go(runnerStage, eventTriggerItem.FloatTime);
                                }
                                else
                                {
                                    speedLines.Stop(eventTriggerItem.FloatTime);
                                }
                                break;
                            }
                            #endregion
                        }
                        break;
                    case EventTriggerInstruction.TurnPlayer:
                        #region Force Player Turn
                        // IntQuantity is passed straight to the player's auto-turn override.
                        runnerStage.Player.AutoTurnOverride(eventTriggerItem.IntQuantity);
                        #endregion
                        break;
                    case EventTriggerInstruction.ChangeArea:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            Area area = eventTriggerItem.ObjectParam1.GetComponent<Area>();
                            if(area)
                            {
                                // Only an object with an Area component changes the area; anything
                                // else is ignored.
                                runnerStage.ChangeArea(area);
                            }
                        }
                        break;
                    case EventTriggerInstruction.SendMessage:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            // StringParam names the method. DontRequireReceiver keeps Unity from
                            // raising an error when no component on the object has it.
                            eventTriggerItem.ObjectParam1.SendMessage(eventTriggerItem.StringParam, SendMessageOptions.DontRequireReceiver);
                        }
                        break;
                    // Targets what a token has produced rather than the token itself. The message
                    // goes to the GameObject of an EnemyToken's EnemyControl, or else of a
                    // DestructibleToken's Destructible. A token with no controller or destructible
                    // yet receives nothing.
                    case EventTriggerInstruction.SendMessageToTokenSpawn:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            #region Enemy Send Message
                            enemyToken = eventTriggerItem.ObjectParam1.GetComponent<EnemyToken>();
                            if(enemyToken && enemyToken.EnemyControl != null)
                            {
                                // Without ObjectParam2 the enemy gets a plain message. With it,
                                // both objects plus FloatMagnitude, FloatTime, IntQuantity and
                                // BoolParam travel inside an EventMessage argument.
                                if(eventTriggerItem.ObjectParam2 == null)
                                {
                                    enemyToken.EnemyControl.gameObject.SendMessage(eventTriggerItem.StringParam, SendMessageOptions.DontRequireReceiver);
                                }
                                else
                                {
                                    EventMessage eventMessage = new EventMessage(eventTriggerItem.ObjectParam1, eventTriggerItem.ObjectParam2, eventTriggerItem.FloatMagnitude, eventTriggerItem.FloatTime, eventTriggerItem.IntQuantity, eventTriggerItem.BoolParam);
                                    enemyToken.EnemyControl.gameObject.SendMessage(eventTriggerItem.StringParam, eventMessage, SendMessageOptions.DontRequireReceiver);
                                }
                                break;
                            }
                            #endregion

                            #region Destructible Send Message
                            DestructibleToken destructibleToken = eventTriggerItem.ObjectParam1.GetComponent<DestructibleToken>();
                            if(destructibleToken && destructibleToken.Destructible != null)
                            {
                                destructibleToken.Destructible.gameObject.SendMessage(eventTriggerItem.StringParam, SendMessageOptions.DontRequireReceiver);
                                break;
                            }
                            #endregion
                        }
                        break;
                    case EventTriggerInstruction.SendMessageData:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            // Packs both object params and the item's numbers and flag into one
                            // EventMessage, because SendMessage carries a single argument.
                            EventMessage eventMessage = new EventMessage(eventTriggerItem.ObjectParam1, eventTriggerItem.ObjectParam2, eventTriggerItem.FloatMagnitude, eventTriggerItem.FloatTime, eventTriggerItem.IntQuantity, eventTriggerItem.BoolParam);
                            eventTriggerItem.ObjectParam1.SendMessage(eventTriggerItem.StringParam, eventMessage, SendMessageOptions.DontRequireReceiver);
                        }
                        break;
                    case EventTriggerInstruction.StageEntry:
                        // BoolParam is passed unchanged to the player's StageEntry.
                        runnerStage.Player.PlayerControl.StageEntry(eventTriggerItem.BoolParam);
                        break;
                    case EventTriggerInstruction.EnableHighSpeedMode:
                        // BoolParam picks the flight mode: true sets Fast, false sets Standard.
                        if (eventTriggerItem.BoolParam == true)
                        {
                            runnerStage.Player.PlayerControl.FlightMode = FlightMode.Fast;
                        }
                        else
                        {
                            runnerStage.Player.PlayerControl.FlightMode = FlightMode.Standard;
                        }
                        break;
                    case EventTriggerInstruction.EnableActions:
                        // Switches the spawned enemy's actions on or off with BoolParam; a token
                        // without a controller is skipped.
                        enemyToken = eventTriggerItem.ObjectParam1.GetComponent<EnemyToken>();
                        if (enemyToken && enemyToken.EnemyControl != null)
                        {
                            enemyToken.EnemyControl.EnableActions(eventTriggerItem.BoolParam);
                        }
                        break;
                    case EventTriggerInstruction.ContinueRouteMovement:
                        #region Duration Check
                        // A FloatTime of 0 means the 1.5-second default is used. Example:
                        // FloatTime 0 gives 1.5 and FloatTime 2.5 gives 2.5. Approximately is used
                        // so that tiny float noise still counts as zero.
                        float duration = 1.5f;
                        if(Mathf.Approximately(eventTriggerItem.FloatTime, 0) == false)
                        {
                            duration = eventTriggerItem.FloatTime;
                        }
                        #endregion
                        runnerStage.ContinueRouteMovement(duration);
                        break;
                    case EventTriggerInstruction.WaitForEventToFinish:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            // Polls once per frame until the target reports IsCompletelyFinished.
                            // If ObjectParam1 is empty or has no EventTriggerBase, there is no
                            // wait.
                            EventTriggerBase eventTriggerBase = eventTriggerItem.ObjectParam1.GetComponent<EventTriggerBase>();
                            if(eventTriggerBase)
                            {
                                while(eventTriggerBase.IsCompletelyFinished == false)
                                {
                                    yield return null;
                                }
                            }
                        }
                        break;
                    case EventTriggerInstruction.FinishStage:
                        runnerStage.FinishStage();
                        break;
                    case EventTriggerInstruction.PlayMusic:
                        MusicData music = null;
                        // Music stored on ObjectParam1 is used first; otherwise the current area's
                        // music is used. Example: an empty ObjectParam1 in an area that has Music
                        // set plays that area's music.
                        if(eventTriggerItem.ObjectParam1 != null && eventTriggerItem.ObjectParam1.GetComponent<MusicData>())
                        {
                            music = eventTriggerItem.ObjectParam1.GetComponent<MusicData>();
                        }
                        else
                        {
                            music = runnerStage.AreaCurrent.Music;
                        }

                        if (music != null)
                        {
                            // A FloatTime of zero uses the controller's one-argument PlayMusic;
                            // any other value is passed as the second argument.
                            if (Mathf.Approximately(eventTriggerItem.FloatTime, 0))
                            {
                                runnerStage.SoundPlayer.MusicController.PlayMusic(music);
                            }
                            else
                            {
                                runnerStage.SoundPlayer.MusicController.PlayMusic(music, eventTriggerItem.FloatTime);
                            }
                        }
                        else
                        {
                            print("no music data loaded");
                        }
                        break;
                    case EventTriggerInstruction.FadeOutMusic:
                        // Same rule as PlayMusic: a zero FloatTime calls the overload with no
                        // duration.
                        if(Mathf.Approximately(eventTriggerItem.FloatTime, 0))
                        {
                            runnerStage.SoundPlayer.MusicController.FadeOutMusic();
                        }
                        else
                        {
                            runnerStage.SoundPlayer.MusicController.FadeOutMusic(eventTriggerItem.FloatTime);
                        }
                        break;
                    case EventTriggerInstruction.WaitForEnemyToBeDestroyed:
                        #region Enemy Group
                        // For an enemy group, the wait lasts until at most IntQuantity enemies
                        // remain and the group has adjusted its enemy count. Example: IntQuantity
                        // 2 with 5 remaining waits until 2 are left, and IntQuantity 0 waits for
                        // all of them. Once a group is found, the token check is skipped.
                        EnemyGroup enemyGroupWaiting = eventTriggerItem.ObjectParam1.GetComponent<EnemyGroup>();
                        if (enemyGroupWaiting)
                        {
                            while (enemyGroupWaiting.EnemiesRemaining > eventTriggerItem.IntQuantity || enemyGroupWaiting.HasAdjustedEnemyCount == false)
                            {
                                yield return null;
                            }
                            break;
                        }
                        #endregion
                        #region Enemy Token
                        // For a token, waits while its controller exists and its character is
                        // alive. A token with no controller causes no wait at all.
                        EnemyToken enemyT = eventTriggerItem.ObjectParam1.GetComponent<EnemyToken>();
                        if(enemyT)
                        {
                            while (enemyT.EnemyControl != null && enemyT.EnemyControl.Character.IsAlive == true)
                            {
                                yield return null;
                            }
                        }
                        #endregion
                        break;
                    case EventTriggerInstruction.EnablePlayerControl:
                        // BoolParam is passed to SetPlayerControl unchanged.
                        runnerStage.Player.PlayerControl.SetPlayerControl(eventTriggerItem.BoolParam);
                        break;
                    case EventTriggerInstruction.CameraFocus:
                        // hasTarget records whether ObjectParam1 yielded a camera target. If not,
                        // ShiftWeightToCinematicCam is called with false at the end of this case.
                        bool hasTarget = false;
                        CamStage camStage = runnerStage.CamStage;
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            // A CamTargetPoint supplies its own ChangeDuration, and BoolParam
                            // marks the move as instant.
                            CamTargetPoint table = eventTriggerItem.ObjectParam1.GetComponent<CamTargetPoint>();
                            if(table)
                            {
                                hasTarget = true;
                                bool instant = eventTriggerItem.BoolParam;
                                // While the camera follows the player, the cinematic target is
                                // set directly when the cinematic weight is zero. Otherwise it is
                                // updated in place, and the weight is blended over ChangeDuration
                                // unless the move is instant.
                                if(camStage.CameraMode == CameraMode.FollowingPlayer)
                                {
                                    if(Mathf.Approximately(camStage.CameraWeight, 0))
                                    {
                                        camStage.SetFromCamTargetPointInstant(table, instant);
                                    }
                                    else
                                    {
                                        camStage.SetFromCamTargetPointDataWithUpdate(table);
                                    }

                                    if(instant == false)
                                    {
                                        camStage.ShiftWeightToCinematicCam(true, table.ChangeDuration);
                                    }
                                }
                                else
                                {
                                    // In any other camera mode, an instant move jumps straight to
                                    // the target point.
                                    if(instant == true)
                                    {
                                        camStage.SetFromCamTargetPointInstant(table, false);
                                    }
                                    else
                                    {
                                        // Once cinematic, a second target point in ObjectParam2
                                        // makes the camera travel from the first to the second
                                        // over the second point's ChangeDuration.
                                        CamTargetPoint newTable = null;
                                        if(eventTriggerItem.ObjectParam2 != null)
                                        {
                                            newTable = eventTriggerItem.ObjectParam2.GetComponent<CamTargetPoint>();
                                        }

                                        if(newTable)
                                        {
                                            camStage.TransitionBetweenCamTargets(table, newTable, newTable.ChangeDuration, EaseType.EaseInOutSine);
                                        }
                                        else
                                        {
                                            camStage.SetFromCamTargetPointDataWithUpdate(table);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A plain Camera also works as a target. Its position, rotation
                                // and field of view are copied into a CamTargetPointData with
                                // FloatTime as its change duration, and then the same branches as
                                // above follow.
                                Camera cam = eventTriggerItem.ObjectParam1.GetComponent<Camera>();
                                if (cam)
                                {
                                    CamTargetPointData camData = new CamTargetPointData(cam.transform.position, 0, cam.transform.rotation, cam.fieldOfView, eventTriggerItem.FloatTime);
                                    hasTarget = true;
                                    bool instant = eventTriggerItem.BoolParam;
                                    if (camStage.CameraMode == CameraMode.FollowingPlayer)
                                    {
                                        if (Mathf.Approximately(camStage.CameraWeight, 0))
                                        {
                                            camStage.SetFromCamTargetPointInstant(camData, instant);
                                        }
                                        else
                                        {
                                            camStage.SetFromCamTargetPointDataWithUpdate(camData);
                                        }

                                        if (instant == false)
                                        {
                                            camStage.ShiftWeightToCinematicCam(true, camData.ChangeDuration);
                                        }
                                    }
                                    else
                                    {
                                        if (instant == true)
                                        {
                                            camStage.SetFromCamTargetPointInstant(camData, false);
                                        }
                                        else
                                        {
                                            // For Camera targets, the second camera comes from
                                            // ObjectParam2, and the transition lasts FloatTime
                                            // instead of a per-point duration.
                                            CamTargetPointData newCamData = new CamTargetPointData();
                                            bool hasNextTarget = false;
                                            if (eventTriggerItem.ObjectParam2 != null)
                                            {
                                                Camera newCam = eventTriggerItem.ObjectParam2.GetComponent<Camera>();
                                                newCamData = new CamTargetPointData(newCam.transform.position, 0, newCam.transform.rotation, newCam.fieldOfView, eventTriggerItem.FloatTime);
                                                hasNextTarget = true;
                                            }

                                            if (hasNextTarget)
                                            {
                                                camStage.TransitionBetweenCamTargets(camData, newCamData, eventTriggerItem.FloatTime, EaseType.EaseInOutSine);
                                            }
                                            else
                                            {
                                                camStage.SetFromCamTargetPointDataWithUpdate(camData);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Reached when ObjectParam1 is empty or carries neither a CamTargetPoint
                        // nor a Camera; ShiftWeightToCinematicCam is then called with false over
                        // FloatTime.
                        if(hasTarget == false)
                        {
                            camStage.ShiftWeightToCinematicCam(false, eventTriggerItem.FloatTime);
                        }
                        break;
                    case EventTriggerInstruction.AutoMoveToNextNode:
                        // FloatTime is passed through to the stage's AutoMoveToNextNode.
                        runnerStage.AutoMoveToNextNode(eventTriggerItem.FloatTime);
                        break;
                    case EventTriggerInstruction.ChangeMood:
                        if(eventTriggerItem.ObjectParam1 != null)
                        {
                            // With two moods, the blend runs from ObjectParam1's mood to
                            // ObjectParam2's. With one, it runs from the current mood to
                            // ObjectParam1's. Both use FloatTime and an ease-in-out sine curve.
                            if(eventTriggerItem.ObjectParam2 != null)
                            {
                                runnerStage.MoodManager.ChangeMoodTimed(eventTriggerItem.ObjectParam1.GetComponent<Mood>(),
                                        eventTriggerItem.ObjectParam2.GetComponent<Mood>(), 
                                        eventTriggerItem.FloatTime, EaseType.EaseInOutSine);
                            }
                            else
                            {
                                runnerStage.MoodManager.ChangeMoodTimed(runnerStage.MoodManager.MoodCurrent, 
                                    eventTriggerItem.ObjectParam1.GetComponent<Mood>(),
                                        eventTriggerItem.FloatTime, EaseType.EaseInOutSine);
                            }
                        }
                        break;
                    case EventTriggerInstruction.SaveSelf:
                        #region Soft
                        // Records this trigger's Id in the list chosen by SaveType, which Trigger
                        // checks on later calls; with SaveType None nothing is stored. Where
                        // SaveSelf sits in EventList decides which instructions must run before
                        // the trigger counts as done.
                        if (SaveType == EventNodeSaveType.SoftSave)
                        {
                            runnerStage.CurrentGameData.ActivatedEventListSoft.Add(Id);
                        }
                        #endregion
                        #region Hard
                        else if(SaveType == EventNodeSaveType.HardSave)
                        {
                            runnerStage.CurrentGameData.ActivatedEventListHard.Add(Id);
                        }
                        #endregion
                        break;
                    case EventTriggerInstruction.PlayEndOfStageRiff:
                        // IntQuantity is passed to PlayEndOfStageMusic.
                        runnerStage.SoundPlayer.MusicController.PlayEndOfStageMusic(eventTriggerItem.IntQuantity);
                        break;
                }
            }
        }

        // Runs after every item, including all waits, has been processed; nothing is called if no
        // callback was assigned.
        if(FinishedFunction != null)
        {
            FinishedFunction();
        }
    }
    #endregion
}
