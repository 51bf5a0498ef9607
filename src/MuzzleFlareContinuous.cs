using UnityEngine;

public class MuzzleFlareContinuous : MuzzleFlare {
    #region Serialized Fields
    [SerializeField] private FlickeringLight FlickeringLight;
    #endregion

    #region Definitions
    private const float FadeOutDuration = 1.25f;
    #endregion

    #region Properties
    private bool IsActiveFollow {
        get;
        set;
    }
    #endregion

    #region Public Functions
    public override void Go(Transform parent, Vector3 pos, Quaternion rot, RunnerStage runnerStage) {
        if (!IsPooled) {
            FlickeringLight.Initiate();
        }
        
        IsActiveFollow = true;

        base.Go(parent, pos, rot, runnerStage);

        FlickeringLight.FadeInLight(0.05f);
    }

    // Works like a pooled PTFX, this is so the MuzzleFlare can smoothly stop emitting light and spawn particles, continue spawning before they're removed
    private void Update() {
        if (Stage.CanUpdate) {
            if (Parent != null) {
                Vector3 relativeMove = Parent.transform.position - ParentRecordedPos;
                relativeMove.x *= FollowMultiplierX;
                // Z uses the X multiplier too, so both horizontal axes follow by the same factor.
                relativeMove.z *= FollowMultiplierX;
                relativeMove.y *= FollowMultiplierY;
                transform.position += relativeMove;

                ParentRecordedPos = Parent.transform.position;

                transform.rotation = Parent.transform.rotation;
            } else if (!IsFollowingCamera) {
                StartFollowingCamera();
            }

            // The first frame after Stop only starts the light fade-out; the counter starts on
            // later frames.
            if (IsActiveFollow && !IsActive) {
                IsActiveFollow = false;
                FlickeringLight.FadeOutLight(0.2f);
                return;
            }
            
            if (!IsActive) Counter += Time.deltaTime;

            // Counter is reset only in Go on pooled flares; non-pooled flares are destroyed
            // instead, so they never reuse it.
            if (Counter >= FadeOutDuration) {
                if (!IsPooled) {
                    Destroy(gameObject);
                } else {
                    enabled = false;
                }
            }

        }
    }
    #endregion
}
