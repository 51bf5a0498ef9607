/*
 * One serializable trigger step: an instruction plus generic string, object, float, int and bool
 * fields it may read.
 */
using UnityEngine;

[System.Serializable]
public struct EventTriggerItem
{
    public EventTriggerInstruction Instruction;
    public string StringParam;
    public GameObject ObjectParam1;
    public GameObject ObjectParam2;
    public float FloatMagnitude;
    public float FloatTime;
    public int IntQuantity;
    public bool Disable;
    public bool BoolParam;
}
