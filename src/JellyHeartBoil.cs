/*
 * Drives a destructible growth that comes back again and again on the heart. After Initiate it is
 * hidden, inert and not alive, which lets the heart's spawning routine start its countdown.
 * GrowBoil revives it at a given local pose and runs RoutineGrow, which eases the bone and eye up
 * to full scale. On death it disables its colliders, shrinks and hides through the same coroutine,
 * and calls Parent.BoilDestroyed to damage the heart. UpdateLate keeps the eye pinned to the
 * bone's tip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellyHeartBoil : Character
{
    #region Serialized Variables

    [SerializeField] JellyHeart Parent;
    [SerializeField] Transform EyeTrans;
    [SerializeField] Transform BoneBase;
    [SerializeField] Transform BoneEnd;
    [SerializeField] SoundData EmergeSound;
    [SerializeField] SoundData RetreatSound;
    [SerializeField] ParticleSystem PTFX;
    [SerializeField] ParticleSystem BurstPTFX;

    #endregion

    #region Local Variables

    /// <summary>
    /// Smallest scale the boil grows from and shrinks to.
    /// </summary>
    const float ScaleStart = 0.05f;
    const float BoneLengthMult = 1.4f;
    /// <summary>
    /// Started by name so that RunDeathAction can stop a running grow by the same name.
    /// </summary>
    const string ROUTINE_GROW = "RoutineGrow";

    #endregion

    #region Properties

    /// <summary>
    /// Makes the point-of-interest camera cue appear only after the first full grow.
    /// </summary>
    bool HasAppearedForFirstTime { get; set; }
    float BaseScale { get; set; }
    float Scale { get; set; }

    #endregion

    #region Overrides from Character

    /// <summary>
    /// Keeps the boil registered after death so that it can be grown again.
    /// </summary>
    protected override bool UnregisterOnDeath { get { return false; } }
    protected override bool CheckIfInViewAfterDeath { get { return true; } }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        IsVisible = false;
        Animator.enabled = false;
        BaseScale = 1f;
        EnableAllColliders(false);
        IsAlive = false;
    }

    public void GrowBoil(Vector3 pos, Vector3 rot)
    {
        IsAlive = true;
        IsVisible = true;
        Animator.enabled = true;
        PTFX.Play();
        SoundPlayer.PlaySound(EmergeSound);
        HP = HPMax;

        transform.localPosition = pos;
        transform.localEulerAngles = rot;
        Scale = ScaleStart;
        UpdateScale();

        // true means grow; RunDeathAction starts the same routine with false to shrink.
        StartCoroutine(ROUTINE_GROW, true);
    }

    /// <summary>
    /// Grows over 0.55 s or shrinks over 0.8 s, moving linearly and then easing the value into
    /// Scale. The shrink path ends by hiding the boil.
    /// </summary>
    IEnumerator RoutineGrow(bool growing)
    {
        float scale = ScaleStart;
        float scaleTarget = 1f;
        float duration = 0.55f;

        if (!growing)
        {
            scale = 1f;
            scaleTarget = ScaleStart;
            duration = 0.8f;
        }

        EnableAllColliders(true);

        // Exact comparison ends the loop, because MoveTowards lands exactly on its target.
        while (scale != scaleTarget)
        {
            if (Stage.CanUpdate)
            {
                scale = Mathf.MoveTowards(scale, scaleTarget, Time.deltaTime / duration);
                Scale = Calculations.GetEaseValue(scale, EaseType.EaseInOutSine);
                UpdateScale();
            }

            yield return null;
        }

        if (growing)
        {
            if (IsAlive && !HasAppearedForFirstTime)
            {
                HasAppearedForFirstTime = true;
                StartCoroutine(RoutineShowPointOfInterest());
            }
        }
        else
        {
            IsVisible = false;
        }
    }

    IEnumerator RoutineShowPointOfInterest()
    {
        yield return new WaitForSeconds(0.5f);

        if (IsAlive)
        {
            RunnerStage.ShowPointOfInterest(CentralPointTrans, 1.6f);
        }
    }

    void UpdateScale()
    {
        float finalScale = Scale * BaseScale;
        // The bone is stretched only along x, 1.4 times the eye's scale.
        BoneBase.transform.localScale = new Vector3(finalScale * BoneLengthMult, 1, 1);
        EyeTrans.transform.localScale = new Vector3(finalScale, finalScale, finalScale);
    }

    public override void UpdateLate()
    {
        EyeTrans.transform.position = BoneEnd.transform.position;
        // The eye faces along the bone tip's negative right axis.
        EyeTrans.transform.rotation = Quaternion.LookRotation(-BoneEnd.transform.right);
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        EnableAllColliders(false);
        Explode();
        SoundPlayer.PlaySound(RetreatSound);
        RunnerStage.ShakeCamera(0.18f, 0.24f, null);
        BurstPTFX.Play();
        PTFX.Stop();
        // Stops any grow in progress first, so the two runs don't both write Scale.
        StopCoroutine(ROUTINE_GROW);
        StartCoroutine(ROUTINE_GROW, false);
        Parent.BoilDestroyed();
    }

    #endregion
}
