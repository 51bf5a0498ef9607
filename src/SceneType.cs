using UnityEngine;

/// <summary>
/// The scene type picks the transition behaviour, so a scene with the wrong type loads with the
/// wrong delay or overlay handling.
/// </summary>
public enum SceneType //Will define what the screen does when it triggers a transition, and what scenes can be accessed from the file menu
{ 
    Title, //when you leave the title screen the menu overlay will become disconnected from the world and remain destroyed
    Stage, //Will Trigger LoadLevelTransition when loading (and when destroyed), will offer no delay if loading an Other
    Other 
}
