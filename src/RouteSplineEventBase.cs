/*
 * Base for events on route points: CalculatePath stamps Node, and Trigger does nothing unless
 * overridden.
 */
using UnityEngine;

public class RouteSplineEventBase : MonoBehaviour
{
    public int Node;
    public float Distance;
    public EventNodeSaveType SaveType;
    public string Id;
    public bool IsActive = true;
    public RouteSplineEventNode AlreadyTriggeredEvent;

    public virtual void Trigger(RunnerStage runnerStage) { }
}
