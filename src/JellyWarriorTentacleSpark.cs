/*
 * Moves an effect along a bone chain from base to tip at SpeedAlongTentacle length fractions per
 * second, interpolating position and optionally facing between consecutive bones. When the effect
 * reaches the tip with the parent still alive, it calls the supplied function with its position.
 * IsActive stays true until 0.5 s after the run ends, which FiringFlexibleTentacle reports as
 * IsFiring.
 */
using System.Collections;
using UnityEngine;

public class JellyWarriorTentacleSpark : MonoBehaviour
{
    [SerializeField]
    private float SpeedAlongTentacle = 1.15f;
    [SerializeField]
    private PooledPTFX PTFX;
    [SerializeField]
    private bool FacesTravelDirection;

    public bool IsActive { get; set; }

    public void Go(Entity parent, CoiledTentacleBoneData[] boneDataArray, FunctionVector3 reachedEndFunction)
    {
        IsActive = true;
        StartCoroutine(RoutineUpdate(parent, boneDataArray, reachedEndFunction));
    }

    private IEnumerator RoutineUpdate(Entity parent, CoiledTentacleBoneData[] boneDataArray, FunctionVector3 reachedEndFunction)
    {
        PTFX.Go(parent.RunnerStage, true);

        int boneCurrent = 0;
        float travelDistance = 0;
        // The first segment is measured from 0 to bone 1's DistanceDecimal, so at least two bones
        // are required.
        float currentBoneDistanceMultiplier = 1 / boneDataArray[1].DistanceDecimal;

        // At the default speed of 1.15 a full run takes about 0.87 s. The run also ends early if
        // the parent dies.
        while (parent.IsAlive == true && travelDistance < 1)
        {
            if (Stage.CanUpdate == true)
            {
                travelDistance += Time.deltaTime * SpeedAlongTentacle;

                // At most one bone boundary is crossed per frame, so a long frame can leave
                // boneDecimal above 1 for that frame.
                if (travelDistance >= boneDataArray[boneCurrent + 1].DistanceDecimal)
                {
                    boneCurrent++;

                    if (boneCurrent < boneDataArray.Length - 1)
                    {
                        currentBoneDistanceMultiplier = 1 / boneDataArray[boneCurrent + 1].ToPreviousDistanceDecimal;
                    }
                }

                if (boneCurrent < boneDataArray.Length - 1)
                {
                    float boneDecimal = 0;

                    if (boneCurrent == 0)
                    {
                        boneDecimal = travelDistance * currentBoneDistanceMultiplier;
                    }
                    else
                    {
                        boneDecimal = travelDistance - boneDataArray[boneCurrent].DistanceDecimal;
                        boneDecimal *= currentBoneDistanceMultiplier;
                    }

                    CoiledTentacleBoneData bone = boneDataArray[boneCurrent];
                    transform.position = Vector3.Lerp(bone.Bone.transform.position, boneDataArray[boneCurrent + 1].Bone.transform.position, boneDecimal);

                    if (FacesTravelDirection == true)
                    {
                        // The effect faces along each bone's -right axis, the direction the chain
                        // extends, blending between the two bones.
                        Quaternion rot1 = Quaternion.LookRotation(-bone.Bone.transform.right);
                        Quaternion rot2 = Quaternion.LookRotation(-boneDataArray[boneCurrent + 1].Bone.transform.right);
                        transform.rotation = Quaternion.Slerp(rot1, rot2, boneDecimal);
                    }
                }
            }
            yield return null;
        }

        PTFX.Stop(.2f);

        // The callback fires only if the parent survived, so a dead tentacle never fires.
        if (parent.IsAlive)
        {
            reachedEndFunction(transform.position);
        }

        yield return new WaitForSeconds(.5f);

        IsActive = false;
    }
}
