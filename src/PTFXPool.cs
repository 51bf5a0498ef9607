/*
 * Lends out pooled particle effects from an available list and records them in an in-use list
 * until ReturnPTFX moves them back. Initiate always starts both lists afresh. ResetForStartOfStage
 * empties the lists without destroying anything, while Remove also destroys the holder object, and
 * both act only while the pool is active.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PTFXPool {
	
    public GameObject PTFXObj;
    public int PTFXTotal;
    
    // properties
    public List<PooledPTFX> AvailableList { get; set; }
    List<PooledPTFX> InUseList { get; set; }
    GameObject Holder { get; set; }

	public bool IsActive { get; set; }

    public void Initiate(GameObject holder)
    {
		IsActive = true;
		Holder = holder;
		AvailableList = new List<PooledPTFX>();
		InUseList = new List<PooledPTFX>();
    }

	public void ReturnPTFX(PooledPTFX ptfx) 
    {
        AvailableList.Add(ptfx);
        InUseList.Remove(ptfx);
    }

	public PooledPTFX PullPTFX() 
	{
        if (AvailableList.Count > 0) {
            PooledPTFX ptfx = AvailableList[0];
            AvailableList.RemoveAt(0);
            InUseList.Add(ptfx);
            return ptfx;
        }
		return null;
	}

	/// <summary>
	/// Covers both lists, so effects that are lent out get the new scale as well.
	/// </summary>
	public void SetScale(float scale) {
		Vector3 localScale = new Vector3(scale, scale, scale);
		foreach (PooledPTFX ptfx in AvailableList) {
			ptfx.transform.localScale = localScale;
		}
		foreach (PooledPTFX ptfx in InUseList) {
			ptfx.transform.localScale = localScale;
		}
	}

	public void ResetForStartOfStage() {
		if (IsActive) {
			IsActive = false;
			AvailableList.Clear();
			InUseList.Clear();
		}
	}

	public void Remove() {
		if (IsActive) {
			IsActive = false;
			AvailableList.Clear();
			InUseList.Clear();
			GameObject.Destroy(Holder);
		}
	}
}
