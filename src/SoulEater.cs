/*
 * Scrolls the main texture of the renderers at index 2 and 3 while the weapon is active. The
 * offset advances only on frames where Stage.CanUpdate is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoulEater : DestroyerWeapon
{
    protected override void StartMovingParts()
    {
        StartCoroutine(RoutineUpdateTextureScroll());
    }

    private IEnumerator RoutineUpdateTextureScroll()
    {
        Vector2 texOffset = Vector2.zero;

        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                texOffset += TextureScrollSpeed * Time.deltaTime;

                // Wrapping y keeps it in [0, 1) as long as one frame's step stays under one.
                if (texOffset.y >= 1f)
                    texOffset.y -= 1f;

                MeshRendererArray[2].material.SetTextureOffset("_MainTex", texOffset);
                MeshRendererArray[3].material.SetTextureOffset("_MainTex", texOffset);
            }
            yield return null;
        }
    }
}
