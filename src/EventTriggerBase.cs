/*
 * Base for stage event triggers: it holds the fired flag, the IsCompletelyFinished flag and the
 * finish callback, and its Trigger just returns true.
 */
using UnityEngine;

public class EventTriggerBase : MonoBehaviour
{
    #region Properties
    protected bool AlreadyTriggered { get; set; } = false;

    public bool IsCompletelyFinished { get; set; } = false;

    public Function FinishedFunction { get; set; } = null;
    #endregion

    #region Behaviour
    public virtual bool Trigger(Stage stage)
    {
        return true;
    }
    #endregion
}
