/*
 * Base for segmented worm creatures. Initiate stores the stage, turns off rigidbody interpolation
 * for each segment, gives each segment a pulsate phase offset and hides the mesh. The speed and
 * turn fields are serialized tuning values that this class does not read.
 */
using System;
using UnityEngine;

public class FreeWorm : MonoBehaviour
{
    [SerializeField]
    protected FreeWorm.FreeWormSegment[] SegmentArray;

    [SerializeField]
    protected SkinnedMeshRenderer MeshRenderer;

    [SerializeField]
    protected SoundData LaunchSound;

    [SerializeField]
    protected float TurnSpeedStart = 300;
    [SerializeField]
    protected float TurnSpeedEnd = 4000;
    [SerializeField]
    protected float SpeedStart = 25;
    [SerializeField]
    protected float SpeedEnd = 30;
    [SerializeField]
    protected float SpeedUpDuration = 2.5f;

    protected RunnerStage RunnerStage { get; set; }

    protected bool IsActive { get; set; }

    /// <summary>
    /// Subclasses can override this to change the phase step between neighbouring segments.
    /// </summary>
    protected virtual float PulsateSegementInterval {
        get {
            return 0.2f;
        }
    }

    public virtual void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;

        int currentSeg = 0;
        foreach (FreeWorm.FreeWormSegment s in SegmentArray)
        {
            s.RB.interpolation = RigidbodyInterpolation.None;

            // The offset is 2 − index × 0.2, wrapped into 0–2. For example, segment 0 gets 2,
            // segment 10 gets 0, and segment 11 gets −0.2 + 2 = 1.8.
            s.PulsateOffset = 2 - (currentSeg * PulsateSegementInterval);
            while (s.PulsateOffset < 0)
            {
                s.PulsateOffset += 2;
            }

            currentSeg += 1;
        }
        MeshRenderer.enabled = false;
    }

    [Serializable]
    protected class FreeWormSegment
    {
        public Rigidbody RB;
        public Transform Transform;
        public SplineMoverPathless SplineMover;

        [SerializeField]
        private float DistanceOffset;

        [HideInInspector]
        public float ScaleXY;
        [HideInInspector]
        public float ScaleZ;
        [HideInInspector]
        public float DistanceOffsetCurrent;
        [HideInInspector]
        public float PulsateOffset;

        private const float PulsateScaleMin = 0.4f;
        private const float PulsateScaleMax = 1.05f;

        /// <summary>
        /// This restores the working offset from the serialized value and returns the scale to 1.
        /// </summary>
        public void Reset()
        {
            DistanceOffsetCurrent = DistanceOffset;
            ScaleXY = 1;
            ScaleZ = 1;
            Transform.localScale = new Vector3(1, 1, 1);
        }
        public void UpdatePulsate(float pulsateTime)
        {
            // Lerp clamps pulsateTime to 0–1, giving 0.4 × ScaleXY at 0 and 1.05 × ScaleXY at 1; Z
            // stays at ScaleZ.
            float scale = Mathf.Lerp(PulsateScaleMin, PulsateScaleMax, pulsateTime) * ScaleXY;

            Transform.localScale = new Vector3(scale, scale, ScaleZ);
        }
        public void UpdateScale()
        {
            Transform.localScale = new Vector3(ScaleXY, ScaleXY, ScaleZ);
        }
    }

    protected struct FreeWormSplinePoint
    {
        public Vector3 Position;
        public Quaternion Rotation;

        public FreeWormSplinePoint(Vector3 pos, Quaternion rot)
        {
            Position = pos;
            Rotation = rot;
        }
    }
}
