/*
 * Base for effects a Mood fades: Initiate stores the stage and its RunnerStage once and starts the
 * element deactivated, and deactivating calls UpdateMoodElement(0) so subclasses drop to zero
 * strength.
 */
using UnityEngine;

public class MoodElement : MonoBehaviour
{

    protected bool IsActive
    {
        get;
        set;
    }

    protected RunnerStage RunnerStage
    {
        get;
        set;
    }

    protected Stage Stage
    {
        get;
        set;
    }

    protected bool AlreadyInitiated
    {
        get;
        set;
    }


    public virtual void Initiate(Stage stage)
    {
        if (!AlreadyInitiated)
        {
            Stage = stage;
            // GetComponent returns null when the stage has no RunnerStage.
            RunnerStage = stage.GetComponent<RunnerStage>();
            Activate(false);
            AlreadyInitiated = true;
        }
    }


    public virtual void UpdateMoodElement(float weight)
    {

    }


    public virtual void Activate(bool com, bool activatedFromMood = true)
    {
        IsActive = com;
        if (!com)
        {
            UpdateMoodElement(0f);
        }
    }

}
