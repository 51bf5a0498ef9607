/*
 * Wraps one screen target marker as a slot that moves between its parent module's free and
 * occupied lists. Appear claims the slot and adds its energy to the parent's PotentialEnergy. Hide
 * reverses each step, so the total matches the active slots as long as every Appear is paired with
 * one Hide.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetData
{

    public HitCollider HitCollider;
    public TargetMarker Marker;
    public TargetingSystemModule Parent;
    private RunnerStage RunnerStage;

    public int EnergyUsed { get; set; }

    public bool IsActive { get; set; }

    public TargetData (RunnerStage runnerStage, TargetingSystemModule parent, TargetMarker marker)
    {
        RunnerStage = runnerStage;
        Parent = parent;
        Marker = marker;
    }

    public void Appear (HitCollider hitCollider, int energyUsed)
    {
        HitCollider = hitCollider;
        Marker.Appear ();
        Parent.TargetDataOccupiedList.Add (this);
        Parent.TargetDataFreeList.Remove (this);
        EnergyUsed = energyUsed;
        Parent.PotentialEnergy += EnergyUsed;
        IsActive = true;
    }

    public void Hide ()
    {
        HitCollider = null;
        Marker.Hide ();
        Parent.TargetDataOccupiedList.Remove (this);
        Parent.TargetDataFreeList.Add (this);
        Parent.PotentialEnergy -= EnergyUsed;
        IsActive = false;
    }

}
