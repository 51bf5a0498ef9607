/*
 * Renders a single display object into a render texture so that UI images can show it. Each Setup
 * method replaces any previous display with a new instance parented to this object. It then takes
 * the display's light intensity and records its spin axis and starting rotation. UpdateSpinAngle,
 * driven each frame by the manager, turns that axis to an absolute angle. LinkedImages records the
 * UI images using this camera, and the manager checks it to decide when to destroy the camera.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class RenderTextureCam : MonoBehaviour
{
    public RenderTextureSettings RenderTextureCamSettings { get; set; }

    [SerializeField]
    private Camera Cam;

    /// <summary>
    /// Small icons render into this texture instead of the per-type settings texture;
    /// RoutineApplyTexture switches the target.
    /// </summary>
    [SerializeField]
    private RenderTexture SmallIconRenderTexture;

    [SerializeField]
    private Light Light;

    public WeaponDisplay DisplayWeapon { get; set; }

    private Transform SpinAxisTrans { get; set; }
    private Quaternion SpinAxisRotationBase { get; set; }

    /// <summary>
    /// Holds each UI image showing this camera's output. The manager removes destroyed images and
    /// destroys the camera when none remain.
    /// </summary>
    public List<UIImage> LinkedImages { get; set; }

    public void Initiate(RenderTextureType renderTextureType, RenderTextureSettings renderTextureCamSettings, UIImage linkedImage)
    {
        RenderTextureCamSettings = renderTextureCamSettings;
        Cam.targetTexture = renderTextureCamSettings.RenderTexture;
        gameObject.name = "Render Texture Cam " + renderTextureType.ToString();

        LinkedImages = new List<UIImage>();
        AddLinkedImage(linkedImage);
    }

    /// <summary>
    /// Duplicates are ignored, so an image linked twice is counted once.
    /// </summary>
    public void AddLinkedImage(UIImage linkedImage)
    {
        if (!LinkedImages.Contains(linkedImage))
        {
            LinkedImages.Add(linkedImage);
        }
    }

    public void SetupWeapon(GameObject weaponObj, WeaponBaseData weaponBaseData, bool isSmallIcon)
    {
        if (DisplayWeapon != null)
        {
            DisplayWeapon.Remove();
        }

        // The display is parented to this object, so it sits at this camera's spawn position.
        DisplayWeapon = Instantiate(weaponObj, transform).GetComponent<WeaponDisplay>();

        if (isSmallIcon && weaponBaseData != null)
        {
            string extraPath = null;
            string colourName = null;

            // Only these three weapon types set a folder and a name; any other type leaves both
            // null.
            switch (weaponBaseData.BaseWeaponType)
            {
                case BaseWeaponType.Destroyer:
                    extraPath = "Destroyer/";
                    colourName = weaponBaseData.DestroyerType.ToString();
                    break;

                case BaseWeaponType.Melee:
                    extraPath = "Melee/";
                    colourName = weaponBaseData.MeleeType.ToString();
                    break;

                case BaseWeaponType.Auxiliary:
                    extraPath = "Auxiliary/";
                    colourName = weaponBaseData.AuxiliaryType.ToString();
                    break;
            }


            // StartCoroutine runs the routine up to its first yield at once, so the camera is
            // already retargeted to the small-icon texture when this call returns.
            StartCoroutine(RoutineApplyTexture(extraPath, colourName));
        }

        Light.intensity = DisplayWeapon.RenderTextureCamLightIntensity;

        SpinAxisTrans = DisplayWeapon.SetupForRenderTextureCam(Cam, Cam.transform, isSmallIcon);
        // The starting rotation is kept so that UpdateSpinAngle can set an absolute angle from it
        // instead of adding turns frame by frame.
        SpinAxisRotationBase = SpinAxisTrans.transform.rotation;
    }

    public void SetupModule(GameObject moduleItemObj, ModuleBaseData moduleBaseData, bool isSmallIcon)
    {
        if (DisplayWeapon != null)
        {
            DisplayWeapon.Remove();
        }

        DisplayWeapon = Instantiate(moduleItemObj, transform).GetComponent<WeaponDisplay>();

        if (isSmallIcon && moduleBaseData != null)
        {
            string extraPath = "Module/";
            string colourName = moduleBaseData.ModuleType.ToString();
            StartCoroutine(RoutineApplyTexture(extraPath, colourName));
        }

        Light.intensity = DisplayWeapon.RenderTextureCamLightIntensity;

        SpinAxisTrans = DisplayWeapon.SetupForRenderTextureCam(Cam, Cam.transform, isSmallIcon);
        SpinAxisRotationBase = SpinAxisTrans.transform.rotation;
    }

    public void SetupSpecialItem(GameObject specialItemObj)
    {
        if (DisplayWeapon != null)
        {
            DisplayWeapon.Remove();
        }

        DisplayWeapon = Instantiate(specialItemObj, transform).GetComponent<WeaponDisplay>();

        Light.intensity = DisplayWeapon.RenderTextureCamLightIntensity;
        // Special items are always set up as full-size, never as small icons.
        SpinAxisTrans = DisplayWeapon.SetupForRenderTextureCam(Cam, Cam.transform, false);
        SpinAxisRotationBase = SpinAxisTrans.transform.rotation;
    }

    private IEnumerator RoutineApplyTexture(string pathExtra, string fileName)
    {
        Cam.targetTexture = SmallIconRenderTexture;

        yield return new WaitForSeconds(DisplayWeapon.SaveToPNGWaitTime);
    }

    /// <summary>
    /// Resets to the stored base and then turns by -angle about the axis's own up; for example,
    /// angle 90 gives the base turned 90 degrees the other way. Nothing happens before a setup or
    /// when the display has spinning disabled.
    /// </summary>
    public void UpdateSpinAngle(float angle)
    {
        if (SpinAxisTrans != null && DisplayWeapon != null)
        {
            if (DisplayWeapon.RenderTextureCamSpinEnabled)
            {
                SpinAxisTrans.transform.rotation = SpinAxisRotationBase;
                SpinAxisTrans.transform.Rotate(Vector3.up, -angle, Space.Self);
            }
        }
    }
}
