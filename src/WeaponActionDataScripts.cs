using UnityEngine;

/// <summary>
/// Callback that receives the weapon data for an action.
/// </summary>
public delegate void WeaponDataFunction(WeaponData weaponData);

/// <summary>
/// Off is the default value, and the InProgress variants differ only in which new actions may
/// buffer or interrupt the current one.
/// </summary>
public enum WeaponActionState
{ 
    Off,
    InProgress, //when it first start, this will overwrite the state none
    InProgressAnyActionCanBeBuffered, //this is the same as In progress, but will allow any new action to start like none and overwrite itself.
    InProgressCanBufferOnlySelf, //this is to allow the player to chain the same action effectively performing multiple same actions together
    InProgressCanBeInterrupted_OnlyByOtherAction, //this will allow only a different action to interrupt this one, if the same action is tried again, it will do nothing and simply keep going
    InProgressCanBeInterrupted_AnyAction //this should be applied with shooting where you want to just shoot at any time
}

/// <summary>
/// The Timed and AnimationTrigger modes open buffering after a delay or on an animation event,
/// while the others decide it up front.
/// </summary>
public enum WeaponActionBufferMode { NeverAllowOtherActionsToBuffer, AlwaysAllowOtherActionsToBuffer, Timed_AnyAction, Timed_OtherActions, AnimationTrigger}

/// <summary>
/// Timed and AnimationTrigger make an action interruptible only after a delay or an animation
/// event.
/// </summary>
public enum WeaponActionInterruptMode { CannotBeInterrupted, AlwaysInterruptable, Timed, AnimationTrigger }

public enum WeaponActionCooldownMode { None, Timed, AnimationTrigger } //which mode to reset the instance state back to to off? None means it is not used at all, timed means it goes back to off after a set amount of time, animation trigger means it waits for the animation to export the event that it is done.
