/*
 * Identifies every menu screen, from pause and title to options, tutorials, upgrades and
 * completion screens. Pause is value zero, so unset fields read as the pause menu.
 */
using UnityEngine;

public enum MenuType
{
    Pause,
    Title,
    Options,
    Sound,
    Display,
    LandingPad,
    NewGame,
    Controls,
    ControllerConfigKeyboard,
    ControllerConfigGamepad,
    StageComplete,
    TherionBattleComplete,
    NewWeapon,
    NewModule,
    Debug,
    StartTutorial,
    TurnTutorial,
    ChooseDifficulty,
    ChooseDemoLevel,
    MechUpgrade,
    BloodShatterTutorial,
    SpecialItem,
    BloodMetalTutorial,
    ThanksForPlaying,
    MissionComplete,
    AreYouSure,
    Language,
    Unlock,
    StartNewGamePlus,
    CompletionStats
}
