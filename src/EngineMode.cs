using UnityEngine;

/// <summary>
/// Off is 0; its comment marks it as hovering, not as the engine being stopped.
/// </summary>
public enum EngineMode
{
    Off, //hovering
    NormalSpeed,
    HighSpeed,
    Boost,
    Reverse,
    LiftOff, //Customised version of High Speed for use with scene 161 and 162
    EnteringAtmosphere //Mostly like Lift Off but with blue on the Blue Flash
}
