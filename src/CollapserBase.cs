/*
 * Runs the shared shake sequence for a structure that collapses once triggered, then hands off to
 * a Collapse hook that subclasses override. Initiate records the base structure's resting local
 * position. Trigger starts the shake coroutine and moves the trigger collider to the Default
 * layer. The coroutine jitters the base structure around that position, restores it, stops the
 * particles and calls Collapse. Initiate must run before Trigger, because the shake offsets and
 * the final reset both use the recorded position.
 */
using UnityEngine;
using System.Collections;

public class CollapserBase : RouteDependant
{
    [SerializeField]
    protected Rigidbody RB;

    [SerializeField]
    private Collider TriggerCollider;
    [SerializeField]
    private float ShakeTime = 1f;

    [SerializeField]
    public Transform BaseStructure;
    [SerializeField]
    private Shaker Shaker;
    [SerializeField]
    private SoundData ShakeSound;
    [SerializeField]
    private ParticleSystem ShakePTFX;

    [SerializeField]
    protected SoundData FallSound;
    [SerializeField]
    public SoundData SmashSound;

    #region Properties

    /// <summary>
    /// Resting local position of BaseStructure, captured in Initiate and returned to after the
    /// shake.
    /// </summary>
    private Vector3 BaseLocalPos { get; set; }
    /// <summary>
    /// Latches after the first Trigger, so repeated calls never start a second shake.
    /// </summary>
    private bool HasBeenTriggered { get; set; }

    #endregion

    #region Initiate

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        this.BaseLocalPos = this.BaseStructure.transform.localPosition;
    }

    #endregion

    public void Trigger()
    {
        if (!this.HasBeenTriggered)
        {
            this.StartCoroutine(this.RoutineShake());
            if (this.TriggerCollider != null)
            {
                // Moving the trigger collider to the Default layer means it no longer behaves as
                // the trigger layer it had before.
                this.TriggerCollider.gameObject.layer = Constants.Layers.Default;
            }
            this.HasBeenTriggered = true;
        }
    }

    private IEnumerator RoutineShake()
    {
        this.RunnerStage.SoundPlayer.PlaySound(this.ShakeSound);

        this.Shaker.Shake(0.2f, this.ShakeTime);

        if (this.ShakePTFX != null)
        {
            this.ShakePTFX.Play();
        }

        // The timer runs from 0 to 1 in steps of deltaTime / ShakeTime. With ShakeTime 2, that is
        // about two seconds of frames in which Stage.CanUpdate is true; paused frames do not
        // advance it.
        float timer = 0f;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / this.ShakeTime);
                // The shaker's 2D offset is applied on the horizontal X and Z axes, so the
                // structure wobbles sideways without rising or sinking.
                this.BaseStructure.transform.localPosition = this.BaseLocalPos + new Vector3(this.Shaker.ShakeOffset.x, 0f, this.Shaker.ShakeOffset.y);
            }

            yield return null;
        }

        // Snaps back to the exact resting position so no shake offset is left over before
        // Collapse.
        this.BaseStructure.transform.localPosition = this.BaseLocalPos;

        if (this.ShakePTFX != null)
        {
            this.ShakePTFX.Stop();
        }

        this.Collapse();
    }


    /// <summary>
    /// Empty in the base class, so a subclass that doesn't override it only shakes.
    /// </summary>
    protected virtual void Collapse()
    { }
}
