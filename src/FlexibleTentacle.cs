/*
 * Lays out a chain of bones each frame from Reach, AimRotation and MotionWeight. The first bone
 * takes the aim directly, and each later bone lags toward its predecessor, is placed along the
 * predecessor's -right axis at Reach times its distance fraction, and sways and pulsates from
 * timer values supplied by overrides. The tentacle is wide when short and thin when stretched, and
 * UpdateScale resizes the colliders to match. RotationArray must be allocated to the bone count
 * before UpdateTentacle runs.
 */
using UnityEngine;

public class FlexibleTentacle : Character
{
    protected const float PulsateScaleMin = .8f;
    protected const float PulsatescaleMax = 1.2f;
    [SerializeField]
    protected CoiledTentacleBoneData[] BoneDataArray;

    [SerializeField]
    protected float FullyContractedWidth = 1.4f;
    [SerializeField]
    protected float FullyStretchedWidth = .5f;
    [SerializeField]
    protected float FullyStretchedScaleDecimal;

    [SerializeField]
    protected float Reach;

    [SerializeField]
    protected float ReachMax = 8;
    [SerializeField]
    protected float ReachMin;
    [SerializeField]
    protected float WeaveAngle = 25;

    protected Quaternion[] RotationArray { get; set; }

    protected Quaternion AimRotation { get; set; }
    protected Quaternion AimRotationTarget { get; set; }
    protected Quaternion AimRotationVel;

    protected const float FloppinessFollowSpeed = 5;

    protected Quaternion RotationBase { get; set; }

    protected float ManualWeaveTime { get; set; }
    protected float ManualPulsateTime { get; set; }

    private float _MotionWeightCounter;
    /// <summary>
    /// The setter also stores an InOutSine-eased copy in MotionWeight, which blends the bones
    /// toward the aim and suppresses weave.
    /// </summary>
    protected float MotionWeightCounter
    {
        get
        {
            return _MotionWeightCounter;
        }
        set
        {
            _MotionWeightCounter = value;

            MotionWeight = Calculations.GetEaseValue(value, EaseType.EaseInOutSine);
        }
    }

    protected float MotionWeight { get; set; }

    protected virtual void UpdateTentacle()
    {
        int boneCounter = 0;
        CoiledTentacleBoneData preBoneData = BoneDataArray[0];

        //The tenacle is wide when fully retracted and thin when fully stretched
        float fullyStretchedDecimal = Reach * FullyStretchedScaleDecimal;
        float baseScale = Mathf.Lerp(FullyContractedWidth, FullyStretchedWidth, fullyStretchedDecimal);

        // At MotionWeight 0 the weave shrinks to 1 minus half the stretch, so a stretch of 0.5
        // gives 0.75. At MotionWeight 1 there is no weave.
        float weaveAngleReduction = Mathf.Lerp(1 - fullyStretchedDecimal * .5f, 0, MotionWeight);

        Quaternion targetRotation = AimRotation;

        foreach (CoiledTentacleBoneData boneData in BoneDataArray)
        {
            float weaveTime;
            weaveTime = GetWeaveAngleOffset(boneData);
            weaveTime = Calculations.GetMotionTime(weaveTime, EaseType.EaseInOutSine);
            float angle = weaveTime * WeaveAngle * weaveAngleReduction;

            if (boneCounter > 0)
            {
                // Each bone eases toward the previous bone's rotation, which was already updated
                // this frame, at deltaTime × 5. It is then pulled toward the aim by MotionWeight.
                Quaternion slerpRot = Quaternion.Slerp(RotationArray[boneCounter], RotationArray[boneCounter - 1], Time.deltaTime * FloppinessFollowSpeed);
                RotationArray[boneCounter] = Quaternion.Slerp(slerpRot, targetRotation, MotionWeight);
            }
            else
            {
                RotationArray[boneCounter] = targetRotation;
            }

            Quaternion finalRot = RotationArray[boneCounter] * Quaternion.AngleAxis(angle, Vector3.forward);
            boneData.Bone.transform.rotation = finalRot;

            if (boneCounter > 0)
            {
                // The bone's position uses the predecessor's rotation set earlier in the same
                // pass, so the order of this loop matters.
                boneData.Bone.transform.position = preBoneData.Bone.transform.position + -preBoneData.Bone.transform.right * Reach * boneData.ToPreviousDistanceDecimal;
                preBoneData = boneData;
            }

            float globalSin;
            globalSin = GetPulsateOffset(boneData);
            globalSin = Calculations.GetMotionTime(globalSin, EaseType.EaseInOutSine);

            float boneScale;
            // The pulse varies the width between 0.8 and 1.2 times the base scale, times the
            // bone's own PulsateMultiplier.
            boneScale = baseScale * Mathf.Lerp(PulsateScaleMin, PulsatescaleMax, globalSin) * boneData.PulsateMultiplier;

            UpdateBoneScale(boneData.Bone, boneCounter, boneScale);

            boneCounter++;
        }
    }

    protected virtual void UpdateBoneScale(Transform boneTrans, int slot, float scale)
    {
        boneTrans.localScale = new Vector3(1, scale, scale);
    }

    /// <summary>
    /// Every collider except the last gets an x size equal to the gap to the next bone, centred
    /// halfway back along -x. The tip collider is left for other code to size.
    /// </summary>
    protected void UpdateScale()
    {
        int counter = 0;
        foreach (CoiledTentacleBoneData boneData in BoneDataArray)
        {
            if (counter < BoneDataArray.Length - 1)
            {
                float mod = Reach * BoneDataArray[counter + 1].ToPreviousDistanceDecimal;
                boneData.Collider.size = new Vector3(mod, boneData.Collider.size.y, boneData.Collider.size.z);
                boneData.Collider.center = new Vector3(mod * -.5f, 0, 0);
            }
            counter++;
        }
    }

    protected virtual float GetWeaveAngleOffset(CoiledTentacleBoneData boneData) { return 0; }
    protected virtual float GetPulsateOffset(CoiledTentacleBoneData boneData) { return 0; }

    public void SetManualMotionTimes(float weaveTime, float pulsateTime)
    {
        ManualWeaveTime = weaveTime;
        ManualPulsateTime = pulsateTime;
    }
}
