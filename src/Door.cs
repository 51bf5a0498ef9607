/*
 * Opens and closes a door made of rotating elements, with a blocking collider that switches state
 * at once while the visual animation follows. Instant methods snap the elements. Open and Close
 * restart one named coroutine that lerps every element between its closed and open rotations.
 * Finishing a close shakes the camera and plays a slam sound.
 */
using UnityEngine;
using System.Collections;

public class Door : AreaDependant
{
    [SerializeField]
    private float OpenDuration = 0.25f;
    [SerializeField]
    private DoorElement[] DoorElementArray;
    [SerializeField]
    private Collider Collider;
    /// <summary>
    /// Serialized as the starting state. Initiate applies it only when it is true, leaving a closed
    /// door in its authored pose.
    /// </summary>
    [SerializeField]
    private bool IsOpen;

    [SerializeField]
    private SoundData SlamShutSound;

    /// <summary>
    /// The coroutine is started and stopped by name, which lets a new Open or Close cancel one
    /// already running.
    /// </summary>
    private const string ROUTINE_OPEN = "RoutineOpen";

    #region Initiate

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        if (this.IsOpen)
        {
            this.OpenInstant();
        }
    }

    #endregion

    #region Open / Close

    public void OpenInstant()
    {
        this.IsOpen = true;
        this.Collider.gameObject.SetActive(false);
        foreach (var element in this.DoorElementArray)
        {
            element.SetOpen();
        }
    }

    public void CloseInstant()
    {
        this.IsOpen = false;
        this.Collider.gameObject.SetActive(true);
        foreach (var element in this.DoorElementArray)
        {
            element.SetClosed();
        }
    }

    public void Open()
    {
        this.IsOpen = true;
        // The collider is disabled immediately, so the way is passable before the animation
        // finishes.
        this.Collider.gameObject.SetActive(false);
        this.StopCoroutine(ROUTINE_OPEN);
        this.StartCoroutine(ROUTINE_OPEN, true);
    }

    public void Close()
    {
        this.IsOpen = false;
        // The collider blocks immediately on Close, ahead of the closing animation.
        this.Collider.gameObject.SetActive(true);
        this.StopCoroutine(ROUTINE_OPEN);
        this.StartCoroutine(ROUTINE_OPEN, false);
    }
    
    private IEnumerator RoutineOpen(bool opening)
    {
        float timer = 0f;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / this.OpenDuration);

                float progress = timer;
                if (!opening)
                {
                    // When closing, progress runs from 1 down to 0, so the elements move from open
                    // back to closed.
                    progress = 1f - timer;
                }

                foreach (var element in this.DoorElementArray)
                {
                    element.SetOpenValue(progress);
                }
            }

            yield return null;
        }

        // Slam feedback happens only at the end of a closing animation that is not cut short by
        // another Open or Close.
        if (!opening)
        {
            this.RunnerStage.ShakeCamera(0.15f, 0.2f);
            this.SoundPlayer.PlaySound(this.SlamShutSound, this.transform.position);
        }
    }

    #endregion
}
