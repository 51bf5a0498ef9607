/*
 * Drives a list of blasters on a rail through charge-up, firing and removal as the rail enters or
 * leaves active view. The first entry into view initiates every blaster and, when a movement timer
 * is set, starts the movement coroutine that subclasses override. Each entry while IsActive starts
 * the beams. A nonzero BeamHoldDuration gives bursts that fire whenever the fire timer's counter
 * wraps, while zero gives one constant beam held until the view is lost. BeamsHaveStarted guards
 * against starting a second firing loop, and IsFiring delays beam removal until a running burst
 * has ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeamRailBase : RouteDependant
{
    public bool IsActive = true;
    public bool PlayBeamSound = true;
    [Range(0.0f, 10.0f)]
    public int RailWidth = 1;
    [Range(0.0f, 5.0f)]
    public int RailHeight = 1;
    [Range(1.0f, 5.0f)]
    public int BeamWidth = 3;
    public float BeamHoldDuration = 1.0f;

    public float _ViewRadius;
    public float ViewRadiusExtra;
    public GameObject BeamObj;
    public GameObject ChargeUpObj;
    public GameObject RailBeamBlasterObj;
    public GameObject RailSegmentObj;
    public GameObject RailEndObj;
    public GameObject RailSupportObj;
    public Transform RailHolder;
    public Transform BlasterHolder;
    public Rigidbody BlasterRB;
    public BoxCollider RailCollider;
    public BoxCollider BeamCollider;
    public BoxCollider SupportCollider;
    public UniversalTimer MovementTimer;
    public UniversalTimer FireTimer;
    public List<BeamRailBlaster> BeamBlasterList;

    /// <summary>
    /// The other spacing constants derive from the segment width: blaster spacing is 3.2 * 0.375 =
    /// 1.2 and the extra rail end width is 3.2 * 0.5 = 1.6.
    /// </summary>
    protected const float RailSegmentWidth = 3.2f;
    protected const float RailSupportHeight = RailSegmentWidth;
    protected const float BeamBlasterSpacing = RailSegmentWidth*0.375f;
    protected const float RailEndWidthExtra = RailSegmentWidth*0.5f;

    protected override bool CanComeIntoViewOnlyOnce { get { return true; } }
    /// <summary>
    /// Backed by the public _ViewRadius field, so the setter writes the inspector value directly.
    /// </summary>
    protected override float ViewRadius { get { return _ViewRadius; } set { _ViewRadius = value; } }
    [Range(0.0f, 1.0f)]
    public float FireTimeOffset;
    protected bool IsFiring { get; set; }

    private bool HasBecomeInActiveView { get; set; }
    private bool BeamsHaveStarted { get; set; }

    /// <summary>
    /// Sets IsActive and IsInActiveView together. Beams start only on an off-to-on change, so a
    /// repeated call with true starts nothing new. Passing false clears IsInActiveView, which the
    /// firing loops poll every frame, so a running loop ends at its next check.
    /// </summary>
    public void ExternalActivation(bool activate)
    {
        bool wasActive = IsActive;
        IsActive = activate;
        IsInActiveView = activate;

        if (!wasActive && activate)
        {
            StartUpBeams();
        }
    }
    /// <summary>
    /// The one-time setup is guarded by HasBecomeInActiveView so that blasters are not initiated
    /// twice and no duplicate movement coroutine starts. When the view is lost during a burst,
    /// removal is skipped here and RoutineFire removes the beams once the burst finishes.
    /// </summary>
    protected override void SetInActiveView(bool inActiveView)
    {
        if (inActiveView)
        {
            if (!HasBecomeInActiveView)
            {
                foreach (BeamRailBlaster beamRailBlaster in BeamBlasterList)
                {
                    beamRailBlaster.Initiate(RunnerStage, this);
                }
                if (MovementTimer != null)
                {
                    StartCoroutine(RoutineMoveBeam());
                }
                HasBecomeInActiveView = true;
            }
            if (IsActive)
            {
                StartUpBeams();
            }
            return;
        }
        if (!IsFiring)
        {
            RemoveBeams();
        }
    }
    /// <summary>
    /// Chooses the firing mode. With BeamHoldDuration 1.0 it runs timed bursts, and with 0 it holds
    /// a constant beam.
    /// </summary>
    private void StartUpBeams()
    {
        if (!BeamsHaveStarted)
        {
            if (!Mathf.Approximately(BeamHoldDuration, 0.0f))
            {
                StartCoroutine(RoutineFireWait());
            }
            else
            {
                StartCoroutine(RoutineConstantBeam());
            }
            BeamsHaveStarted = true;
        }
    }
    #region Move
    /// <summary>
    /// Does nothing beyond waiting one frame. RotatingBeamRail overrides it to spin the blasters.
    /// </summary>
    protected virtual IEnumerator RoutineMoveBeam()
    {
        yield return null;
    }
    #endregion
    #region Fire
    /// <summary>
    /// Detects a new fire cycle when the counter drops below the previous frame's value (for
    /// example 0.98 then 0.02). Because the previous value is seeded with the current counter, the
    /// first frame never fires. Each burst runs as its own coroutine, so a burst can continue after
    /// this loop has ended.
    /// </summary>
    private IEnumerator RoutineFireWait()
    {
        float fireCounterFollow = FireTimer.GetCounterFromOffset(FireTimeOffset);
        while (IsInActiveView)
        {
            if (Stage.CanUpdate)
            {
                float counter = FireTimer.GetCounterFromOffset(FireTimeOffset);
                if (counter < fireCounterFollow)
                {
                    StartCoroutine(RoutineFire());
                }
                fireCounterFollow = counter;
            }
            yield return null;
        }
        // Clearing the flag lets StartUpBeams begin a new loop on the next entry into view.
        BeamsHaveStarted = false;
    }
    private IEnumerator RoutineFire()
    {
        IsFiring = true;
        // Both phases use a normalised timer that advances by deltaTime / duration, so it reaches
        // 1 after 0.55 s of charge-up, then after BeamHoldDuration seconds of firing. The timer
        // pauses whenever Stage.CanUpdate is false.
        float timer = 0.0f;
        float chargeUpTime = 0.55f;
        foreach (BeamRailBlaster beam in BeamBlasterList)
        {
            beam.StartChargeUp();
        }

        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / chargeUpTime);
            }
            yield return null;
        }

        timer = 0.0f;
        StartFiring();
        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / BeamHoldDuration);
            }
            yield return null;
        }

        foreach (BeamRailBlaster beam in BeamBlasterList)
        {
            beam.Stop();
        }
        IsFiring = false;
        // This completes the removal that SetInActiveView skipped because IsFiring was set.
        if (!IsInActiveView)
        {
            RemoveBeams();
        }
    }
    /// <summary>
    /// Only one blaster gets PlayBeamSound. With fewer than 3 blasters it is index 0; otherwise it
    /// is the index ceil(count / 2), so 3 blasters give index 2 (ceil 1.5), 4 give 2 and 5 give 3.
    /// </summary>
    private void StartFiring()
    {
        int counter = 0;
        int soundToPlayIndex = 0;
        if (BeamBlasterList.Count >= 3)
        {
            soundToPlayIndex = Mathf.CeilToInt(BeamBlasterList.Count * 0.5f);
        }
        foreach (BeamRailBlaster beam in BeamBlasterList)
        {
            bool playSound = false;
            if (counter == soundToPlayIndex)
            {
                playSound = PlayBeamSound;
            }
            beam.Fire(playSound);
            counter++;
        }
    }
    #endregion
    /// <summary>
    /// Fires every blaster once and leaves the beams on until the view is lost, then stops them,
    /// removes them and resets both flags.
    /// </summary>
    private IEnumerator RoutineConstantBeam()
    {
        IsFiring = true;
        StartFiring();

        while (IsInActiveView)
        {
            yield return null;
        }

        IsFiring = false;
        BeamsHaveStarted = false;
        foreach (BeamRailBlaster beam in BeamBlasterList)
        {
            beam.Stop();
        }
        RemoveBeams();
    }

    private void RemoveBeams()
    {
        foreach (BeamRailBlaster beam in BeamBlasterList)
        {
            beam.RemoveBeam();
        }
    }
}
