/*
 * Base for flare effects that track a parent transform. It stays disabled until Go places it,
 * records the parent's position and enables it for a subclass Update. Stop only clears IsActive.
 */
using UnityEngine;

public class MuzzleFlare : MonoBehaviour {
    #region Serialized Fields
    /// <summary>
    /// Scale applied to the parent's movement before it is copied. 1 follows fully, and 0 stays put
    /// on that axis.
    /// </summary>
    [SerializeField] protected float FollowMultiplierX = 1f;
    [SerializeField] protected float FollowMultiplierY = 1f;
    #endregion

    protected bool IsFollowingCamera;

    #region Poroperties
    protected bool IsActive {
        get;
        set;
    }

    protected Vector3 ParentRecordedPos {
        get;
        set;
    }

    protected bool IsPooled {
        get;
        set;
    }

    protected RunnerStage RunnerStage {
        get;
        set;
    }

    // Runtime
    protected float Counter {
        get;
        set;
    }

    protected Transform Parent {
        get;
        set;
    }
    #endregion

    #region Public Functions
    void Awake() {
        enabled = false;
    }

    public virtual void InitiatePooled(RunnerStage runnerStage) {
        RunnerStage = runnerStage;
        IsPooled = true;
        enabled = false;
    }

    public virtual void Go(Transform parent, Vector3 pos, Quaternion rot, RunnerStage runnerStage) {
        // Pooled flares reset their fade counter. Non-pooled ones take the stage here, because
        // InitiatePooled never ran.
        if (IsPooled) {
            Counter = 0f;
        }
        else {
            RunnerStage = runnerStage;
        }
        Parent = parent;
        transform.position = pos;
        transform.rotation = rot;
        IsActive = true;
        // Baseline that later parent movement is measured from.
        ParentRecordedPos = parent.transform.position;
        enabled = true;
    }

    public void Stop() {
        IsActive = false;
    }

    public void StartFollowingCamera() {
        IsFollowingCamera = true;
        // Reparenting to the camera plane keeps the flare moving with the camera after its parent
        // is gone.
        transform.SetParent(RunnerStage.CameraPlaneRB.transform);
    }

    public virtual void Remove() {
        Destroy(gameObject);
    }
    #endregion
}
