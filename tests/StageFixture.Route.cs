using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scene's area and a route of one node along the world x axis, with the tokens placed on
/// it, entered as the stage enters a route the first time (RunnerStage.NewRoute), which spawns
/// or starts them.
/// </summary>
public sealed partial class StageFixture {
    public RouteSpline EnterRoute(params EntityToken[] tokens) {
        Area area = new GameObject("Area").AddComponent<Area>();
        area.EnemyList = tokens.OfType<EnemyToken>().ToList();
        area.ItemList = new List<ItemToken>();
        area.SwitchList = new List<SwitchToken>();
        RouteSpline route = new GameObject("Route").AddComponent<RouteSpline>();
        route.Area = area;
        route.NodeArray = new[] { new RouteSplineNode { RotationRoute = Quaternion.AngleAxis(90f, Vector3.up) } };
        foreach (EntityToken token in tokens) {
            token.RouteSpline = route;
            token.ConnectedRouteList = new List<RouteSpline> { route };
            token.RouteTraveller = token.gameObject.AddComponent<RouteTraveller>();
        }
        // What Stage.Awake sets.
        SetProperty(RunnerStage, "DestructibleHolder", new GameObject("DESTRUCTIBLES"));
        SetProperty(RunnerStage, "DestructibleTokenArray", new DestructibleToken[0]);
        RunnerStage.LandingPadTokenArray = tokens.OfType<LandingPadToken>().ToArray();
        RunnerStage.NewRoute(null, route, false);
        return route;
    }
}
