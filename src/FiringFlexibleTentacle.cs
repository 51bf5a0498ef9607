/*
 * Extends FlexibleTentacle with a spark that travels along the bones and fires at the tip, plus a
 * death collapse from tip to base. LaunchSpark hands the bones to TentacleSpark, which calls
 * SparkReachedEnd. That method flattens the tip position and up direction against the parent's
 * forward and passes them to the overridable Fire. BoneScaleMultiplier scales each bone in
 * UpdateBoneScale and is driven to zero by the death routine.
 */
using System.Collections;
using UnityEngine;

public class FiringFlexibleTentacle : FlexibleTentacle
{
    [SerializeField]
    protected Character Parent;

    [SerializeField]
    private SoundData FireSound;
    [SerializeField]
    private JellyWarriorTentacleSpark TentacleSpark;
    [SerializeField]
    private ParticleSystem DeathPTFX;
    [SerializeField]
    protected float TimerOffset;

    protected bool TentacleIsActive { get; set; }
    protected virtual Vector3 TentacleFireUpDir => transform.up;
    protected float[] BoneScaleMultiplier { get; set; }
    public bool IsFiring
    {
        get { return TentacleSpark.IsActive; }
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        TentacleIsActive = true;

        // The arrays are sized to the bone count. BoneScaleMultiplier starts at all zeros, which
        // shrinks every bone to nothing until something fills it.
        RotationArray = new Quaternion[BoneDataArray.Length];

        BoneScaleMultiplier = new float[BoneDataArray.Length];

        for (int index = 0; index < RotationArray.Length; index++)
        {
            RotationArray[index] = Quaternion.identity;
        }
    }

    /// <summary>
    /// The multiplier scales length (x) as well as width, so a 0 hides the bone completely.
    /// </summary>
    protected override void UpdateBoneScale(Transform boneTrans, int slot, float scale)
    {
        scale *= BoneScaleMultiplier[slot];
        boneTrans.localScale = new Vector3(BoneScaleMultiplier[slot], scale, scale);
    }

    public void LaunchSpark()
    {
        TentacleSpark.Go(this, BoneDataArray, new FunctionVector3(SparkReachedEnd));
    }

    protected virtual void SparkReachedEnd(Vector3 pos)
    {
        // Both the target position and the up direction are flattened using the parent's
        // PersonalForward before firing. The fire sound plays at the Turret's position.
        Vector3 fireTargetPos = RunnerStage.GetFlattenedZPosition(pos, Parent.PersonalForward);
        Vector3 fireUpDir = RunnerStage.GetFlattenedZDir(TentacleFireUpDir, Parent.PersonalForward);

         SoundPlayer.PlaySound(FireSound, Turret.transform.position);

        Fire(fireTargetPos, fireUpDir);
    }

    protected virtual void Fire(Vector3 fireBasePos, Vector3 fireBaseDir) { }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        SoundPlayer.PlaySound(DeathSound, CentralPoint);

        StartCoroutine(RoutineExplode());
    }

    /// <summary>
    /// travelDistance falls from 1 to 0 at 1.3 per second, about 0.77 s in total, and steps once
    /// per late update. Each bone's DistanceDecimal marks where it sits along the length, so the
    /// chain needs at least two bones.
    /// </summary>
    private IEnumerator RoutineExplode()
    {
        DeathPTFX.Play();

        //Start from the end
        float travelDistance = 1;
        float speed = 1.30f;
        int boneCurrent = BoneDataArray.Length - 1;
        int travelDestinationBoneIndex = boneCurrent - 1;

        float currentBoneDistanceMultiplier = 1 / BoneDataArray[travelDestinationBoneIndex + 1].ToPreviousDistanceDecimal;
        BoneScaleMultiplier[boneCurrent] = 0;

        while (travelDistance > 0)
        {
            if (Stage.CanUpdate == true)
            {
                travelDistance -= Time.deltaTime * speed;

                // When travel passes the destination bone, that bone is hidden and the next one
                // toward the base becomes the destination.
                if (travelDistance < BoneDataArray[travelDestinationBoneIndex].DistanceDecimal)
                {
                    BoneScaleMultiplier[travelDestinationBoneIndex] = 0;

                    travelDestinationBoneIndex--;
                    if (travelDestinationBoneIndex > -1)
                    {
                        currentBoneDistanceMultiplier = 1 / BoneDataArray[travelDestinationBoneIndex + 1].ToPreviousDistanceDecimal;
                    }
                }

                if (travelDestinationBoneIndex > -1)
                {
                    // This gives the fraction across the current segment. With a DistanceDecimal
                    // of 0.6 and a ToPreviousDistanceDecimal of 0.2 on the next bone, a
                    // travelDistance of 0.7 gives (0.7 − 0.6) × 5 = 0.5, so the bone is at half
                    // scale and the particle sits midway.
                    float boneScale = travelDistance - BoneDataArray[travelDestinationBoneIndex].DistanceDecimal;
                    boneScale *= currentBoneDistanceMultiplier;

                    BoneScaleMultiplier[travelDestinationBoneIndex] = boneScale;

                    CoiledTentacleBoneData bone = BoneDataArray[travelDestinationBoneIndex];
                    DeathPTFX.transform.position = Vector3.Lerp(bone.Bone.transform.position, BoneDataArray[travelDestinationBoneIndex + 1].Bone.transform.position, boneScale);
                }
            }
            yield return RunnerStage.YieldLateUpdate;
        }

        // When the collapse finishes, the tentacle is hidden and TentacleIsActive is cleared.
        IsVisible = false;
        TentacleIsActive = false;

        DeathPTFX.Stop();
    }
}
