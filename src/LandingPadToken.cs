/*
 * Holds the editor-placed data for one checkpoint and links it to the spawned LandingPad.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandingPadToken : EntityToken
{
    public int Id;
    public Mood Mood;
    public LandingPadMusicType MusicType;
    public MusicData Music;
    public string Descriptor;
    public bool StopRouteMovement;

    public LandingPad LandingPad { get; set; }

    public bool LandingBlocked { get; set; }
    public bool IsCurrentCheckpoint { get; set; }

    public float EditorSetToDistanceAdjustment;

    public List<GameObject> DisableObjList;

    public bool IsOnYAxis = false;

    public enum ReturnToActionSpeedType { Off, Standard, SlightlyFaster }

    public ReturnToActionSpeedType ReturnToActionSpeed;
    public float ReturnToActionDistance = 0f;
    public const float ReturnToNormalDistance_Standard = 5f;
    public const float ReturnToNormalDistance_SlightlyFaster = 7f;

    public enum LandingPadMusicType { UseAreaMusic, Custom, Off }

    /// <summary>
    /// Disables the listed objects, skipping null entries.
    /// </summary>
    public void StartOnLandingPad()
    {
        if (DisableObjList != null && DisableObjList.Count > 0)
        {
            foreach (GameObject go in DisableObjList)
            {
                if (go != null) go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Pads flagged IsOnYAxis report 2 units further along the route, so 100 becomes 102.
    /// </summary>
    public float GetDistanceAlongRoute
    {
        get {
            if (IsOnYAxis) return DistanceAlongRoute + 2f;
            return DistanceAlongRoute;
        }
    }

    /// <summary>
    /// When the token is removed from the route, any spawned pad object is destroyed with it.
    /// </summary>
    public override void ChangedRouteRemoval()
    {
        if (LandingPad) GameObject.Destroy(LandingPad.gameObject);
    }

}
