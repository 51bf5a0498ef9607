/*
 * Serializable holder for control bindings: a string-keyed dictionary of gamepad maps plus one
 * keyboard map string and one mouse map string, all set by the constructor.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class ControlsData
{
    public Dictionary<string, string> GamepadMapDictionary;
    public string KeyboardMap;
    public string MouseMap;


    public ControlsData(Dictionary<string, string> gamepadMapDictionary, string keyboardMap, string mouseMap)
    {
        GamepadMapDictionary = gamepadMapDictionary;
        KeyboardMap = keyboardMap;
        MouseMap = mouseMap;
    }
}
