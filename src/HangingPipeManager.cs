/*
 * Builds and animates hinged pipes hanging from a parent character. SetupHangingPipes replaces
 * each child marker under ConnectedPipeHolder with a hinged pipe connected to the parent's
 * rigidbody. GeneratePlaceholderPipes parents new markers under that holder in two rings, so it
 * must run before setup for those markers to become pipes. Pulse speed and bone scale can be set
 * at once or blended over time. These setters walk the pipe list, so they need setup to have run.
 * BreakApart flings the pipes outwards, and ClearPipes destroys them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HangingPipeManager : MonoBehaviour
{
    [SerializeField]
    private Character Parent;

    [SerializeField]
    private GameObject HingedPipeObj;

    [SerializeField]
    private Transform ConnectedPipeHolder;

    [SerializeField]
    private GameObject PlaceholderPipeObj;

    [SerializeField]
    private float GeneratePipeUpperAngleOffset;

    [SerializeField]
    private float GeneratePipeLowerAngleOffset;

    [SerializeField]
    private float PulsateBoneScaleMin = 0.8f;

    [SerializeField]
    private float PulsateBoneScaleMax = 1.4f;

    [SerializeField]
    private float PulsateSpeed = 0.4f;

    [SerializeField]
    private float PipeStartDistance = 1f;

    [SerializeField]
    private float TotalPipeLength = 14f;

    [SerializeField]
    private int GeneratePipeUpperTotal = 6;

    [SerializeField]
    private int GeneratePipeLowerTotal = 6;

    [SerializeField]
    private float GeneratePipeAngle = 45f;

    [SerializeField]
    private float PlaceholderPipeDistance = 7f;

    /// <summary>
    /// Null until SetupHangingPipes runs.
    /// </summary>
    private List<HingedPipe> HangingPipeList { get; set; }

    public void SetupHangingPipes()
    {
        HangingPipeList = new List<HingedPipe>();
        for (int i = 0; i < ConnectedPipeHolder.childCount; i++)
        {
            Transform child = ConnectedPipeHolder.GetChild(i);
            // Outward direction from the parent centre to the marker. The pipe is anchored
            // PipeStartDistance along it and ends PipeStartDistance + TotalPipeLength out, which
            // is 1 and 15 with the defaults.
            Vector3 direction = Calculations.GetDirBetween2Vectors(Parent.CentralPoint, child.transform.position);
            HingedPipe hingedPipe = Object.Instantiate(HingedPipeObj, child.transform.position, child.transform.rotation).GetComponent<HingedPipe>();
            Vector3 targetWorld = Parent.CentralPoint + direction * PipeStartDistance;
            Vector3 position = Parent.CentralPoint + direction * (PipeStartDistance + TotalPipeLength);
            hingedPipe.Connect(targetWorld, Parent.RB, position);
            // Phase offsets of 0.3 per pipe keep the pulses out of step.
            hingedPipe.PulsatingPipe.StartPulsate((float)i * 0.3f, PulsateSpeed);
            // The marker is hidden once a pipe has taken its place.
            child.gameObject.SetActive(value: false);
            HangingPipeList.Add(hingedPipe);
        }
    }

    public void BreakApart()
    {
        foreach (HingedPipe hangingPipe in HangingPipeList)
        {
            hangingPipe.PulsatingPipe.StopPulsate(1f);
            // Flattened outward push of 20–35 plus a sideways push of 7–12 along the parent's
            // right, randomised per pipe.
            Vector3 breakForce = Calculations.GetFlattenedDirBetween2Vectors(Parent.CentralPoint, hangingPipe.transform.position) * Random.Range(20f, 35f) + Parent.PersonalRight * Random.Range(7f, 12f);
            hangingPipe.BreakAtFront(breakForce);
        }
    }

    public void ClearPipes()
    {
        if (HangingPipeList != null)
        {
            foreach (HingedPipe hangingPipe in HangingPipeList)
            {
                // Destroyed after 1 s, but the list is cleared at once, so later updates no longer
                // reach these pipes.
                Object.Destroy(hangingPipe.gameObject, 1f);
            }
            HangingPipeList.Clear();
        }
    }

    public void GeneratePlaceholderPipes()
    {
        // With 6 upper pipes the spacing is 60 degrees, starting at the upper offset.
        float upperSpacing = 360f / (float)GeneratePipeUpperTotal;
        Vector3 position = ConnectedPipeHolder.transform.position;
        int angleSlot = 0;
        // Pitches alternate between 40 and 50 degrees with the default angle of 45.
        float[] pitchArray = new float[2] { GeneratePipeAngle - 5f, GeneratePipeAngle + 5f };
        for (int i = 0; i < GeneratePipeUpperTotal; i++)
        {
            // The negative pitch about the right axis tilts the upper ring upward. The lower ring
            // uses a positive pitch and so tilts downward.
            Quaternion upperRotation = Quaternion.AngleAxis(GeneratePipeUpperAngleOffset + (float)i * upperSpacing, Vector3.up) * Quaternion.AngleAxis(0f - pitchArray[angleSlot], Vector3.right);
            // The extra -90 degrees about x turns the placeholder's local up axis back toward the
            // holder.
            Object.Instantiate(PlaceholderPipeObj, position + upperRotation * Vector3.forward * PlaceholderPipeDistance, upperRotation * Quaternion.AngleAxis(-90f, Vector3.right)).transform.SetParent(ConnectedPipeHolder.transform);
            angleSlot++;
            if (angleSlot == pitchArray.Length)
            {
                angleSlot = 0;
            }
        }
        // Starting the lower ring at slot 1 gives its first pipe the larger pitch, opposite to the
        // upper ring.
        angleSlot = 1;
        float lowerSpacing = 360f / (float)GeneratePipeLowerTotal;
        for (int j = 0; j < GeneratePipeLowerTotal; j++)
        {
            Quaternion lowerRotation = Quaternion.AngleAxis(GeneratePipeLowerAngleOffset + (float)j * lowerSpacing, Vector3.up) * Quaternion.AngleAxis(pitchArray[angleSlot], Vector3.right);
            Object.Instantiate(PlaceholderPipeObj, position + lowerRotation * Vector3.forward * PlaceholderPipeDistance, lowerRotation * Quaternion.AngleAxis(-90f, Vector3.right)).transform.SetParent(ConnectedPipeHolder.transform);
            angleSlot++;
            if (angleSlot == pitchArray.Length)
            {
                angleSlot = 0;
            }
        }
    }

    public void ChangePulsateSpeed(float newPulsateSpeed, float duration)
    {
        // A near-zero duration applies at once; any other duration blends through a coroutine.
        if (Mathf.Approximately(duration, 0f))
        {
            PulsateSpeed = newPulsateSpeed;
            UpdatePipePulsateSpeed();
        }
        else
        {
            StartCoroutine(RoutineChangePulsateSpeed(newPulsateSpeed, duration));
        }
    }

    private IEnumerator RoutineChangePulsateSpeed(float newPulsateSpeed, float duration)
    {
        float timer = 0f;
        float pulsateSpeedStart = PulsateSpeed;
        // MoveTowards clamps the timer at exactly 1, so the final value equals the target. With a
        // 2 s duration, the speed is halfway after 1 s. The blend pauses while the stage can't
        // update.
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                PulsateSpeed = Mathf.Lerp(pulsateSpeedStart, newPulsateSpeed, timer);
                UpdatePipePulsateSpeed();
            }
            yield return null;
        }
    }

    private void UpdatePipePulsateSpeed()
    {
        foreach (HingedPipe hangingPipe in HangingPipeList)
        {
            hangingPipe.PulsatingPipe.PulsateSpeed = PulsateSpeed;
        }
    }

    public void ChangePulsateBoneScales(float min, float max, float duration = 0f)
    {
        if (Mathf.Approximately(duration, 0f))
        {
            PulsateBoneScaleMin = min;
            PulsateBoneScaleMax = max;
            UpdatePulsateBoneScale();
        }
        else
        {
            StartCoroutine(RoutineChangePulsateBoneScales(min, max, duration));
        }
    }

    /// <summary>
    /// Blends both bounds together in the same way as the speed. At a timer of 0.5, moving from
    /// 0.8–1.4 to 1.0–2.0 gives 0.9–1.7.
    /// </summary>
    private IEnumerator RoutineChangePulsateBoneScales(float min, float max, float duration)
    {
        float timer = 0f;
        float pulsateBoneScaleStartMin = PulsateBoneScaleMin;
        float pulsateBoneScaleStartMax = PulsateBoneScaleMax;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                PulsateBoneScaleMin = Mathf.Lerp(pulsateBoneScaleStartMin, min, timer);
                PulsateBoneScaleMax = Mathf.Lerp(pulsateBoneScaleStartMax, max, timer);
                UpdatePulsateBoneScale();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Pushes the current min and max to every pipe; called each blend step or once for an instant
    /// change.
    /// </summary>
    public void UpdatePulsateBoneScale()
    {
        foreach (HingedPipe hangingPipe in HangingPipeList)
        {
            hangingPipe.PulsatingPipe.UpdatePulsateBoneScale(PulsateBoneScaleMin, PulsateBoneScaleMax);
        }
    }
}
