/*
 * Holds a weapon model's display setup. SetupForItemDisplay reparents the rotation point under a
 * given parent, and SetupForRenderTextureCam builds on that to stage it for a preview camera.
 * Remove cleans up both the rotation point and this object.
 */
using UnityEngine;

public class WeaponDisplay : MonoBehaviour
{
    public Animator Animator;
    public Transform RotationPointTrans;
    public Vector3 RenderTextureCamRotation = new Vector3(0f, 90f, 0f);
    public bool RenderTextureCamSpinEnabled = true;
    public Vector3 RenderTextureCamOffset = new Vector3(0f, 0f, 2f);
    public float RenderTextureCamLightIntensity = 2f;
    public float SaveToPNGWaitTime = 0.5f;

    private bool IsSetupForRenderTexture { get; set; }

    // ------------------------------------------

    public virtual Transform SetupForRenderTextureCam(Camera cam, Transform parentTrans, bool isSmallIcon)
    {
        SetupForItemDisplay(parentTrans, true);

        RotationPointTrans.localPosition = RenderTextureCamOffset;
        IsSetupForRenderTexture = true;

        // Small icons turn off the animator, so the model stops animating.
        if (isSmallIcon && Animator != null)
            Animator.enabled = false;

        // This includes RotationPointTrans itself but skips inactive children, which keep their
        // layer.
        var trans = RotationPointTrans.GetComponentsInChildren<Transform>();
        for (int i = 0; i < trans.Length; i++)
        {
            trans[i].gameObject.layer = Constants.Layers.RenderTexture;
        }

        // Every lightning bolt under the rotation point is pointed at the preview camera.
        foreach (var bolt in RotationPointTrans.GetComponentsInChildren<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScriptBase>())
        {
            bolt.Camera = cam;
        }

        return RotationPointTrans;
    }

    public virtual void SetupForItemDisplay(Transform parentTrans, bool isMenu)
    {
        RotationPointTrans.transform.SetParent(parentTrans.transform);
        RotationPointTrans.transform.localPosition = Vector3.zero;
    }

    public virtual void Remove()
    {
        if (RotationPointTrans != null)
        {
            // After reparenting, the rotation point may no longer sit under this object, so it
            // needs its own Destroy.
            Destroy(RotationPointTrans.gameObject);
        }
        Destroy(gameObject);
    }
}
