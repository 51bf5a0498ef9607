/*
 * One serializable cutscene step: an instruction plus object, string, lighting set, camera and
 * time fields it may read.
 */
using UnityEngine;

[System.Serializable]
public struct CutsceneItem
{
    public CutsceneInstruction Instruction;
    public GameObject ObjectParam1;
    public GameObject ObjectParam2;
    public string StringParam;
    public CutsceneLightingSet LightingSet;
    public Camera Camera;
    public float FloatTime;
}
