/*
 * Entity token for the player; its Hide override is empty, so Hide calls do nothing.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering;

public class PlayerToken : EntityToken {
    private float DistanceAlongRouteFollow;

    public override void Hide() {}
}
