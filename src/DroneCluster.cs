/*
 * Lays out a drone cluster as concentric rings centred on this object, once, on the first
 * active-view change. The serialized size picks a ring set; for each slot, an offset is taken
 * along the main route's right and up axes and passed with the route's basis and a staggered
 * rotation to ClusteredDrone.
 */
using System.Collections.Generic;
using UnityEngine;

public class DroneCluster : RouteDependant
{
    [SerializeField]
    private DroneClusterSize ClusterSize;

    private bool HasBeenInitiated { get; set; }

    protected override float ViewRadius
    {
        get { return 8.0f; }
    }

    protected override void SetInActiveView(bool inActiveView)
    {
        base.SetInActiveView(inActiveView);

        // The flag makes the layout run on the first call only, whether that call enters or leaves
        // the view.
        if (!HasBeenInitiated)
        {
            HasBeenInitiated = true;
            SpawnDrones();
        }
    }

    private void SpawnDrones()
    {
        List<DroneRingData> droneRingDataList = new List<DroneRingData>();

        // Small gives 1 + 5 = 6 slots. Medium adds a ring of 9 for 15, and Large adds a ring of 12
        // for 27.
        switch (ClusterSize)
        {
            case DroneClusterSize.Small:
                droneRingDataList.AddMultiple(
                    new DroneRingData(1, 0.0f),
                    new DroneRingData(5, 1.0f));

                break;

            case DroneClusterSize.Medium:
                droneRingDataList.AddMultiple(
                    new DroneRingData(1, 0.0f),
                    new DroneRingData(5, 1.0f),
                    new DroneRingData(9, 2.0f));
                break;

            case DroneClusterSize.Large:
                droneRingDataList.AddMultiple(
                    new DroneRingData(1, 0.0f),
                    new DroneRingData(5, 1.0f),
                    new DroneRingData(9, 2.0f),
                    new DroneRingData(12, 3.0f));
                break;
        }

        // Ring offsets use only the route's right and up axes, so every ring lies in the plane
        // facing along the route's forward direction.
        Vector3 mainUp = RunnerStage.MainRouteData.UpDir;
        Vector3 mainRight = RunnerStage.MainRouteData.RightDir;
        Vector3 mainForward = RunnerStage.MainRouteData.ForwardDir;
        Quaternion mainRotation = RunnerStage.MainRouteData.Rotation;

        float droneRotationDegrees = 0.0f;
        // The rotation advances by 75 degrees per drone and wraps under 360, so a ring of five
        // gets 0, 75, 150, 225 and 300, and the next drone gets 15.
        float droneRotationOffset = 75.0f;
        float maxRingDegrees = 360.0f;

        foreach (DroneRingData ringData in droneRingDataList)
        {
            for (int i = 0; i < ringData.DroneTotal; ++i)
            {
                EnemyControl spawnedDrone = null;

                if (spawnedDrone != null)
                {
                    Vector3 spawnPos = transform.position;

                    if (ringData.DroneTotal > 1)
                    {
                        Vector3 offsetPos = Calculations.GetPointAroundCircle(ringData.Radius, i * ringData.DroneAngleSpacing);
                        spawnPos = transform.position + (mainUp * offsetPos.y) + (mainRight * offsetPos.x);
                    }

                    spawnedDrone.GetComponent<ClusteredDrone>().ClusteredDroneSetup(spawnPos, mainRotation, mainUp, mainRight, mainForward, droneRotationDegrees);
                    droneRotationDegrees += droneRotationOffset;

                    if (droneRotationDegrees >= maxRingDegrees)
                    {
                        droneRotationDegrees -= maxRingDegrees;
                    }
                }
            }
        }
    }

    private struct DroneRingData
    {
        public int DroneTotal;
        public float DroneAngleSpacing;
        public float Radius;

        public DroneRingData(int droneTotal, float radius)
        {
            DroneTotal = droneTotal;
            Radius = radius;

            if (DroneTotal > 0)
            {
                // This is integer division: 360 / 5 gives 72 and 360 / 12 gives 30, but 360 / 7
                // would give 51. A count of zero or less gets spacing 0 rather than dividing by
                // zero.
                DroneAngleSpacing = 360 / droneTotal;
            }
            else
            {
                DroneAngleSpacing = 0.0f;
            }
        }
    }

    private enum DroneClusterSize
    {
        Small,
        Medium,
        Large,
    }
}
