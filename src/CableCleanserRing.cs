/*
 * Moves a fired ring backward along the spline from its launch distance and detonates cable
 * segments as it passes them. Initiate places the body without interpolation, drops segments too
 * far off, and hands a copy of the list to a per-step coroutine. That loop moves the ring, arms
 * after two units, explodes segments inside a one-unit band, and stops checking once a point above
 * the ring falls more than six units behind the stage. After 25 units the ring deactivates, and
 * the object is destroyed two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CableCleanserRing : MonoBehaviour
{
    [SerializeField] private GameObject PreRingExplosionObj = null;
    [SerializeField] private GameObject RingExplosionObj = null;
    [SerializeField] private Rigidbody RB = null;
    [SerializeField] private ParticleSystem PTFX = null;
    [SerializeField] private SplineMover SplineMover = null;
    [SerializeField] private SoundData FireSound = null;
    [SerializeField] private SoundData ChargeUpSound = null;
    [SerializeField] private float MoveSpeed = 8f;
    private float TotalDistanceTravelled { get; set; }
    private bool IsActive { get; set; }
    private RunnerStage RunnerStage { get; set; }
    private float DistanceAlongPath { get; set; }

    public void Initiate(RunnerStage runnerStage, SplinePath splinePath, float distanceAlongPath, List<Transform> cableList)
    {
        RunnerStage = runnerStage;
        IsActive = true;

        runnerStage.SoundPlayer.PlaySound(FireSound);
        PTFX.Play();
        
        SplineMover.SetPath(splinePath, null);
        // Interpolation is off while the body is teleported onto the path, so it does not blend
        // from where it was instantiated; it is turned back on for the moving frames.
        RB.interpolation = RigidbodyInterpolation.None;
        DistanceAlongPath = distanceAlongPath;
        SplineMover.UpdateMovement(DistanceAlongPath, true);

        transform.position = SplineMover.MoverData.Position;
        transform.rotation = GetRotFromPath;
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        // Iterates a copy because matches are removed from the caller's list itself, the base's
        // shared segment list. Segments with Z below -20 or at least 150 from the launch point
        // leave that list for good.
        foreach (Transform item in new List<Transform>(cableList))
        {
            float segmentZ = GetSegmentZ(item);

            if (segmentZ < -20f) {
                cableList.Remove(item);
            } else if (segmentZ >= 150f) {
                cableList.Remove(item);
            }
        }

        // Hits during flight remove segments only from this copy, so the shared list still holds
        // segments this ring destroyed.
        List<Transform> newCableList = new List<Transform>(cableList);
        StartCoroutine(RoutineUpdateFixed(newCableList));
    }

    /// <summary>
    /// Path rotation turned half a turn about up, so the ring faces back along the direction it
    /// travels.
    /// </summary>
    private Quaternion GetRotFromPath => SplineMover.MoverData.Rotation * Quaternion.AngleAxis(180, Vector3.up);

    private IEnumerator RoutineUpdateFixed(List<Transform> cableList)
    {
        float zUpperLimit = 1f;
        float zLowerLimit = -1f;
        int attackState = 0;
        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                // Distance decreases each step and the mover is told to go backward. At the
                // default speed of 8, the 25-unit life takes about 3.1 seconds of unpaused time.
                float travelDistance = MoveSpeed * Time.deltaTime;
                DistanceAlongPath -= travelDistance;
                SplineMover.UpdateMovement(DistanceAlongPath, false);
                
                RB.MovePosition(SplineMover.MoverData.Position);
                RB.MoveRotation(GetRotFromPath);
                TotalDistanceTravelled += travelDistance;
                if (TotalDistanceTravelled >= 25f) {
                    IsActive = false;
                }
                
                switch (attackState)
                {
                    case 0:
                        //waiting for delay
                        if (TotalDistanceTravelled > 2f) {
                            attackState = 1;
                        }
                        break;
                    case 1:
                        Transform hitCable = null; //need to store this in case the foreach loop modifies the list contents stored in while whilst iterating
                        foreach (Transform item in cableList)
                        {
                            //line check
                            float segmentZ = GetSegmentZ(item);
                            // A segment is hit when the ring is within one unit of it along the
                            // segment's axis, that is, when Z is strictly between -1 and 1.
                            if (segmentZ > zLowerLimit && segmentZ < zUpperLimit)
                            {
                                GenerateExplosion(item);
                                hitCable = item;
                            }
                        }
                        //end check
                        Vector3 checkPos = SplineMover.MoverData.Position + transform.up * 10f;
                        // Projects a point ten units above the ring onto the main route axes. Once
                        // its x is more than six behind the stage, state 2 is set; it has no case,
                        // so cable checks stop while movement continues.
                        float callBackX = RunnerStage.GetAxisPos(checkPos, RunnerStage.MainRouteData.UpDir, RunnerStage.MainRouteData.RightDir).x - RunnerStage.AxisPosition.x;
                        if (callBackX < -6f)
                        {
                            attackState = 2;
                        }
                        if (hitCable != null) {
                            cableList.Remove(hitCable);
                        }
                        break;
                }
                
                
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        Destroy(gameObject, 2f);
    }

    private float GetSegmentZ(Transform cableSegment)
    {
        // Signed distance of the ring from the segment along the segment's backward axis; it is
        // positive when the ring lies opposite the way the segment faces.
        return Vector3.Dot(SplineMover.MoverData.Position - cableSegment.transform.position, -cableSegment.transform.forward);
    }

    private void GenerateExplosion(Transform cableSegment)
    {
        StartCoroutine(RoutineGenerateExplosion(cableSegment));
    }

    private IEnumerator RoutineGenerateExplosion(Transform cableSegment)
    {
        // Effects sit half a unit behind the segment. The charge-up runs 0.9 seconds and fades
        // over 0.2, then the explosion spawns at the same point and rotation.
        Vector3 pos = cableSegment.transform.position - cableSegment.transform.forward * 0.5f;
        RunnerStage.SoundPlayer.PlaySound(ChargeUpSound, pos);
        PooledPTFX preExplodePTFX = Instantiate(PreRingExplosionObj, pos, cableSegment.transform.rotation).GetComponent<PooledPTFX>();
        preExplodePTFX.Go(RunnerStage, true);

        yield return new WaitForSeconds(0.9f);

        preExplodePTFX.Stop(0.2f);

        PooledPTFX ptfx = Instantiate(RingExplosionObj, pos, cableSegment.transform.rotation).GetComponent<PooledPTFX>();
        ptfx.Initiate(null, RunnerStage);
        ptfx.Go(RunnerStage, true);
    }
}
