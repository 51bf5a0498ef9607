using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ease curves and Catmull-Rom curve sampling.
/// </summary>
public static class Interpolate {

    /// <summary>
    /// Returns the value that elapsedTime of duration has eased to, going from start by distance.
    /// </summary>
    public delegate float EaseFunction(float start, float distance, float elapsedTime, float duration);

    // ------------------------
    // EASE FUNCTIONS
    // ------------------------
    /// <summary>
    /// Time past the duration counts as finished. For example, EaseOutQuad from 0 by 1 at half the
    /// duration gives 0.75.
    /// </summary>
    public static EaseFunction Ease(EaseType easeType) {
        return (start, distance, elapsedTime, duration) => start + distance * GetEase01(easeType, Mathf.Clamp01(elapsedTime / duration));
    }

    /// <summary>
    /// Uses the EaseType numbering, 1 + 3 × curve + variant: Out mirrors In, and InOut runs In over
    /// the first half and Out over the second.
    /// </summary>
    private static float GetEase01(EaseType easeType, float t) {
        if (easeType == EaseType.Linear) {
            return t;
        }

        int curve = ((int)easeType - 1) / 3;
        int variant = ((int)easeType - 1) % 3;

        switch (variant) {
            case 0:
                return GetEaseIn01(curve, t);
            case 1:
                return 1f - GetEaseIn01(curve, 1f - t);
            default:
                if (t < 0.5f) {
                    return GetEaseIn01(curve, t * 2f) * 0.5f;
                }
                return 1f - GetEaseIn01(curve, 2f - t * 2f) * 0.5f;
        }
    }

    /// <summary>
    /// Curves in EaseType order: Quad, Cubic, Quart, Quint, Sine, Expo, Circ.
    /// </summary>
    private static float GetEaseIn01(int curve, float t) {
        switch (curve) {
            case 0: return t * t;
            case 1: return t * t * t;
            case 2: return t * t * t * t;
            case 3: return t * t * t * t * t;
            case 4: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case 5: return t == 0f ? 0f : (float)Math.Pow(2, 10f * (t - 1f));
            default: return 1f - Mathf.Sqrt(1f - t * t);
        }
    }

    // ------------------------
    // CATMULL-ROM
    // ------------------------
    /// <summary>
    /// The curve passes through every node, with slices extra points between neighbours, so node i
    /// is point i * (slices + 1). An open curve ends on its last node: 6 nodes with 2 slices give
    /// 5 × 3 + 1 = 16 points. A looped curve joins the last node back to the first and never ends;
    /// the caller stops when it reaches the first node again.
    /// </summary>
    public static IEnumerable<Vector3> NewCatmullRom(Transform[] nodes, int slices, bool loop) {
        int last = nodes.Length - 1;
        int segment = 0;

        while (loop || segment < last) {
            Vector3 p0 = GetNodePosition(nodes, segment - 1, loop);
            Vector3 p1 = GetNodePosition(nodes, segment, loop);
            Vector3 p2 = GetNodePosition(nodes, segment + 1, loop);
            Vector3 p3 = GetNodePosition(nodes, segment + 2, loop);

            for (int i = 0; i <= slices; i++) {
                yield return GetCatmullRomPoint(p0, p1, p2, p3, (float)i / (slices + 1));
            }

            segment++;
            if (loop && segment > last) {
                segment = 0;
            }
        }

        yield return nodes[last].position;
    }

    /// <summary>
    /// A looped curve wraps the index round; an open one repeats its end nodes.
    /// </summary>
    private static Vector3 GetNodePosition(Transform[] nodes, int index, bool loop) {
        if (loop) {
            index = ((index % nodes.Length) + nodes.Length) % nodes.Length;
        }
        else {
            index = Mathf.Clamp(index, 0, nodes.Length - 1);
        }
        return nodes[index].position;
    }

    /// <summary>
    /// The point t of the way from p1 to p2; t = 0 gives p1 exactly.
    /// </summary>
    private static Vector3 GetCatmullRomPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
        float t2 = t * t;
        float t3 = t2 * t;

        return (p1 * 2f + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2 + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
    }
}
