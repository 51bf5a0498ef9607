/*
 * Bundles an object, a time value and a callback to run when finished, all set together by its
 * constructor.
 */
using UnityEngine;

public struct CutsceneMessage
{
    public GameObject OtherObject;
    public float Time;
    public Function FinishFunction;

    public CutsceneMessage(GameObject otherObj, float time, Function finishFunction)
    {
        OtherObject = otherObj;
        Time = time;
        FinishFunction = finishFunction;
    }
}
