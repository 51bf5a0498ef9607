/*
 * Picks lock-on targets and keeps a screen marker on each one. Initiate builds a fixed pool of
 * free marker slots. FindNewTarget first drops targets that are out of range, then claims at most
 * one slot per call for the closest valid collider. LateUpdate hides targets that no longer
 * qualify and moves each marker to its collider's screen point. Each claimed slot reserves
 * EnergyRequired, summed in PotentialEnergy, so the player's energy limits how many targets can be
 * held.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetingSystemModule : MonoBehaviour
{
    private RunnerStage RunnerStage { get; set; }
    public List<TargetData> TargetDataFreeList { get; set; }

    public List<TargetData> TargetDataOccupiedList { get; set; }

    private int TargetLimit { get; set; }

    private List<int> AttackLayerList { get; set; }

    private float XYLimit { get; set; }

    private int EnergyRequired { get; set; }

    public int PotentialEnergy { get; set; }

    private const float ZLimit = 5;

    /// <summary>
    /// Creates targetMarkerTotal centred UI markers and wraps each in a TargetData on the free
    /// list; range becomes the sideways reach used by the range test.
    /// </summary>
    public void Initiate (RunnerStage runnerStage, int targetLimit, int targetMarkerTotal, int energyRequired, float range)
    {

        RunnerStage = runnerStage;
        AttackLayerList = runnerStage.ReferenceHolder.EnemyHitLayers;

        TargetDataFreeList = new List<TargetData> ();
        TargetDataOccupiedList = new List<TargetData> ();

        TargetLimit = targetLimit;

        XYLimit = range;

        Vector2 pivot = new Vector2 (0.5f, 0.5f);

        for (int i = 0; i < targetMarkerTotal; ++i) {

            UIElement markerObj = runnerStage.UISystem.CreateUIElement (RunnerStage.ReferenceHolder.TargetMarkerObj, RunnerStage.StageCanvas.transform,
                                       Vector2.zero, pivot);
            TargetMarker marker = markerObj.GetComponent<TargetMarker> ();

            TargetData targetData = new TargetData (runnerStage, this, marker);
            TargetDataFreeList.Add (targetData);
        }

        EnergyRequired = energyRequired;

    }

    public void UpdateTargetLimit (int newTargetLimit)
    {
        TargetLimit = newTargetLimit;
    }

    private void CheckCurrentTargetsAreInRange (Vector3 origin, Vector3 axisUp, Vector3 axisRight, Vector3 axisForward)
    {
        // Hide removes entries from TargetDataOccupiedList, so the loop walks a copy rather than
        // the list it changes.
        List<TargetData> targetDataListClone = new List<TargetData> (TargetDataOccupiedList);

        foreach (TargetData targetData in targetDataListClone) {

            float distance = 0;
            if (targetData.HitCollider == null || CheckTargetIsInRange (targetData.HitCollider, origin, axisUp, axisRight, axisForward, out distance) == false) {
                targetData.Hide ();
            }

        }
    }

    public void FindNewTarget (Vector3 origin, Vector3 axisUp, Vector3 axisRight, Vector3 axisForward)
    {

        CheckCurrentTargetsAreInRange (origin, axisUp, axisRight, axisForward);

        // Example: Energy 10 with two targets at 3 each and EnergyRequired 3 gives 10 - (6 + 3) =
        // 1, so a third target is allowed; a fourth would give 10 - 12 = -2 and is refused.
        int availableEnergy = RunnerStage.Player.Energy - (PotentialEnergy + EnergyRequired);

        if (TargetDataOccupiedList.Count < TargetLimit && availableEnergy > 0) {

            HitCollider chosenHitCollider = null;
            float closestDistance = Mathf.Infinity;

            foreach (HitCollider hitCollider in RunnerStage.HitCollidersInView) {

                if (hitCollider.LockOnLevel == LockOnLevel.On && AttackLayerList.Contains (hitCollider.gameObject.layer) && HitColliderIsBeingTracked (hitCollider) == false) {

                    float distance = 0;

                    if (CheckTargetIsInRange (hitCollider, origin, axisUp, axisRight, axisForward, out distance) == true && distance < closestDistance) {

                        closestDistance = distance;
                        chosenHitCollider = hitCollider;

                    }

                }

            }

            if (chosenHitCollider != null) {

                // Takes the first free slot; Appear moves it to the occupied list and reserves its
                // energy.
                TargetDataFreeList [0].Appear (chosenHitCollider, EnergyRequired);

                // Places the new marker right away instead of waiting for LateUpdate.
                UpdateOccupiedTargetPositions ();

            }

        }

    }

    /// <summary>
    /// Checks a cylinder along axisForward: the target's offset along that axis must be under
    /// ZLimit in either direction, and its distance across the right and up axes must be under
    /// XYLimit. Example: offsets of 3 forward, 4 right and 3 up give a distance of 5, which is in
    /// range when XYLimit exceeds 5. If the forward check fails, distance stays 0.
    /// </summary>
    private bool CheckTargetIsInRange (HitCollider hitCollider, Vector3 origin, Vector3 axisUp, Vector3 axisRight, Vector3 axisForward, out float distance)
    {

        Vector3 originToChoice = hitCollider.CentralPoint - origin;

        distance = 0;

        if (Mathf.Abs (Vector3.Dot (axisForward, originToChoice)) < ZLimit) {

            float targetDirX = Vector3.Dot (axisRight, originToChoice);
            float targetDirY = Vector3.Dot (axisUp, originToChoice);

            distance = new Vector2 (targetDirX, targetDirY).magnitude;

            if (distance < XYLimit) {
                return true;
            }

        }

        return false;

    }

    private bool HitColliderIsBeingTracked (HitCollider hitCollider)
    {

        foreach (TargetData targetData in TargetDataOccupiedList) {

            if (targetData.HitCollider == hitCollider) {
                return true;
            }

        }

        return false;

    }

    /// <summary>
    /// Runs after Update while the stage can update. Hides targets whose collider is gone, whose
    /// owner is dead, whose lock-on is not On, whose layer is no longer an attack layer or that
    /// have left the view, then moves the remaining markers.
    /// </summary>
    void LateUpdate ()
    {

        if (Stage.CanUpdate == true && TargetDataOccupiedList.Count > 0) {

            List<TargetData> targetDataListClone = new List<TargetData> (TargetDataOccupiedList);

            foreach (TargetData targetData in targetDataListClone) {

                HitCollider hitCollider = targetData.HitCollider;

                if (hitCollider == null || hitCollider.Parent.IsAlive == false || hitCollider.LockOnLevel != LockOnLevel.On || AttackLayerList.Contains (hitCollider.gameObject.layer) == false || RunnerStage.HitCollidersInView.Contains (hitCollider) == false) {
                    targetData.Hide ();
                }

            }

            UpdateOccupiedTargetPositions ();

        }

    }

    private void UpdateOccupiedTargetPositions ()
    {

        foreach (TargetData targetData in TargetDataOccupiedList) {

            Vector2 targetCanvasPoint = RunnerStage.UISystem.WorldToCanvasPoint (targetData.HitCollider.CentralPoint);
            targetData.Marker.SetPosition (targetCanvasPoint);
        }

    }

    public bool HasTargets
    {
        get {
            return TargetDataOccupiedList.Count > 0;
        }
    }

    public void Release ()
    {

        foreach (TargetData targetData in TargetDataOccupiedList) {
            targetData.Marker.LockOn ();
        }

    }

    public void CancelTargets ()
    {

        List<TargetData> targetDataListClone = new List<TargetData> (TargetDataOccupiedList);

        foreach (TargetData targetData in targetDataListClone) {
            targetData.Hide ();
        }

    }

    /// <summary>
    /// Destroys only this component, not its GameObject.
    /// </summary>
    public void Remove ()
    {
        Destroy (this);
    }

}
