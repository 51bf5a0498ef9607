/*
 * Stage that, one second after Awake, goes through every destroyer, melee and auxiliary weapon key
 * and every module in CurrentGameData, setting up a render-texture camera for each, printing the
 * item, waiting and then destroying that camera.
 */
using System.Collections;
using UnityEngine;

public class IconRenderTextureMachine : Stage
{

    protected override void Awake()
    {
        base.Awake();
        StartCoroutine(RoutineRenderAll());
    }


    private IEnumerator RoutineRenderAll()
    {
        yield return new WaitForSeconds(1f);

        // One WaitForSeconds instance serves every pause; each camera lives through its 0.7-second
        // pause and is destroyed before the next is set up, so only one exists at a time and the
        // whole pass takes 0.7 seconds per item.
        YieldInstruction yieldInterval = new WaitForSeconds(0.7f);

        foreach (DestroyerType destroyerType in CurrentGameData.DestroyerWeapons.Keys)
        {
            RenderTextureCam renderCam = UISystem.RenderTextureManager.SetupWeapon(destroyerType, null, true);
            print(destroyerType);
            yield return yieldInterval;
            Destroy(renderCam.gameObject);
        }
        foreach (MeleeType meleeType in CurrentGameData.MeleeWeapons.Keys)
        {
            RenderTextureCam renderCam = UISystem.RenderTextureManager.SetupWeapon(meleeType, null, true);
            print(meleeType);
            yield return yieldInterval;
            Destroy(renderCam.gameObject);
        }
        foreach (AuxiliaryType auxiliaryType in CurrentGameData.AuxiliaryWeapons.Keys)
        {
            RenderTextureCam renderCam = UISystem.RenderTextureManager.SetupWeapon(auxiliaryType, null, true);
            print(auxiliaryType);
            yield return yieldInterval;
            Destroy(renderCam.gameObject);
        }
        foreach (ModuleData moduleData in CurrentGameData.Modules.Values)
        {
            RenderTextureCam renderCam = UISystem.RenderTextureManager.SetupModule(moduleData, 0, null, true);
            print(moduleData);
            yield return yieldInterval;
            Destroy(renderCam.gameObject);
        }
    }
}
