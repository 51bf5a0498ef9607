/*
 * Base class for objects that react when the stage's current area changes. Initiate subscribes
 * ChangeArea to the stage event, and BecameInView fires only when the new area's membership in
 * ConnectedAreas flips IsInView, so subclasses override BecameInView.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaDependant : MonoBehaviour
{
    public List<Area> ConnectedAreas;

    protected RunnerStage RunnerStage { get; set; }
    protected SoundPlayer SoundPlayer
    {
        get { return RunnerStage.SoundPlayer; }
    }

    public bool IsInView { get; set; }

    public virtual void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        RunnerStage.ChangeAreaEvent += ChangeArea;
    }

    /// <summary>
    /// Moving between two connected areas, or between two unconnected ones, raises no call.
    /// </summary>
    private void ChangeArea(Area newArea, bool isInstant)
    {
        if (ConnectedAreas.Contains(newArea))
        {
            if (!IsInView)
            {
                IsInView = true;
                BecameInView(true, isInstant);
            }
        }
        else
        {
            if (IsInView)
            {
                IsInView = false;
                BecameInView(false, isInstant);
            }
        }
    }

    public virtual void BecameInView(bool inView, bool isInstant)
    {

    }
}
