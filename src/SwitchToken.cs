/*
 * Serializable state for a switch: its on and off flags and the triggers to fire, plus methods
 * that forward to the Switch bound by InitiateSwitch. That property is null until binding.
 */
using UnityEngine;
using TMPro;

[System.Serializable]
public class SwitchToken : EntityToken
{
    public EventTrigger OnTrigger;
    public EventTrigger OffTrigger;
    public bool IsOn;
    public bool CanSwitchOff;
    public Switch Switch
    {
        get;
        set;
    }
    public void SwitchOn()
    {
        Switch.SetSwitch(true);
    }
    public void SwitchOff()
    {
        Switch.SetSwitch(false);
    }
    public override void ChangedRouteRemoval()
    {
        Switch.RemoveInstantly();
    }
}
