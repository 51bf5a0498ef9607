/*
 * Dissolves a set of meshes away, or reforms them, by swapping a dissolve material into each
 * mesh's slot and animating its _DissolveAmount between 0 and 1. Dissolve sets up the materials
 * and starts one of two coroutines. The dissolve path hides MeshFX at the end; the reform path
 * shows it first and calls MeshFX.RestoreMaterials at the end. An optional finishFunction runs
 * once the animation completes.
 */
using System.Collections;
using UnityEngine;

public class MeshDissolver : MonoBehaviour
{
    [SerializeField]
    private MeshFX MeshFX;

    [SerializeField]
    public Material DissolveMaterial;

    private const float DissolveMax = 1;

    private Material DissolveMaterialPrivate { get; set; }

    // Note that the materal contained within the mesh data remain in place so to restore the default material, just restore the basic setup

    public void Dissolve(bool dissolve, float duration, Function finishFunction = null)
    {
        // A new copy of DissolveMaterial is made on every call, so the asset itself isn't written
        // to here.
        DissolveMaterialPrivate = Instantiate(DissolveMaterial);

        foreach (var meshData in MeshFX.MeshList)
        {
            // The dissolve material replaces the slot given by MaterialID, and the amount is
            // written to that same slot.
            var materials = meshData.Renderer.materials;
            materials[meshData.MaterialID] = DissolveMaterialPrivate;
            // Renderer.materials returns a copy of the array, so it has to be assigned back for
            // the swap to take effect.
            meshData.Renderer.materials = materials;

            if (dissolve)
            {
                meshData.Renderer.materials[meshData.MaterialID].SetFloat("_DissolveAmount", 0);
            }
            else
            {
                meshData.Renderer.materials[meshData.MaterialID].SetFloat("_DissolveAmount", 1);
            }
        }

        if (dissolve)
        {
            StartCoroutine(RoutineDissolve(duration, finishFunction));
        }
        else
        {
            MeshFX.IsVisible = true;

            // The mesh is made visible first so the reform can be seen from its fully dissolved
            // state.
            StartCoroutine(RoutineReform(duration, finishFunction));
        }
    }

    private IEnumerator RoutineDissolve(float duration, Function finishFunction)
    {
        float timer = 0;

        while (timer < DissolveMax)
        {
            if (Stage.CanUpdate)
            {
                // Example: a duration of 2 moves the amount 0.5 per second, reaching 0.25 after
                // half a second.
                timer = Mathf.MoveTowards(timer, DissolveMax, Time.deltaTime / duration);

                foreach (var meshData in MeshFX.MeshList)
                {
                    meshData.Renderer.materials[meshData.MaterialID].SetFloat("_DissolveAmount", timer);
                }
            }

            yield return null;
        }

        MeshFX.IsVisible = false;

        if (finishFunction != null)
        {
            finishFunction();
        }
    }

    private IEnumerator RoutineReform(float duration, Function finishFunction)
    {
        float timer = DissolveMax;

        while (timer > 0)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 0, Time.deltaTime / duration);

                foreach (var meshData in MeshFX.MeshList)
                {
                    meshData.Renderer.materials[meshData.MaterialID].SetFloat("_DissolveAmount", timer);
                }
            }

            yield return null;
        }

        MeshFX.RestoreMaterials();

        if (finishFunction != null)
        {
            finishFunction();
        }
    }
}
