/*
 * Runs a three-headed steam hazard. When it becomes active in view, it spawns the heads around a
 * pivot. Two coroutines then run side by side: one spins the pivot from SpinTimer, and one watches
 * SteamTimer and starts a timed steam burst each time that timer wraps. Both coroutines check
 * IsAlive, which stays true until every head has been destroyed. They share HeadList and
 * SteamSoundLoop with the burst coroutine and the head-death callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SteamSpinner : RouteDependant
{
    protected override float ViewRadius
    {
        get
        {
            return 5.5f;
        }
    }
    private SoundLooper SteamSoundLoop
    {
        get;
        set;
    }
    private List<SteamSpinnerHead> HeadList
    {
        get;
        set;
    }
    private float InitialAngle
    {
        get;
        set;
    }
    private bool IsAlive
    {
        get;
        set;
    }
    private bool CanFireSteam
    {
        get;
        set;
    }

    /// <summary>
    /// Prefab instantiated three times as children of PivotTrans; it must carry a SteamSpinnerHead
    /// component.
    /// </summary>
    public GameObject HeadObj;
    public Transform PivotTrans;
    public SoundData SpitSteamSound;
    public UniversalTimer SpinTimer;
    [Range(0, 1)]
    public float SpinTimeOffset;
    public UniversalTimer SteamTimer;
    [Range(0, 1)]
    public float SteamTimeOffset;
    public MeshFX MeshFX;

    /// <summary>
    /// Sign of the spin: 1 or -1 reverses the z rotation produced by RoutineRotate.
    /// </summary>
    public int SpinDir = 1;

    /// <summary>
    /// IsAlive and CanFireSteam must be true before the coroutines start, or their loops exit at
    /// once.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        CanFireSteam = true;
        IsAlive = true;
        MeshFX.Initiate(runnerStage.ReferenceHolder);
    }
    /// <summary>
    /// Called when the route dependant becomes active on the currentRoute or it
    /// has inView set to true.
    /// </summary>
    /// <param name="inView">Is it within the view cone of the camera</param>
    protected override void BecameInActiveRoute(bool inView, bool isInstant)
    {
        // Heads are built only on the in-view call, so HeadList stays null until then. The
        // coroutines and HeadDestroyed read HeadList, so they rely on this call having run first.
        if (inView == true)
        {
            InitialAngle = PivotTrans.transform.localEulerAngles.z;
            HeadList = new List<SteamSpinnerHead>();
            for(int i = 0; i < 3; i++)
            {
                SteamSpinnerHead head = Instantiate(HeadObj, PivotTrans.transform).GetComponent<SteamSpinnerHead>();
                head.transform.localPosition = Vector3.zero;
                // Heads sit at 0, 120 and 240 degrees, evenly spread around the pivot.
                head.transform.localEulerAngles = new Vector3(0, 0, i * 120);
                head.Initiate(RunnerStage);
                // Each head reports its death back here so the spinner can tell when the last one
                // is gone.
                head.EntityDeathFunction = HeadDestroyed;
                HeadList.Add(head);
            }
        }
        base.BecameInActiveRoute(inView, isInstant);
    }
    /// <summary>
    /// Both loops also watch IsInActiveView, so they end on their own when the spinner leaves view.
    /// </summary>
    protected override void SetInActiveView(bool inActiveView)
    {
        if (inActiveView == true)
        {
            StartCoroutine(RoutineRotate());
            StartCoroutine(RoutineSteam());
        }
    }
    private IEnumerator RoutineRotate()
    {
        float fullCircle = 360;
        while (IsInActiveView && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // The offset counter times 360 gives the z angle, so a counter of 0.25 gives 90
                // degrees. The y of 180 is fixed on every frame.
                float counter = SpinTimer.GetCounterFromOffset(SpinTimeOffset) * fullCircle;
                PivotTrans.transform.localEulerAngles = new Vector3(0, 180, counter * SpinDir);
            }
            yield return null;
        }
    }
    /// <summary>
    /// Clearing CanFireSteam ends RoutineSteam and any running burst on their next frame, and
    /// RoutineSteam then fades out the sound and stops the heads.
    /// </summary>
    public void ET_StopSteam()
    {
        CanFireSteam = false;
    }
    private IEnumerator RoutineSteam()
    {
        float time = SteamTimer.GetCounterFromOffset(SteamTimeOffset);
        // The looper is created before the loop. Bursts fade it in and out rather than making a
        // new one each time.
        SteamSoundLoop = RunnerStage.CreateSoundLooper(SpitSteamSound, transform, true, true, false);
        while (IsInActiveView && IsAlive && CanFireSteam)
        {
            if (Stage.CanUpdate)
            {
                foreach (var item in HeadList)
                {
                    // Heads are updated only from this loop, so once steam stops they are no
                    // longer updated here.
                    item.UpdateNonFixed();
                }
                float prevTime = time;
                time = SteamTimer.GetCounterFromOffset(SteamTimeOffset);
                // A drop in the counter means the timer has wrapped, for example from 0.97 to
                // 0.02, and each wrap starts exactly one burst.
                if (time < prevTime)
                {
                    StartCoroutine(RoutineSteamGo());
                }
            }
            yield return null;
        }
        // The fade takes 0.3 s and the object is destroyed at 0.6 s, so the fade can finish first.
        // Nulling the field makes running bursts skip their sound calls.
        SteamSoundLoop.FadeOut(0.3f);
        Destroy(SteamSoundLoop.gameObject, 0.6f);
        SteamSoundLoop = null;
        foreach (var item in HeadList)
        {
            item.StopSteam();
        }
    }
    /// <summary>
    /// Two-step burst: pre-steam for 0.85 s, then full steam held for a duration set by difficulty,
    /// then stop. The state reaching 2 ends the loop.
    /// </summary>
    private IEnumerator RoutineSteamGo()
    {
        int state = 0;
        float timer = 0;
        foreach (var item in HeadList)
        {
            item.StartPreSteam();
        }
        // For any difficulty outside the three listed cases the hold stays 0, so steam stops on
        // the first frame of state 1.
        float holdSteamDuration = 0;
        switch (RunnerStage.CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy: holdSteamDuration = 1.1f; break;
            case DifficultyType.Normal: holdSteamDuration = 1.3f; break;
            case DifficultyType.Hard: holdSteamDuration = 1.4f; break;
        }
        while (IsInActiveView && state < 2 && IsAlive && CanFireSteam)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= 0.85f)
                        {
                            // The looper may already be destroyed or nulled by RoutineSteam, so it
                            // is tested before use.
                            if(SteamSoundLoop)
                                SteamSoundLoop.FadeIn(0.1f);
                            foreach (var item in HeadList)
                            {
                                item.StartSteam();
                            }
                            timer = 0;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= holdSteamDuration)
                        {
                            if (SteamSoundLoop)
                                SteamSoundLoop.FadeOut(0.3f);
                            foreach (var item in HeadList)
                            {
                                item.StopSteam();
                            }
                            timer = 0;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// Losing the last head shakes and flashes the mesh, adds to the achievement counter and clears
    /// IsAlive. Clearing IsAlive ends the spin, steam and burst loops.
    /// </summary>
    private void HeadDestroyed(Entity headEntity)
    {
        SteamSpinnerHead head = (SteamSpinnerHead)headEntity;
        HeadList.Remove(head);
        if (HeadList.Count == 0)
        {
            MeshFX.Shaker.Shake(0.19f, 0.45f);
            MeshFX.DamageFlash();
            IsAlive = false;
            RunnerStage.AddToAchievementCounter();
        }
    }
}
