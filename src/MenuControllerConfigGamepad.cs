/*
 * Specialises the remapping menu for joysticks. It uses one input mapper and a fixed list of
 * actions. When the waiting panel opens, it listens to replace the selected row's current binding.
 * Conflicts are resolved against the ignore list and conflict groups from the base class. While
 * the menu is open, it leaves if a different joystick becomes the last active one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;

public class MenuControllerConfigGamepad : MenuControllerConfigBase
{
    #region Variables

    private InputMapper InputMapperGamepad;

    #endregion

    #region Methods

    protected override void SetupIgnoreList()
    {
        KeyIgnoreList = new List<int>();
        KeyIgnoreList.AddMultiple(new int[]
        {
            0, 1, 9
        });
    }

    protected override void SetupInputMappers()
    {
        InputMapperGamepad = new InputMapper();
        ConfigureInputMapper(InputMapperGamepad);
    }

    protected override List<InputAction> GetActionListOrder()
    {
        List<InputAction> actionList = new List<InputAction>();
        // Fixed row order. In this menu the base class lists only the Button actions from this
        // set, because axis actions are skipped when IsGamepadMenu is true.
        actionList.AddMultiple(new[] 
        {ReInput.mapping.Actions[2], ReInput.mapping.Actions[3], 
            ReInput.mapping.Actions[4], ReInput.mapping.Actions[5],
            ReInput.mapping.Actions[10], ReInput.mapping.Actions[6],
            ReInput.mapping.Actions[7], ReInput.mapping.Actions[8]
        });
        return actionList;
    }

    protected override void WaitingForInputPanelOpened()
    {
        ControllerMap controllerMap = ControllerMap;

        // actionElementMapToReplace comes from the id UpdateUI stored for this row. If no binding
        // was found, that id is still -1.
        InputMapperGamepad.Start(new InputMapper.Context()
        {
            actionId = ChosenRowForInputListen.Action.id,
            controllerMap = controllerMap,
            actionRange = ChosenRowForInputListen.AxisRange,
            actionElementMapToReplace =
                controllerMap.GetElementMap(ChosenRowForInputListen.ActionElementMapId)
        });

        // The countdown starts together with listening, so the two share the TimeOut window.
        StartCoroutine(RoutineInputCountDown());
    }

    protected override Controller GetController()
    {
        Controller controller = InputManager.GetActiveController(ControllerType.Joystick, true);
        return controller;
    }

    protected override void CreateUnselectableOptions()
    {
        Controller controller = GetController();

        // The movement row has no action and is not in RowList, so it is labelled once here and
        // never refreshed.
        Row newRow = CreateUIRow(null, AxisRange.Full, "MOVEMENT", false);

        TMP_SpriteAsset inputIconSprite;
        string textString = InputManager.GetStrForInput("Left Stick", controller, out inputIconSprite);
        // Both lookups write to the same out variable, so the sprite asset from the D-Pad lookup
        // is the one applied. The row is shown only if both labels resolve.
        string textString2 = InputManager.GetStrForInput("D-Pad", controller, out inputIconSprite);
        if (textString != null && textString2 != null)
        {
            newRow.Text.IsVisible = true;
            newRow.Text.TextMesh.text = textString + " / " + textString2;
            newRow.Text.TextMesh.spriteAsset = inputIconSprite;
        }

        // The base then adds action 9 below the movement row. Actions 7 and 8 are skipped because
        // this is the gamepad menu.
        base.CreateUnselectableOptions();
    }

    protected override void OnInputMapped(InputMapper.InputMappedEventData data)
    {
        // The mapper is stopped before the shared handling refreshes labels and restores control.
        InputMapperGamepad.Stop();
        base.OnInputMapped(data);
    }

    protected override void OnConflictFound(InputMapper.ConflictFoundEventData data)
    {
        Debug.Log("conflict");
        Debug.Log("inpending assignment:  Action:  " + data.assignment.action.descriptiveName);
        // Copy of the element map being assigned over, taken before any response is sent.
        ActionElementMap conflictingMainAction = data.assignment.elementMap != null
            ? new ActionElementMap(data.assignment.elementMap) : null;

        bool replace = true;
        Pole conflictAxisContribution = Pole.Positive;
        // Any conflict with an ignored action blocks the whole remap. conflictAxisContribution
        // ends as the last conflict's contribution and is reused for every rebind below.
        foreach (ElementAssignmentConflictInfo conflictInfo in data.conflicts)
        {
            if (KeyIgnoreList.Contains(conflictInfo.actionId))
            {
                replace = false;
            }
            conflictAxisContribution = conflictInfo.elementMap.axisContribution;
        }
        if (replace)
        {
            List<int> sameGroupList = null;
            // An assigned action not in group 1 is treated as group 2, even if it is in neither
            // list.
            if (ConflictGroup1.Contains(data.assignment.action.id))
            {
                sameGroupList = ConflictGroup1;
                Debug.Log("is part of conflict group 1");
            }
            else
            {
                sameGroupList = ConflictGroup2;
            }
            data.responseCallback(InputMapper.ConflictResponse.Replace);
            foreach (ElementAssignmentConflictInfo conflictInfo in data.conflicts)
            {
                ActionElementMap conflictReplacement = conflictingMainAction;
                // Same group: the conflicting action is rebound from the copy taken before the
                // Replace response. Different group: it uses the assignment's element map, or
                // falls back to its own element map when the assignment has none. A null choice,
                // such as a same-group conflict when the assigned action had no previous binding,
                // skips the rebind.
                if (sameGroupList.Contains(conflictInfo.actionId))
                {
                    Debug.Log("in same group so swap");
                }
                else
                {
                    Debug.Log("in different group so reassign");
                    conflictReplacement = data.assignment.elementMap;
                    if (conflictReplacement == null) { conflictReplacement = conflictInfo.elementMap; }
                }

                if (conflictReplacement == null) { continue; }
                Debug.Log("conflict id: " + conflictInfo.action.name + "  replacement element : " + conflictReplacement.elementIdentifierName);
                conflictInfo.controllerMap.ReplaceOrCreateElementMap(ElementAssignment.CompleteAssignment(
                    ElementAssignmentType.Button, conflictReplacement.elementIdentifierId, 
                    conflictReplacement.axisRange, conflictReplacement.keyCode, 
                    conflictReplacement.modifierKeyFlags, conflictInfo.actionId, 
                    conflictAxisContribution, false));
            }
            ReturnFromConflict();
        }
        else
        {
            // An ignored action is involved, so the conflict is ignored and the mapping is
            // cancelled.
            data.responseCallback(InputMapper.ConflictResponse.Ignore);
            data.responseCallback(InputMapper.ConflictResponse.Cancel);
        }
    }

    protected override string GetInputStrForRow(Row row)
    {
        string inputIconString = null;
        IEnumerable<ActionElementMap> maps = ControllerMap.ElementMapsWithAction(row.Action.id);
        // When several maps bind the action, the last one enumerated sets both the label and the
        // stored map id. Callers must have checked ControllerMap for null, as UpdateUI does.
        foreach (ActionElementMap elementMap in maps)
        {
            inputIconString = elementMap.elementIdentifierName;
            row.ActionElementMapId = elementMap.id;
        }

        return inputIconString;
    }

    protected override IEnumerator RoutineUpdateControllerDetection()
    {
        // Watches the joystick in use when the menu opened: the last active joystick if there is
        // one, otherwise the first joystick. If a joystick with a different device GUID becomes
        // last active, the menu leaves through BackButtonPressed, which also saves.
        Controller connectedController = RewiredPlayer.controllers.Joysticks[0];
        Controller activeController = RewiredPlayer.controllers.GetLastActiveController(ControllerType.Joystick);

        if (activeController != null) { connectedController = activeController; }

        System.Guid controllerGuid = connectedController.deviceInstanceGuid;

        while (IsActive)
        {
            activeController = RewiredPlayer.controllers.GetLastActiveController(ControllerType.Joystick);
            if (activeController != null && activeController.deviceInstanceGuid != controllerGuid)
            {
                BackButtonPressed();
            }

            yield return null;
        }
    }

    #endregion
}
