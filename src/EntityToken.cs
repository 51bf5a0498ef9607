using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Placeable entity token on a route. It stays hidden from Awake until something enables its
/// renderers again.
/// </summary>
public class EntityToken : RouteConnected
{
    public bool HasAlreadySpawned { get; set; }
    public bool IsActive { get; set; }
    public GameObject SpawnObj;
    public MeshRenderer Renderer;
    public SpriteRenderer SpriteRenderer;
    public Light Light;
    public UniversalTimer UniversalTimer;
    [Range(0.0f, 1.0f)]
    public float UniversalTimerOffset;
    public DifficultyType MinimumDifficultyMode;
    public GameObject ItemObj;
    public PooledItemReference PooledItemRef;

    // Objects active if spawned, disabled if not
    public Transform[] ObjRemoveArray;

    // EntityToken's that might be attached to a dynamic pendulum or such surface.
    public bool IsOnDynamicSurface;
    public List<RouteSpline> ConnectedRouteList;

    private void Awake()
    {
        Hide();
    }

    public virtual void Hide()
    {
        // Entity is not activated
        if(Renderer != null)
        {
            Renderer.enabled = false;
        }

        if(SpriteRenderer != null)
        {
            SpriteRenderer.enabled = false;
        }

        if(Light != null)
        {
            Light.enabled = false;
        }

        // Remove render-opposite of this object that shouldn't be enabled/disabled based on renderer
        if(ObjRemoveArray != null)
        {
            for(int i = 0; i < ObjRemoveArray.Length; i++)
            {
                // Every entry must be non-null, or this loop throws.
                ObjRemoveArray[i].gameObject.SetActive(false);
            }
        }
    }

    // Necessary for checking if this EntityToken should be removed from a route because the WormholeDoor was destroyed
    public virtual bool IsConnectedToRoute(RouteSpline routeSpline)
    {
        // A token with no ConnectedRouteList is treated as connected to no route.
        if(ConnectedRouteList != null)
        {
            if(ConnectedRouteList.Contains(routeSpline))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    // Called when an active entity is attached to a route that is destroyed
    public virtual void ChangedRouteRemoval()
    {

    }
}
