/*
 * Triggers a lightning bolt repeatedly, at random intervals, from Go until Stop.
 */
using System.Collections;
using DigitalRuby.ThunderAndLightning;
using UnityEngine;

public class Lightning : MonoBehaviour
{
    [SerializeField]
    private LightningBoltPrefabScriptBase LightningMesh;

    [SerializeField]
    private float IntervalMin = 0.02f;

    [SerializeField]
    private float IntervalMax = 0.03f;

    private bool IsActive { get; set; }

    /// <summary>
    /// The coroutine is started and stopped by this name, because StopCoroutine with a string only
    /// stops coroutines that were started with a string.
    /// </summary>
    private const string ROUTINE_FLASH = "RoutineFlash";

    public void Go()
    {
        if (IsActive == false)
        {
            IsActive = true;

            StartCoroutine(ROUTINE_FLASH);
        }
    }

    public void Stop()
    {
        if (IsActive)
        {
            IsActive = false;

            StopCoroutine(ROUTINE_FLASH);
        }
    }

    private IEnumerator RoutineFlash()
    {
        while (IsActive)
        {
            // Each trigger follows a wait, so the first bolt appears one interval after Go.
            yield return new WaitForSeconds(Random.Range(IntervalMin, IntervalMax));

            LightningMesh.Trigger();
        }
    }
}
