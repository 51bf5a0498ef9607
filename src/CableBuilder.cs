/*
 * Scrolls the cable material's main texture sideways while the object is on the active route.
 * Activate(false) tints the material to DeactivationColour and halts the scroll. A single
 * coroutine does the scrolling and ends by itself once IsInActiveRoute turns false (Hide does
 * this) or HasBeenDeactivated is set.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class CableBuilder : RouteDependant
{
    [SerializeField]
    private SplinePath SplinePath = null;
    [SerializeField]
    private MeshFilter MeshFilter = null;
    [SerializeField]
    private MeshRenderer MeshRenderer = null;
    [SerializeField]
    private Color DeactivationColour;

    [SerializeField]
    private float CableThickness = 0.1f;

    [SerializeField]
    private float TextureSpeed = -0.6f;

    [SerializeField]
    private bool UsePositionOffset = false;

    [SerializeField]
    private bool SaveMesh = false;
    [SerializeField]
    private string SaveMeshPath;

    private bool HasBeenDeactivated { get; set; }

    /// <summary>
    /// Only entering the active route starts scrolling; leaving it is handled by the coroutine's
    /// own loop test.
    /// </summary>
    protected override void BecameInActiveRoute(bool inActiveRoute, bool isInstant)
    {
        if (inActiveRoute)
        {
            StartCoroutine(RoutineUpdateTexture());
        }
    }

    private IEnumerator RoutineUpdateTexture()
    {
        Vector2 textureSpeed = new Vector2(TextureSpeed, 0f);
        Vector2 textureOffset = Vector2.zero;
        while (IsInActiveRoute && !HasBeenDeactivated)
        {
            if (Stage.CanUpdate)
            {
                textureOffset += textureSpeed * Time.deltaTime;
                // Wraps x back up by 1 so the offset stays bounded: at TextureSpeed -0.6 and a
                // 0.02 s frame, 0.005 becomes -0.007 and then 0.993.
                if (textureOffset.x < 0)
                {
                    textureOffset.x += 1.0f;
                }
                MeshRenderer.material.SetTextureOffset("_MainTex", textureOffset);
            }

            yield return null;
        }
    }

    public void EnableCableWithoutRouteConnection(bool com)
    {
        // Sets the route flag directly so the loop condition holds without any route change.
        IsInActiveRoute = true;
        StartCoroutine(RoutineUpdateTexture());
    }

    public void Activate(bool com)
    {
        if (!com)
        {
            MeshRenderer.material.SetColor("_Color", DeactivationColour);
            HasBeenDeactivated = true;
        }
    }

    public void Hide()
    {
        IsInActiveRoute = false;
        MeshRenderer.enabled = false;
    }
}
