using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class InterpolateTests : IDisposable {
    public void Dispose() {
        StandInEngine.Reset();
    }

    /// <summary>
    /// A route samples a Catmull-Rom curve through its points, BetweenNodeCount samples between
    /// two; the first point carries the camera node that the samples start from.
    /// </summary>
    [Fact]
    public void ARouteCurvesThroughEachPointEndingOnItsLastOrLoopingBackToItsFirst() {
        Vector3[] p = { new Vector3(0f, 0f, 0f), new Vector3(4f, 1f, 0f), new Vector3(6f, 5f, 2f), new Vector3(3f, 9f, 4f) };

        // Open: the end points stand in for the neighbours they lack.
        Vector3[] open = NewRoute(p, false).NodeArray.Select(node => node.Position).ToArray();
        Assert.Equal(3 * 2 + 1, open.Length);
        for (int i = 0; i < p.Length; i++) {
            AssertAt(p[i], open[i * 2]);
        }
        AssertAt((p[0] * 8f + p[1] * 9f - p[2]) / 16f, open[1]);
        AssertAt((p[1] * 9f + p[2] * 9f - p[0] - p[3]) / 16f, open[3]);
        AssertAt((p[2] * 9f + p[3] * 8f - p[1]) / 16f, open[5]);

        // Looped: on past the last point and back to the first, where the sampling stops.
        Vector3[] looped = NewRoute(p, true).NodeArray.Select(node => node.Position).ToArray();
        Assert.Equal(4 * 2 + 1, looped.Length);
        AssertAt((p[0] * 9f + p[1] * 9f - p[3] - p[2]) / 16f, looped[1]);
        AssertAt(p[3], looped[6]);
        AssertAt((p[3] * 9f + p[0] * 9f - p[2] - p[1]) / 16f, looped[7]);
        AssertAt(p[0], looped[8]);
    }

    private static RouteSpline NewRoute(Vector3[] points, bool loop) {
        RouteSpline route = new GameObject("Route").AddComponent<RouteSpline>();
        route.Loop = loop;
        route.BetweenNodeCount = 1;
        foreach (Vector3 position in points) {
            Transform point = new GameObject("Point").transform;
            point.SetParent(route.transform, false);
            point.position = position;
        }
        route.transform.GetChild(0).gameObject.AddComponent<RouteSplineCameraNode>();
        route.CalculatePath(0f);
        return route;
    }

    private static void AssertAt(Vector3 expected, Vector3 actual) {
        Assert.True(expected == actual, "expected " + expected + " at " + actual);
    }

    [Fact]
    public void EaseFollowsItsCurveFromStartByDistanceAndHoldsAtTheEndPastTheDuration() {
        Assert.Equal(0.5f, Calculations.GetEaseValue(0.5f, EaseType.Linear), 4);
        Assert.Equal(0.25f, Calculations.GetEaseValue(0.5f, EaseType.EaseInQuad), 4);
        Assert.Equal(0.75f, Calculations.GetEaseValue(0.5f, EaseType.EaseOutQuad), 4);
        // InOut runs In over the first half and Out over the second.
        Assert.Equal(0.0625f, Calculations.GetEaseValue(0.25f, EaseType.EaseInOutCubic), 4);
        Assert.Equal(0.9375f, Calculations.GetEaseValue(0.75f, EaseType.EaseInOutCubic), 4);
        Assert.Equal(1f - Mathf.Cos(0.3f * Mathf.PI * 0.5f), Calculations.GetEaseValue(0.3f, EaseType.EaseInSine), 4);
        Assert.Equal(1f - Mathf.Sqrt(1f - 0.09f), Calculations.GetEaseValue(0.3f, EaseType.EaseInCirc), 4);

        Assert.Equal(3f, Calculations.GetEaseValue(2f, 4f, 3f, 6f, EaseType.EaseInQuad), 4);
        Assert.Equal(6f, Calculations.GetEaseValue(2f, 4f, 9f, 6f, EaseType.EaseOutExpo), 4);
    }
}
