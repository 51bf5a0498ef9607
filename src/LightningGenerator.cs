/*
 * Builds a chain of path nodes for a lightning spline and repeatedly moves them into a random
 * twisted line starting at this object's position, triggering a bolt after each layout. Go must
 * run first, since it creates the nodes and starts the loop. Stop ends the loop once its current
 * wait finishes.
 */
using System.Collections;
using DigitalRuby.ThunderAndLightning;
using UnityEngine;

public class LightningGenerator : MonoBehaviour
{
    /// <summary>
    /// Keeping at least 4 nodes means lastIndex in Strike is never zero.
    /// </summary>
    [Range(4, 8)]
    [SerializeField]
    private int NodeTotal = 4;

    [SerializeField]
    private LightningSplineScript LightningSpline;

    [SerializeField]
    private float IntervalMin = 0.1f;

    [SerializeField]
    private float IntervalMax = 0.15f;

    [SerializeField]
    private float StrikeDistanceMin = 2;

    [SerializeField]
    private float StrikeDistanceMax = 3;

    [SerializeField]
    private float ChaosMin = 0.1f;

    [SerializeField]
    private float ChaosMax = 0.2f;

    private bool IsActive { get; set; }

    public void Go(Stage stage)
    {
        IsActive = true;

        for (int i = 0; i < NodeTotal; i++)
        {
            GameObject node = new GameObject($"node {i}");
            node.transform.SetParent(LightningSpline.transform);

            // Each call to Go adds NodeTotal more nodes to the path.
            LightningSpline.LightningPath.Add(node);
        }

        if (stage.CamBase != null && stage.CamBase.Cam != null)
        {
            LightningSpline.Camera = stage.CamBase.Cam;
        }

        LightningSpline.ManualMode = true;

        StartCoroutine(RoutineUpdate(stage));
    }

    public void Stop()
    {
        IsActive = false;
    }

    private IEnumerator RoutineUpdate(Stage stage)
    {
        var cam = stage.CamBase.Cam;

        while (IsActive)
        {
            Vector3 rndDir = Random.onUnitSphere;
            float strikeDistance = Random.Range(StrikeDistanceMin, StrikeDistanceMax);

            Strike(transform.position, rndDir, strikeDistance);

            yield return new WaitForSeconds(Random.Range(IntervalMin, IntervalMax));
        }
    }

    public void Strike(Vector3 origin, Vector3 dir, float length)
    {
        int nodes = LightningSpline.LightningPath.Count;
        int lastIndex = nodes - 1;

        float angleDif = 360f / lastIndex;
        float normalizeIndex = 1f / lastIndex;
        float chaosW = length * Random.Range(ChaosMin, ChaosMax);
        float randomAngle = Random.Range(0f, 360f);

        // Nodes are spaced evenly along dir: length 3 with 4 nodes puts them 1 apart.
        float w = length / (nodes - 1);

        int sign = 1;

        if (Random.value > 0.5f)
        {
            sign = -1;
        }

        for (int i = 0; i < nodes; i++)
        {
            Vector3 position = origin + dir * w * i;

            if (i > 0)
            {
                // The offset grows with the index and turns by angleDif at each step, in the
                // direction chosen by sign. Example with 4 nodes, length 3 and chaos 0.15: chaosW
                // is 0.45, node 1 gets no offset, node 2 is pushed 0.15 and node 3 is pushed 0.3,
                // at 120 degree steps.
                int progressedIndex = i - 1;

                Vector3 rndPos = Quaternion.AngleAxis(randomAngle + angleDif * progressedIndex * sign, dir) * (Vector3.right * normalizeIndex * progressedIndex * chaosW);

                position += rndPos;
            }

            LightningSpline.LightningPath[i].transform.position = position;
        }

        LightningSpline.Trigger();
    }
}
