/*
 * Runs a destructible crusher whose segments extend and retract on the token's shared universal
 * timer. Initiate caches the hold wait, hides the damage collider, sets the retracted pose and
 * starts RoutineUpdate. RoutineUpdate starts a crush each time the timer's counter wraps. A crush
 * extends linearly in 0.185 s with the damage collider on, then smashes (sound and camera shake
 * only when sounds are allowed). It then holds for CrushHoldDuration and retracts over 0.8 s.
 * UpdateCrusher maps a 0 to 1 progress onto every segment and the terrain collider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crusher : Destructible
{
    [SerializeField]
    private float CrushHoldDuration = 0.8f;
    [SerializeField]
    private Transform[] CrusherTransArray;
    [SerializeField]
    private float[] CrusherOffsetArray;
    [SerializeField]
    private float[] CrusherOffsetRetractedArray;
    [SerializeField]
    private Transform EndPointTrans;
    [SerializeField]
    private BoxCollider TerrainCollider;
    [SerializeField]
    private Vector3 ColliderSizeRetracted;
    [SerializeField]
    private Vector3 ColliderOffsetRetracted;
    [SerializeField]
    private Vector3 ColliderSizeExtended;
    [SerializeField]
    private Vector3 ColliderOffsetExtended;
    [SerializeField]
    private SoundData SmashSound;
    [SerializeField]
    private ParticleSystem SmashPTFX;
    [SerializeField]
    private GameObject DamageCollider;
    /// <summary>
    /// This is the last entry of CrusherTransArray.
    /// </summary>
    private Transform CrushEndTrans { get { return CrusherTransArray[CrusherTransArray.Length-1]; } }
    private UniversalTimer UniversalTimer { get { return DestructibleToken.UniversalTimer; } }
    private YieldInstruction YieldCrushHeld { get; set; }
    private Vector3 EndRetractedPos { get; set; }
    private Vector3 EndExtendedPos { get; set; }
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        YieldCrushHeld = new WaitForSeconds(CrushHoldDuration);
        DamageCollider.gameObject.SetActive(false);
        UpdateCrusher(0);

        RB.interpolation = RigidbodyInterpolation.Interpolate;
        StartCoroutine(RoutineUpdate());
    }

#region Update
    private IEnumerator RoutineUpdate()
    {
        // The counter is seeded 0.1 below the current value, so the first frame reads as a rise
        // rather than a wrap and does not crush.
        float counter = UniversalTimer.GetCounterFromOffset(DestructibleToken.UniversalTimerOffset) - 0.1f;
        while (true)
        {
            if (Stage.CanUpdate)
            {
                float c = UniversalTimer.GetCounterFromOffset(DestructibleToken.UniversalTimerOffset);
                // A drop such as 0.97 to 0.01 means the timer restarted its cycle.
                if (c < counter)
                {
                    StartCoroutine(RoutineCrush());
                }
                counter = c;
            }
            yield return null;
        }
    }
    private IEnumerator RoutineCrush()
    {
        float timer = 0.0f;
        float f = 0.0f;
        float crushDuration = 0.18500f;
        float retractDuration = 0.8000f;
        DamageCollider.gameObject.SetActive(true);

        // The timer advances by deltaTime / 0.185, so the extension takes 0.185 s of updating
        // time. The loop steps on fixed updates to match the interpolated rigidbody.
        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / crushDuration);
                f = Calculations.GetEaseValue(timer, EaseType.Linear);
                UpdateCrusher(f);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        // The damage collider is active only while the crusher is extending.
        DamageCollider.gameObject.SetActive(false);
        SmashPTFX.Play();
        if (DestructibleToken.CanPlaySounds)
        {
            SoundPlayer.PlaySound(SmashSound, EndPointTrans.transform.position);
            RunnerStage.ShakeCamera(new ShakeInstruction(0.09f, 0.100f), EndPointTrans.transform.position);
        }
        yield return YieldCrushHeld;

        timer = 1.0f;
        f = 1.0f;
        // The timer runs from 1 down to 0 and goes through EaseOutSine before posing the crusher.
        while (timer > 0.0f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 0.0f, Time.deltaTime / retractDuration);
                f = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                UpdateCrusher(f);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    /// <summary>
    /// Progress 0 gives the retracted pose and 1 the extended pose. For example, with a retracted
    /// offset of 0, an extended offset of -2 and progress 0.5, the segment sits at y = -1. Both
    /// offset arrays are indexed per segment, so they need at least as many entries as
    /// CrusherTransArray.
    /// </summary>
    private void UpdateCrusher(float progress)
    {
        for (int a = 0; a < CrusherTransArray.Length; a++)
        {
            CrusherTransArray[a].transform.localPosition = new Vector3(0,
                Mathf.Lerp(CrusherOffsetRetractedArray[a], CrusherOffsetArray[a], progress),0);
        }
        TerrainCollider.size = Vector3.Lerp(ColliderSizeRetracted,ColliderSizeExtended,progress);
        TerrainCollider.center = Vector3.Lerp(ColliderOffsetRetracted,ColliderOffsetExtended,progress);
    }
#endregion
}
