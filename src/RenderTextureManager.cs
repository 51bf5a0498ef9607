/*
 * Creates and tracks cameras that render weapons, modules and special items into render textures
 * for UI images. Initiate maps each RenderTextureType to its inspector settings. NewStage supplies
 * the stage, whose game data picks the prefab, and resets the per-type lookup. Each Setup call
 * gets or creates a camera through CreateRenderTextureCam, then hands it the object to show. Once
 * a full-size camera exists, two coroutines run every frame: one destroys cameras whose linked
 * images are all gone, and the other spins every tracked camera's display.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[System.Serializable]
public struct RenderTextureSettings
{
    public RenderTexture RenderTexture;
    public Material RenderTextureMaterial;

    public RenderTextureSettings(RenderTexture renderTexture, Material renderTextureMaterial)
    {
        RenderTexture = renderTexture;
        RenderTextureMaterial = renderTextureMaterial;
    }
}

public class RenderTextureManager : MonoBehaviour
{
    private Stage Stage { get; set; }
    /// <summary>
    /// Both read through Stage, so they need NewStage to have run first.
    /// </summary>
    private CurrentGameData CurrentGameData { get { return Stage.CurrentGameData; } }
    private UISystem UISystem { get { return Stage.UISystem; } }

    [SerializeField]
    private GameObject RenderTextureCamObj;

    [SerializeField]
    private RenderTextureSettings RenderTextureDestroyer;
    [SerializeField]
    private RenderTextureSettings RenderTextureMelee;
    [SerializeField]
    private RenderTextureSettings RenderTextureAuxiliary;

    [SerializeField]
    private RenderTextureSettings RenderTextureModule1;
    [SerializeField]
    private RenderTextureSettings RenderTextureModule2;
    [SerializeField]
    private RenderTextureSettings RenderTextureModule3;

    [SerializeField]
    private RenderTextureSettings RenderTextureModuleEquipped;

    private bool CamerasExist { get; set; }

    private Dictionary<RenderTextureType, RenderTextureCam> RenderTextureCamDictionary { get; set; }
    private Dictionary<RenderTextureType, RenderTextureSettings> RenderTextureCamSettingDictionary { get; set; }

    private List<RenderTextureCam> RenderTextureCamList { get; set; }

    [SerializeField]
    public GameObject[] SoulEaterPieceObjArray;
    public GameObject PowerUpObj;

    /// <summary>
    /// Spawn slot counter for new cameras; CreateRenderTextureCam wraps it at 50.
    /// </summary>
    private int PosSlot;

    /// <summary>
    /// Must run before NewStage, which clears the list created here. NewStage must then run before
    /// any Setup call, since it creates the lookup and supplies the stage.
    /// </summary>
    public void Initiate()
    {
        RenderTextureCamSettingDictionary = new Dictionary<RenderTextureType, RenderTextureSettings>();
        RenderTextureCamSettingDictionary[RenderTextureType.Destroyer] = RenderTextureDestroyer;
        RenderTextureCamSettingDictionary[RenderTextureType.Melee] = RenderTextureMelee;
        RenderTextureCamSettingDictionary[RenderTextureType.Auxiliary] = RenderTextureAuxiliary;

        RenderTextureCamSettingDictionary[RenderTextureType.Module1] = RenderTextureModule1;
        RenderTextureCamSettingDictionary[RenderTextureType.Module2] = RenderTextureModule2;
        RenderTextureCamSettingDictionary[RenderTextureType.Module3] = RenderTextureModule3;

        RenderTextureCamSettingDictionary[RenderTextureType.ModuleEquipped] = RenderTextureModuleEquipped;
        
        RenderTextureCamList = new List<RenderTextureCam>();
    }

    public void NewStage(Stage stage)
    {
        Stage = stage;

        // A fresh lookup means the first request for each type on this stage creates a new camera.
        RenderTextureCamDictionary = new Dictionary<RenderTextureType, RenderTextureCam>();
        RenderTextureCamList.Clear();
    }

    public RenderTextureCam SetupWeapon(DestroyerType destroyerType, UIImage linkedImage, bool isSmallIcon = false)
    {
        WeaponBaseData baseData = CurrentGameData.DestroyerWeapons[destroyerType].BaseData;
        GameObject weaponObj = GetWeaponObj(baseData);

        RenderTextureCam renderTextureCam = CreateRenderTextureCam(RenderTextureType.Destroyer, linkedImage, isSmallIcon);
        renderTextureCam.SetupWeapon(weaponObj, baseData, isSmallIcon);
        return renderTextureCam;
    }

    public RenderTextureCam SetupWeapon(MeleeType meleeType, UIImage linkedImage, bool isSmallIcon = false)
    {
        WeaponBaseData baseData = CurrentGameData.MeleeWeapons[meleeType].BaseData;
        // Melee uses the rank as an index into ObjArray instead of calling GetWeaponObj; for
        // example, rank 2 picks ObjArray[2].
        GameObject weaponObj = baseData.ObjArray[CurrentGameData.MeleeWeapons[meleeType].Rank];

        RenderTextureCam renderTextureCam = CreateRenderTextureCam(RenderTextureType.Melee, linkedImage, isSmallIcon);
        renderTextureCam.SetupWeapon(weaponObj, baseData, isSmallIcon);
        return renderTextureCam;
    }

    public RenderTextureCam SetupWeapon(AuxiliaryType auxiliaryType, UIImage linkedImage, bool isSmallIcon = false)
    {
        WeaponBaseData baseData = CurrentGameData.AuxiliaryWeapons[auxiliaryType].BaseData;
        GameObject weaponObj = GetWeaponObj(baseData);

        RenderTextureCam renderTextureCam = CreateRenderTextureCam(RenderTextureType.Auxiliary, linkedImage, isSmallIcon);
        renderTextureCam.SetupWeapon(weaponObj, baseData, isSmallIcon);
        return renderTextureCam;
    }

    public RenderTextureCam SetupModule(ModuleData moduleData, int id, UIImage linkedImage, bool isSmallIcon = false)
    {
        // Ids 1, 2 and 3 map to Module2, Module3 and ModuleEquipped; 0 and any other id fall back
        // to Module1.
        RenderTextureType type = RenderTextureType.Module1;
        switch (id)
        {
            case 1:
                type = RenderTextureType.Module2;
                break;
            case 2:
                type = RenderTextureType.Module3;
                break;
            case 3:
                type = RenderTextureType.ModuleEquipped;
                break;
        }

        ModuleBaseData moduleBaseData = moduleData.BaseData;

        RenderTextureCam renderTextureCam = CreateRenderTextureCam(type, linkedImage, isSmallIcon);
        renderTextureCam.SetupModule(moduleBaseData.ModuleItemObj, moduleBaseData, isSmallIcon);
        return renderTextureCam;
    }

    public RenderTextureCam SetupSpecialItem(PooledItemType itemType, int itemID, UIImage linkedImage)
    {
        // Special items share the ModuleEquipped camera slot.
        RenderTextureType type = RenderTextureType.ModuleEquipped;

        RenderTextureCam renderTextureCam = CreateRenderTextureCam(type, linkedImage, false);

        GameObject specialItemObj = null;

        switch (itemType)
        {
            case PooledItemType.PowerUp:
                specialItemObj = PowerUpObj;
                break;

            case PooledItemType.SoulEaterPiece:
                // itemID indexes SoulEaterPieceObjArray directly.
                specialItemObj = SoulEaterPieceObjArray[itemID];
                break;
        }

        renderTextureCam.SetupSpecialItem(specialItemObj);
        return renderTextureCam;
    }

    /// <summary>
    /// Prefers the dedicated display prefab and falls back to the weapon prefab when none is set.
    /// </summary>
    private GameObject GetWeaponObj(WeaponBaseData weaponBaseData)
    {
        if (weaponBaseData.DisplayObj != null)
        {
            return weaponBaseData.DisplayObj;
        }
        else
        {
            return weaponBaseData.WeaponObj;
        }
    }

    private RenderTextureCam CreateRenderTextureCam(RenderTextureType renderTextureType, UIImage linkedImage, bool isSmallIcon)
    {
        // A new camera is made when the type has none, when its camera has been destroyed (a
        // destroyed Unity object compares equal to null), or for every small icon. Otherwise the
        // existing camera is reused and simply gains the image.
        if (!RenderTextureCamDictionary.ContainsKey(renderTextureType) || RenderTextureCamDictionary[renderTextureType] == null || isSmallIcon)
        {
            // Cameras spawn along x at 10000 + slot × 500, so slot 0 is at 10000 and slot 49 at
            // 34500; after 50 cameras the slots are reused.
            RenderTextureCam newCam = Instantiate(RenderTextureCamObj, new Vector3(10000 + (PosSlot * 500), 0, 0), Quaternion.identity).GetComponent<RenderTextureCam>();
            newCam.Initiate(renderTextureType, RenderTextureCamSettingDictionary[renderTextureType], linkedImage);
            // The new camera replaces the type's entry, so a small-icon camera also becomes the
            // one that later full-size requests of that type reuse.
            RenderTextureCamDictionary[renderTextureType] = newCam;
            RenderTextureCamList.Add(newCam);
            PosSlot++;
            if (PosSlot == 50)
            {
                PosSlot = 0;
            }

            // The cleanup and spin coroutines start only while CamerasExist is false, and only for
            // a full-size camera; a small-icon camera created first starts neither.
            if (!CamerasExist && !isSmallIcon)
            {
                CamerasExist = true;
                StartCoroutine(RoutineCheckForCameraExistence());
                StartCoroutine(RoutineUpdateCameras());
            }


            return newCam;
        }
        else
        {
            RenderTextureCamDictionary[renderTextureType].AddLinkedImage(linkedImage);
            return RenderTextureCamDictionary[renderTextureType];
        }
    }

    private IEnumerator RoutineCheckForCameraExistence()
    {
        while (CamerasExist)
        {
            // Iterates a copy because cameras are removed from the list inside the loop.
            foreach (RenderTextureCam renderTextureCam in new List<RenderTextureCam>(RenderTextureCamList))
            {
                List<UIImage> cloned = new List<UIImage>(renderTextureCam.LinkedImages);
                // Walks backwards over a snapshot so that RemoveAt on the live list keeps matching
                // indices; destroyed images compare equal to null.
                for (int i = cloned.Count - 1; i >= 0; i--)
                {
                    if (cloned[i] == null)
                    {
                        renderTextureCam.LinkedImages.RemoveAt(i);
                    }
                }

                // A camera with no remaining images is destroyed along with its display.
                if (renderTextureCam.LinkedImages.Count == 0)
                {
                    RenderTextureCamList.Remove(renderTextureCam);
                    Destroy(renderTextureCam.gameObject);
                }
            }

            // Clearing CamerasExist ends both this loop and RoutineUpdateCameras; the next
            // full-size camera restarts them.
            if (RenderTextureCamList.Count == 0)
            {
                CamerasExist = false;
            }

            yield return null;
        }
    }

    private IEnumerator RoutineUpdateCameras()
    {
        float angle = 0;
        float rotSpeed = 70;

        while (CamerasExist)
        {
            foreach (RenderTextureCam renderTextureCam in RenderTextureCamList)
            {
                renderTextureCam.UpdateSpinAngle(angle);
            }

            // Unscaled time keeps displays spinning while the game is paused. At 70 degrees per
            // second, one turn takes about 5.1 s, and the wrap turns 359 + 2 into 1.
            angle += rotSpeed * Time.unscaledDeltaTime;
            if (angle >= 360)
            {
                angle -= 360;
            }

            yield return null;
        }
    }
}
