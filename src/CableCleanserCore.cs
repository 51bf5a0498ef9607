/*
 * Runs a damageable part with two covers that swing open to expose it and shut to end it. Opening
 * enables its colliders. Closing disables them, cools any burning, marks the part dead and
 * unregisters it as an enemy. HideCover just turns the covers off.
 */
using System.Collections;
using UnityEngine;

public class CableCleanserCore : BodyPart
{
    [SerializeField] private Transform[] CoverTransArray = null;
    [SerializeField] private Transform ItemSpawnPointTrans = null;
    private bool IsOpen { get; set; } = false;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }

    public void HideCover()
    {
        foreach (Transform item in CoverTransArray)
        {
            item.gameObject.SetActive(false);
        }
    }

    public void OpenCore(bool com)
    {
        // Only a change of state acts, so repeated calls with the same value do nothing and never
        // restart the animation.
        if (IsOpen != com)
        {
            IsOpen = com;
            EnableAllColliders(com);
            StartCoroutine(RoutineOpenCore(com));
            if (com == false)
            {
                BurnHandler.CoolOff();
                IsAlive = false;
                UnregisterEnemy();
            }
        }
    }

    private IEnumerator RoutineOpenCore(bool open)
    {
        float timer = 0;
        float timerTarget = 1;
        float duration = 0.65f;
        float[] targetRotAngle = new float[2] { -52f, 52f };
        if (open == false)
        {
            timer = 1;
            timerTarget = 0;
        }
        bool finished = false;
        while (finished == false)
        {
            if (Stage.CanUpdate)
            {
                // Progress moves between 0 and 1 over 0.65 seconds and holds while the stage
                // cannot update. Cover 0 swings to -52 degrees about x and cover 1 to +52; closing
                // runs the same path backward from 1.
                timer = Mathf.MoveTowards(timer, timerTarget, Time.deltaTime / duration);
                for (int i = 0; i < CoverTransArray.Length; i++)
                {
                    float eulerAngle = Mathf.Lerp(0, targetRotAngle[i], timer);
                    CoverTransArray[i].transform.localEulerAngles = new Vector3(eulerAngle, 0, 0);
                }

                if (Mathf.Approximately(timer, timerTarget))
                {
                    finished = true;
                }
            }
            yield return null;
        }
    }
}
