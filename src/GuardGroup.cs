/*
 * Keeps a fixed roster of guard slots that outlives the spawned guards. Coming into view spawns a
 * guard for each living slot at a spaced offset along the group's right axis, and leaving view
 * removes those guards, so killed guards stay gone.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuardData
{
    public Guard Guard;
    public bool IsAlive = true;
    
}

public class GuardGroup : RouteDependant
{
    [SerializeField] private int GuardTotal = 3;
    [SerializeField] private float Width = 5;
    [SerializeField] private GameObject SpawnObj = null;
    
    /// <summary>
    /// Each guard reads these two points as the ends of its patrol.
    /// </summary>
    public Vector3 BoundaryLower;
    public Vector3 BoundaryUpper;
    
    public float GuardSpacing;
    protected override float ViewRadius {get{return Width;}}
    private List<GuardData> GuardList {get;set;}
    
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // Slots are created once, all alive, and their number is fixed by GuardTotal.
        GuardList = new List<GuardData>();
        for(var i = 0; i < GuardTotal; i++)
        {
            GuardList.Add(new GuardData());
        }
    }

    protected override void SetInActiveView(bool inActiveView)
    {
        if(inActiveView)
        {
            for(var i = 0; i < GuardList.Count; i++)
            {
                var current = GuardList[i];
                if(current.IsAlive)
                {
                    current.Guard = RunnerStage.SpawnEnemy(SpawnObj, null, false).GetComponent<Guard>();
                    current.Guard.name = name + " " + SpawnObj.name + " " + i;
                    // The offset comes from slot index, total and spacing. The guard receives its
                    // own slot, so its death clears IsAlive here.
                    var position = Calculations.GetSpacedPosition(i, GuardTotal, GuardSpacing);
                    var worldPos = transform.position + transform.right * position;
                    current.Guard.GroupSetup(this, current, worldPos);
                }
            }
        }
        else
        {
            foreach(var current in GuardList)
            {
                // Only living slots hold a guard that needs removing.
                if(current.IsAlive)
                {
                    current.Guard.RemoveInstantly();
                }
            }
        }
    }
}
