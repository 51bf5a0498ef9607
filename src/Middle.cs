using System;
using UnityEngine;

/// <summary>
/// Pause shows no box, while the other two differ in whether the player can dismiss the box early.
/// </summary>
public enum TextEventInstruction { Pause, TimedTextBox, SkippableTextBox }

[System.Serializable]
//What to read in and use to generate a text event in text event manager script
public struct TextEventItem
{
    /// <summary>
    /// Speaker, anchor and text matter only for the text box instructions.
    /// </summary>
    public TextEventInstruction Instruction;

    public SpeakerType Speaker;
    public TextAnchor TextAnchor;

    /// <summary>
    /// FloatTime is meant to be read with the Custom time type.
    /// </summary>
    public TextTimeType TimeType;
    public float FloatTime;

    /// <summary>
    /// TextCode is a lookup key, not the displayed text itself.
    /// </summary>
    public string TextCode;
    public bool IsAllCaps;
    public bool UseSpecialCode; //this refers to: CHECK AND INSERT PLAYER SPECIFIC INFO e.g. check weapon in slot and build a string to reflect such //If true, refer to the code from the method TextEventManagerSpecial.CheckCodeAndConstructText
}
