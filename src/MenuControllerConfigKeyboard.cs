using System.Collections;
using System.Collections.Generic;
using Rewired;

/// <summary>
/// Keyboard and mouse rebinding menu. The keyboard and mouse maps are edited together, so one
/// action can be bound on either device.
/// </summary>
public class MenuControllerConfigKeyboard : MenuControllerConfigBase
{
	//const
	private const string category = "Default";
	private const string layout = "Default";
	//var
	private InputMapper InputMapperKeyboard;
	private InputMapper InputMapperMouse;
	/// <summary>
	/// Holds the row's current binding, found on the keyboard or the mouse map, so it can be
	/// deleted when the new input lands on the other device.
	/// </summary>
	private TargetMapping ReplaceTargetMapping;

	protected override bool IsGamepadMenu
	{
		get
		{
			return false; //Menu is Keyboard & Mouse version
		}
	}
	protected override void SetupIgnoreList()
	{
		KeyIgnoreList = new List<int>(); //Rewired: Set up a list to ignore certain actions from re-binding
		// Conflicts with these action ids cancel the rebind instead of swapping, so those actions
		// keep their bindings.
		KeyIgnoreList.AddMultiple(new int[] { 9, 7, 8 });
	}
	protected override void SetupInputMappers()
	{
		InputMapperKeyboard = new InputMapper();
		InputMapperMouse = new InputMapper();

		ConfigureInputMapper(InputMapperKeyboard);
		ConfigureInputMapper(InputMapperMouse);
	}
	protected override List<InputAction> GetActionListOrder()
	{
		List<InputAction> ActionList = new List<InputAction>();

		// Menu order is set here, not by action id; action 10 is placed before action 6, and
		// actions 7 to 9 are not listed.
		ActionList.AddMultiple(new InputAction[] {
			ReInput.mapping.Actions[0],
			ReInput.mapping.Actions[1],
			ReInput.mapping.Actions[2],
			ReInput.mapping.Actions[3],
			ReInput.mapping.Actions[4],
			ReInput.mapping.Actions[5],
			ReInput.mapping.Actions[10],
			ReInput.mapping.Actions[6]
			});

		return ActionList;
	}
	protected override void WaitingForInputPanelOpened()
	{
		// The mouse map must be active while listening, or a mouse button press could not be
		// captured.
		RewiredPlayer.controllers.hasMouse = true;

		ControllerMap ControllerMapKeyboard = RewiredPlayer.controllers.maps.GetMap(ControllerType.Keyboard, 0, category, layout);
		ControllerMap ControllerMapMouse = RewiredPlayer.controllers.maps.GetMap(ControllerType.Mouse, 0, category, layout);

		ControllerMap chosenControllerMap;
		// If neither map holds the row's element map, the target map stays null and no old binding
		// is deleted later.
		if (ControllerMapKeyboard.ContainsElementMap(ChosenRowForInputListen.ActionElementMapId))
		{
			chosenControllerMap = ControllerMapKeyboard;
		}
		else if (ControllerMapMouse.ContainsElementMap(ChosenRowForInputListen.ActionElementMapId))
		{
			chosenControllerMap = ControllerMapMouse;
		}
		else
		{
			chosenControllerMap = null;
		}
		ReplaceTargetMapping.actionElementMapId = ChosenRowForInputListen.ActionElementMapId;
		ReplaceTargetMapping.controllerMap = chosenControllerMap;

		//Rewired: Start listening for input to replace the current controller it is bound to with new input
		InputMapper.Context contextKeyboard = new InputMapper.Context();
		contextKeyboard.actionId = ChosenRowForInputListen.Action.id;
		contextKeyboard.controllerMap = ControllerMapKeyboard;
		contextKeyboard.actionRange = ChosenRowForInputListen.AxisRange;
		contextKeyboard.actionElementMapToReplace = ControllerMapKeyboard.GetElementMap(ChosenRowForInputListen.ActionElementMapId);
		InputMapperKeyboard.Start(contextKeyboard);

		InputMapper.Context contextMouse = new InputMapper.Context();
		contextMouse.actionId = ChosenRowForInputListen.Action.id;
		contextMouse.controllerMap = ControllerMapMouse;
		contextMouse.actionRange = ChosenRowForInputListen.AxisRange;
		contextMouse.actionElementMapToReplace = ControllerMapMouse.GetElementMap(ChosenRowForInputListen.ActionElementMapId);
		InputMapperMouse.Start(contextMouse);

		StartCoroutine(RoutineInputCountDown()); //Rewired: Input countdown
	}
	protected override Controller GetController()
	{
		//Limit key rebinding to just the active controller
		return InputManager.GetActiveController(ControllerType.Keyboard, true);
	}
	protected override void OnInputMapped(InputMapper.InputMappedEventData data)
	{
		//Rewired: Stop listening for input once it has received it
		InputMapperKeyboard.Stop();
		InputMapperMouse.Stop();

		//Delete element for default binding as we've given it a new binding
		if (ReplaceTargetMapping.controllerMap != null && data.actionElementMap.controllerMap != ReplaceTargetMapping.controllerMap)
		{
			ReplaceTargetMapping.controllerMap.DeleteElementMap(ReplaceTargetMapping.actionElementMapId);
		}

		base.OnInputMapped(data);
	}
	protected override void OnConflictFound(InputMapper.ConflictFoundEventData data)
	{
		bool allow = true;
		// One ignored action among the conflicts is enough to refuse the whole assignment.
		foreach (ElementAssignmentConflictInfo c in data.conflicts) //Rewired: Loop through all conflicts and see if any are on the ignore list
		{
			if (KeyIgnoreList.Contains(c.actionId))
			{
				allow = false;
			}
		}

		if (allow == true)
		{
			if (data.assignment.elementMap != null) //assigning with keyboard key
			{
				// Copied before the Replace response so the old element is still known and can be
				// given to the conflicting actions, which makes the clash a swap.
				ActionElementMap restoreActionElementMapKeyboard = new ActionElementMap(data.assignment.elementMap);

				Pole keyboardAxisContribution = Pole.Positive;
				// Only the last conflict's axis contribution is kept and used for every
				// conflicting action.
				foreach (ElementAssignmentConflictInfo keyboardActionConflict in data.conflicts)
				{
					keyboardAxisContribution = keyboardActionConflict.elementMap.axisContribution;
				}

				data.responseCallback(InputMapper.ConflictResponse.Replace);

				foreach (ElementAssignmentConflictInfo kc in data.conflicts)
				{
					kc.controllerMap.ReplaceOrCreateElementMap(
						ElementAssignment.CompleteAssignment(
							ElementAssignmentType.FullAxis,
							restoreActionElementMapKeyboard.elementIdentifierId,
							restoreActionElementMapKeyboard.axisRange,
							restoreActionElementMapKeyboard.keyCode,
							restoreActionElementMapKeyboard.modifierKeyFlags,
							kc.actionId,
							keyboardAxisContribution,
							false
						)
					);
				}

				ReturnFromConflict();
			}
			else //assigning with mouse bind
			{
				ActionElementMap restoreActionElementMapMouse = null;
				ControllerMap replaceControllerMapMouse = null;

				// The other device's map is searched for the assigned action's existing element;
				// if none matches its axis contribution, the restore element stays null.
				if (data.assignment.controllerType == ControllerType.Keyboard)
				{
					replaceControllerMapMouse = RewiredPlayer.controllers.maps.GetMap(ControllerType.Mouse, 0, category, layout);
				}
				else
				{
					replaceControllerMapMouse = RewiredPlayer.controllers.maps.GetMap(ControllerType.Keyboard, 0, category, layout);
				}

				Pole mouseAxisContribution = Pole.Positive;
				foreach (ElementAssignmentConflictInfo mouseActionConflictForCon in data.conflicts)
				{
					mouseAxisContribution = mouseActionConflictForCon.elementMap.axisContribution;
				}

				// With several matches the last one wins.
				foreach (ActionElementMap mouseActionMap in replaceControllerMapMouse.GetElementMapsWithAction(data.assignment.action.id))
				{
					if (mouseActionMap.axisContribution == data.assignment.axisContribution)
					{
						restoreActionElementMapMouse = mouseActionMap;
					}
				}

				data.responseCallback(InputMapper.ConflictResponse.Replace);

				if (restoreActionElementMapMouse != null)
				foreach (ElementAssignmentConflictInfo kc in data.conflicts)
				{
					replaceControllerMapMouse.ReplaceOrCreateElementMap(
						ElementAssignment.CompleteAssignment(
							ElementAssignmentType.FullAxis,
							restoreActionElementMapMouse.elementIdentifierId,
							restoreActionElementMapMouse.axisRange,
							restoreActionElementMapMouse.keyCode,
							restoreActionElementMapMouse.modifierKeyFlags,
							kc.actionId,
							mouseAxisContribution,
							false,
							0
						)
					);
				}

				ReturnFromConflict();
			}
		}
		else //Thing set to ignore - give back control of rebinding to the player
		{
			// Cancel drops this assignment and Ignore returns control to the player.
			data.responseCallback(InputMapper.ConflictResponse.Cancel);
			data.responseCallback(InputMapper.ConflictResponse.Ignore);
		}

		// Stopped again here because the conflict path does not always reach OnInputMapped.
		InputMapperKeyboard.Stop();
		InputMapperMouse.Stop();
	}
	protected override string GetInputStrForRow(Row row)
	{
		ControllerMap keyboardMap = RewiredPlayer.controllers.maps.GetMap(ControllerType.Keyboard, 0, category, layout);
		ControllerMap mouseMap = RewiredPlayer.controllers.maps.GetMap(ControllerType.Mouse, 0, category, layout);
		ControllerMap[] mapForAction = new ControllerMap[] { keyboardMap, mouseMap };
		string nameStr = "";

		// Keyboard is read first, then mouse; at most one name per map is added, so a row bound on
		// both shows both names run together.
		for (int idx = 0; idx < 2; idx++) //Rewired: Move through all action maps and get all string names of all actions bound to row
		{
			foreach (ActionElementMap action in mapForAction[idx].ElementMapsWithAction(row.Action.id))
			{
				if (action.ShowInField(row.AxisRange))
				{
					nameStr += action.elementIdentifierName;
					// The last map with a match decides which element the row will replace on its
					// next rebind.
					row.ActionElementMapId = action.id; //Rewired: This is used when switching between controller input
					break;
				}
			}
		}
		return nameStr;
	}
	protected override IEnumerator RoutineUpdateControllerDetection() //Rewired code - search the controller for device changes
	{
		// Leaves the menu when the keyboard disconnects, checked each frame while the menu is
		// active.
		while (RewiredPlayer.controllers.Keyboard.isConnected == true && IsActive)
		{
			yield return null; //Each frame
		}
		if (IsActive) //If menu is active - if user went back to options then don't swap back as its not in use
		{
			BackButtonPressed();
		}
	}

	private struct TargetMapping
	{
		public ControllerMap controllerMap;
		public int actionElementMapId;
	}
}
