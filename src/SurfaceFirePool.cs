/*
 * Hands out surface fires in rotation from an array that ObjectPoolManager fills during Initiate,
 * so the oldest fire is reused in whatever state it is in.
 */
using UnityEngine;

[System.Serializable]
public class SurfaceFirePool {
    
    public GameObject SurfaceFireObj;
    public int SurfaceFireTotal = 15;
    
    // properties
    public SurfaceFire[] SurfaceFireArray { get; set; }
    public GameObject Holder { get; set; }

    ObjectPoolManager ObjectPoolManager { get; set; }

    int FlameCurrent { get; set; }

    public bool IsActive { get; set; }

    public void Initiate(ObjectPoolManager objectPoolManager)
    {
		if (!IsActive) {
            IsActive = true;
			this.ObjectPoolManager = objectPoolManager;
			SurfaceFireArray = objectPoolManager.InitiateSurfaceFirePool(this, SurfaceFireTotal);
		}
    }

	/// <summary>
	/// Only clears the flag, so the next Initiate builds a new array; FlameCurrent keeps its value.
	/// </summary>
	public void ResetForStartOfStage()
	{
		IsActive = false;
	}

    public SurfaceFire PullFire() 
    {
        // A null slot is refilled through ObjectPoolManager, and an inactive fire is put back
        // under Holder. With 15 fires, index 14 is followed by 0.
        SurfaceFire fire = SurfaceFireArray[FlameCurrent];
        if (fire == null) {
            fire = ObjectPoolManager.ReplenishSurfaceFire(this);
            SurfaceFireArray[FlameCurrent] = fire;
        } else if (!fire.gameObject.activeSelf) {
			Debug.Log("pulled inactive fire");
            fire.transform.SetParent(Holder.transform);
        }

        FlameCurrent++;
        if (FlameCurrent == SurfaceFireArray.Length) {
            FlameCurrent = 0;
        }

        return fire;
    }
}
