/*
 * Serializable struct for one door part: its transform plus closed and open local Euler rotations,
 * set directly or blended by a 0-to-1 progress value.
 */
using UnityEngine;

[System.Serializable]
public struct DoorElement
{
    public Transform DoorTrans;
    public Vector3 ClosedRotation;
    public Vector3 OpenRotation;

    public void SetOpen()
    {
        this.DoorTrans.transform.localEulerAngles = this.OpenRotation;
    }

    public void SetClosed()
    {
        this.DoorTrans.transform.localEulerAngles = this.ClosedRotation;
    }

    public void SetOpenValue(float progress)
    {
        // Each Euler component is lerped separately. Closed (0,0,0) and open (0,90,0) at progress
        // 0.5 give (0,45,0). The path follows the numeric angle values, not the shortest turn.
        Vector3 rot = Vector3.Lerp(this.ClosedRotation, this.OpenRotation, progress);

        this.DoorTrans.transform.localEulerAngles = rot;
    }
}
