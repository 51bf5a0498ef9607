/*
 * Explodes a set of parts as a group and runs group-wide pooling, callback and activation calls.
 * For unpooled groups, each exploded part is dropped from the list, so later explosions and list
 * calls reach only parts that have not gone off yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplodingPartManager : MonoBehaviour
{
    public List<ExplodingPart> ExplodingPartList;

    public float VelMultMin = 1f;
    public float VelMultMax = 1f;
    private bool IsPooled { get; set; }

    public void InitiatePooled()
    {
        IsPooled = true;

        foreach (var explodingPart in ExplodingPartList)
        {
            explodingPart.InitiatePooled();
        }
    }

    public void RestorePooled()
    {
        foreach (var explodingPart in ExplodingPartList)
        {
            explodingPart.RestorePooled();
        }
    }

    public void Explode(RunnerStage runnerStage, Vector3 centralPoint, DamageData damageData = default, bool isLightExplosion = false)
    {
        // The list is copied because unpooled parts are removed from ExplodingPartList inside the
        // loop.
        var explodingPartListTemp = new List<ExplodingPart>(ExplodingPartList);

        foreach (var explodingPart in explodingPartListTemp)
        {
            // A light explosion takes only parts flagged for it; the rest stay in the list for a
            // later full explosion.
            if (isLightExplosion == false || (isLightExplosion == true && explodingPart.IsPartOfLightExplosion == true))
            {
                if (Mathf.Approximately(explodingPart.ExplodeDelay, 0f))
                {
                    ExplodePart(explodingPart, runnerStage, centralPoint, damageData);
                }
                else
                {
                    // The delay runs on this manager's coroutine, so the part waits ExplodeDelay
                    // seconds from this call.
                    StartCoroutine(RoutineExplodePartDelay(explodingPart, runnerStage, centralPoint, damageData));
                }

                if (IsPooled == false)
                {
                    ExplodingPartList.Remove(explodingPart);
                }
            }
        }
    }

    private IEnumerator RoutineExplodePartDelay(ExplodingPart explodingPart, RunnerStage runnerStage, Vector3 centralPoint, DamageData damageData)
    {
        yield return new WaitForSeconds(explodingPart.ExplodeDelay);

        ExplodePart(explodingPart, runnerStage, centralPoint, damageData);
    }

    private void ExplodePart(ExplodingPart explodingPart, RunnerStage runnerStage, Vector3 centralPoint, DamageData damageData)
    {
        if (explodingPart != null && explodingPart.gameObject.activeSelf == false)
        {
            // Parked pooled parts are inactive, and their own coroutine needs an active object, so
            // they are switched on first.
            explodingPart.gameObject.SetActive(true);
        }

        explodingPart.Explode(runnerStage, centralPoint, damageData);
    }

    public void SetExplodedFunction(FunctionVector3 explodedFunction)
    {
        foreach (var part in ExplodingPartList)
        {
            part.ExplodedFunction = explodedFunction;
        }
    }

    public void RemoveAllExplodingParts()
    {
        foreach (var explodingPart in ExplodingPartList)
        {
            explodingPart.Remove();
        }
    }

    public void ActivateAllParts(bool com)
    {
        foreach (var explodingPart in ExplodingPartList)
        {
            explodingPart.gameObject.SetActive(com);
        }
    }
}
