/*
 * Shows a point-of-interest marker near a hidden secret while it is in the active view, but only
 * when the Locator module is equipped and the secret has not been found. A coroutine runs every
 * frame while both IsActive and IsInActiveView hold. SecretRoomEntered clears IsActive and marks
 * the secret as discovered, which ends the loop and blocks later starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SecretIndicator : RouteDependant
{
    #region Variables
    [SerializeField]
    bool CanAppear = true;
    #endregion

    #region Private Properties
    bool IsActive { get; set; } = false;

    bool SecretDiscovered { get; set; } = false;
    #endregion

    #region Specialist Methods
    public void SecretRoomEntered()
    {
        if(IsActive == true)
        {
            IsActive = false;
            SecretDiscovered = true;
        }
    }

    /// <summary>
    /// Public and parameterless, so it can be called by name, for example through an EventTrigger
    /// SendMessage instruction; a running loop picks up the change on its next frame.
    /// </summary>
    public void ET_CanAppear()
    {
        CanAppear = true;
    }
    #endregion

    #region Overrides
    protected override void SetInActiveView(bool inActiveView)
    {
        base.SetInActiveView(inActiveView);
        if(inActiveView && SecretDiscovered == false && RunnerStage.CurrentGameData.ModuleIsEquipped(ModuleType.Locator))
        {
            IsActive = true;
            StartCoroutine(RoutineUpdate());
        }
    }
    #endregion

    #region Behaviour
    IEnumerator RoutineUpdate()
    {
        PointOfInterest poi = null;
        bool poiActive = false;
        float yDistanceFromCamera = 0;
        // The two limits form a hysteresis band: the marker appears when the camera's vertical
        // distance drops below 7 and disappears only when it rises above 9. Example: at 8 the
        // marker keeps whatever state it had, so small movements near one edge do not make it
        // flicker.
        float camDistanceLimitMin = 7;
        float camDistanceLimitMax = 9;
        int state = 0;
        if(CanAppear == true)
        {
            state = 1;
        }
        while (IsActive == true && IsInActiveView == true)
        {
            switch (state)
            {
                case 0:
                    if(CanAppear == true)
                    {
                        state++;
                    }
                    break;
                case 1:
                    yDistanceFromCamera = Mathf.Abs(RunnerStage.CamStage.MM.Position.y - transform.position.y);
                    if (poiActive == false)
                    {
                        if(yDistanceFromCamera < camDistanceLimitMin)
                        {
                            poi = RunnerStage.ShowPointOfInterest(transform, 0f);
                            poiActive = true;
                        }
                    }
                    else
                    {
                        if(yDistanceFromCamera > camDistanceLimitMax)
                        {
                            poi.Kill();
                            poiActive = false;
                        }
                    }
                    break;
            }

            yield return null;
        }

        // Any marker still showing when the loop ends is killed.
        if(poi != null)
        {
            poi.Kill();
        }
    }
    #endregion
}
