/*
 * Builds and holds the data for one section of a level: its route splines, the enemies, items and
 * switches tied to those splines, and a flat list of route events with their distances. FindRoutes
 * rebuilds all of this from the scene, and UpdateEventNodes can then be called again to recompute
 * distances. Distances are measured by laying the active splines end to end in list order. A
 * transition area gets its enemy and switch lists from its two neighbours through
 * PopulateTransitionLists, so the neighbours must be populated first. EnableObjects and
 * DisableObjectsWithNewAreaCheck switch the area's objects on and off when the current area
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Area : MonoBehaviour
{
    public RunnerStage RunnerStage { get; set; }

    public int Id;
    public RouteSpline InitialRouteSpline;
    public List<RouteSpline> RouteSplineList;
    public MusicData Music;

    public List<GameObject> ObjList;
    public float[] BarricadeLowerArray;
    public float[] BarricadeUpperArray;
    public List<RouteSplineEventBase> EventNodeList;
    public List<EnemyToken> EnemyList;
    public List<ItemToken> ItemList;
    public List<SwitchToken> SwitchList;
    public List<EnemyControl> LooseEnemyList;
    public List<AreaPooledEnemyData> PooledEnemyList;
    public List<PooledProjectileType> PooledProjectileList;
    public List<PooledPTFXType> PooledPTFXList;
    /// <summary>
    /// Filled by FindRoutes from the PooledEnemyType of each PooledEnemyList entry; left unchanged
    /// when PooledEnemyList is null.
    /// </summary>
    public List<PooledEnemyType> PooledEnemyListPrivate;
    public List<RouteSplineEventBase> OffRouteEventNodeList;

    public bool IsTransitionArea;
    public Area PreviousArea;
    public Area NextArea;

    public Mood Mood;

    /// <summary>
    /// Sum of RouteLength over the active splines, recomputed from zero by each UpdateEventNodes
    /// call.
    /// </summary>
    public float TotalDistance;

    public void FindRoutes()
    {
        if (PooledEnemyList != null)
        {
            PooledEnemyListPrivate = new List<PooledEnemyType>();

            foreach (AreaPooledEnemyData data in PooledEnemyList)
            {
                PooledEnemyListPrivate.Add(data.PooledEnemyType);
            }
        }

        PopulateRouteList();
        FindAllEnemies();
        FindAllItems();
        FindAllSwitches();
        // Created here because UpdateEventNodes calls Clear on it, which would throw on a null
        // list.
        EventNodeList = new List<RouteSplineEventBase>();

        // Ten barricade slots, each starting unbounded: lower bound at negative infinity and upper
        // bound at positive infinity.
        int barricadeLength = 10;
        BarricadeLowerArray = new float[barricadeLength];
        BarricadeUpperArray = new float[barricadeLength];

        for (int i = 0; i < barricadeLength; i++)
        {
            BarricadeLowerArray[i] = float.NegativeInfinity;
            BarricadeUpperArray[i] = float.PositiveInfinity;
        }

        UpdateEventNodes();
    }

    public void UpdateEventNodes()
    {
        TotalDistance = 0f;
        EventNodeList.Clear();

        foreach (RouteSpline routeSpline in RouteSplineList)
        {
            if (routeSpline.IsActive)
            {
                // Passes the length already covered by earlier active splines; for example, active
                // splines of lengths 40 and 60 receive 0 and then 40, leaving TotalDistance at
                // 100.
                routeSpline.CalculatePath(TotalDistance);

                foreach (RouteSplineEventBase eventNode in routeSpline.EventNodeList)
                {
                    // Every event node gets a Distance from the cumulative distance of its node
                    // index, but only active ones join the list.
                    eventNode.Distance = routeSpline.NodeArray[eventNode.Node].CumulativeDistance;

                    if (eventNode.IsActive)
                    {
                        EventNodeList.Add(eventNode);
                    }
                }

                // Inactive splines add no length, so the splines after them move back by that
                // amount.
                TotalDistance += routeSpline.RouteLength;
            }
        }
		
		// Off-route events go after all on-route ones, and their Distance is not set here.
		if (OffRouteEventNodeList != null && OffRouteEventNodeList.Count > 0)
		{
			foreach (RouteSplineEventBase eventNode in OffRouteEventNodeList)
			{
				EventNodeList.Add(eventNode);
			}
		}
    }

    private void PopulateRouteList()
    {
        RouteSplineList = new List<RouteSpline>();

        // Without includeInactive, only active child splines are found; each one gets its Area
        // reference pointed back at this area.
        foreach (RouteSpline routeSpline in transform.GetComponentsInChildren<RouteSpline>())
        {
            RouteSplineList.Add(routeSpline);
            routeSpline.Area = this;
        }
    }

    private void FindAllEnemies()
    {
        EnemyList = new List<EnemyToken>();

        // Scans every EnemyToken in the scene, so RouteSplineList must already be filled or
        // nothing matches.
        foreach (EnemyToken enemy in FindObjectsOfType<EnemyToken>())
        {
            if (AreaContainsEnemyCheck(enemy))
            {
                EnemyList.Add(enemy);
            }
        }
    }

    /// <summary>
    /// Returns true at the first spline the enemy connects to, and false when RouteSplineList is
    /// empty.
    /// </summary>
    private bool AreaContainsEnemyCheck(EnemyToken enemy)
    {
        foreach (RouteSpline routeSpline in RouteSplineList)
        {
            if (enemy.IsConnectedToRoute(routeSpline))
            {
                return true;
            }
        }

        return false;
    }

    private void FindAllItems()
    {
        ItemList = new List<ItemToken>();

        foreach (ItemToken itemToken in FindObjectsOfType<ItemToken>())
        {
            // Items with no spline are skipped; the rest are kept only if their spline belongs to
            // this area.
            if (itemToken.RouteSpline != null && RouteSplineList.Contains(itemToken.RouteSpline))
            {
                ItemList.Add(itemToken);
            }
        }
    }

    private void FindAllSwitches()
    {
        SwitchList = new List<SwitchToken>();

        foreach (SwitchToken item in FindObjectsOfType<SwitchToken>())
        {
            if ((Area)item.Area == this)
            {
                SwitchList.Add(item);
            }
        }
    }

    /// <summary>
    /// Both PreviousArea and NextArea must be set with their lists built; enemies or switches in
    /// both neighbours are added twice, and ItemList is left as it was.
    /// </summary>
    public void PopulateTransitionLists()
    {
        EnemyList = new List<EnemyToken>();

        foreach (EnemyToken enemy in PreviousArea.EnemyList)
        {
            EnemyList.Add(enemy);
        }

        foreach (EnemyToken enemy in NextArea.EnemyList)
        {
            EnemyList.Add(enemy);
        }

        SwitchList = new List<SwitchToken>();

        foreach (SwitchToken switchToken in PreviousArea.SwitchList)
        {
            SwitchList.Add(switchToken);
        }

        foreach (SwitchToken switchToken in NextArea.SwitchList)
        {
            SwitchList.Add(switchToken);
        }
    }

    public void EnableObjects(bool enable)
    {
        if (ObjList != null)
        {
            foreach (GameObject go in ObjList)
            {
                if (go != null)
                {
                    go.SetActive(enable);
                }
            }
        }
        
        // This step ignores the enable flag: any loose enemy that is not active is switched on and
        // started with this area's RunnerStage.
        if (LooseEnemyList != null)
        {
            foreach (EnemyControl enemyControl in LooseEnemyList)
            {
                if (!enemyControl.IsActive)
                {
                    enemyControl.gameObject.SetActive(true);
                    enemyControl.InitiateEnemyControl(RunnerStage, null);
                }
            }
        }
    }

    /// <summary>
    /// Objects that also appear in newArea's ObjList stay on so they do not flicker;
    /// newArea.ObjList must not be null.
    /// </summary>
    public void DisableObjectsWithNewAreaCheck(Area newArea)
    {
        if (ObjList != null)
        {
            foreach (GameObject go in ObjList)
            {
                if (go != null && !newArea.ObjList.Contains(go))
                {
                    go.SetActive(false);
                }
            }
        }
    }
}
