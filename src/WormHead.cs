/*
 * Adds pincer animation, an entrance sound and terrain interaction to a worm's head segment. All
 * pincer motion goes through PincerAngle. Snapping, the eased open/close coroutine and the jitter
 * coroutine each change it and then call SetPincersFromAngle, which writes it, scaled per pincer,
 * onto one Euler axis of each pincer transform. Non-lethal hits are passed to the parent worm
 * through HeadDamaged, and touching a collapsing tower or destructible terrain sets it off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WormHead : WormSegment
{
    [SerializeField]
    private List<PincerData> PincerList;
    [SerializeField]
    private float PincerRestingAngle = 30f;
    [SerializeField]
    private float PincerOpenAngle = 45f;
    [SerializeField]
    private float PincerClosedAngle;
    [SerializeField]
    private SoundData[] BiteSounds;
    [SerializeField]
    private Collider EnemyAttackCollider;
    [SerializeField]
    private SoundData EntranceSound;

    protected override bool IsHead { get { return true; } }

    private float PincerAngle { get; set; }
    private bool PincerJittering { get; set; }
    public int BiteSoundId { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        if (EnemyAttackCollider != null)
        {
            // Stops the head's first hit collider from colliding with its own attack collider.
            Physics.IgnoreCollision(HitColliders[0].Collider, EnemyAttackCollider);
        }

        PincerAngle = PincerRestingAngle;

        base.Initiate(runnerStage);
    }

    protected override void InActiveViewForFirstTime()
    {
        base.InActiveViewForFirstTime();

        if (EntranceSound)
        {
            SoundPlayer.PlaySound(EntranceSound);
        }
    }

    // :: Pincer

    public override void StartPincerJitter()
    {
        PincerJittering = true;
        StartCoroutine(RoutinePincerJitter());
    }

    public override void StopPincerJitter()
    {
        PincerJittering = false;
    }

    private IEnumerator RoutinePincerJitter()
    {
        // Jitter swings 3 degrees either side of the open angle at 100 degrees per second. With an
        // open angle of 45 it moves between 42 and 48, taking 0.06 s per sweep, after first
        // travelling from the current angle.
        float jitterAngleUpper = PincerOpenAngle + 3f;
        float jitterAngleLower = PincerOpenAngle - 3f;
        float jitterSpeed = 100f;
        bool isOpening = true;

        while (PincerJittering)
        {
            if (Stage.CanUpdate)
            {
                if (isOpening)
                {
                    PincerAngle = Mathf.MoveTowards(PincerAngle, jitterAngleUpper, Time.deltaTime * jitterSpeed);
                    // MoveTowards lands exactly on its target, so this approximate check flips the
                    // direction.
                    if (Mathf.Approximately(PincerAngle, jitterAngleUpper))
                    {
                        isOpening = false;
                    }
                }
                else
                {
                    PincerAngle = Mathf.MoveTowards(PincerAngle, jitterAngleLower, Time.deltaTime * jitterSpeed);
                    if (Mathf.Approximately(PincerAngle, jitterAngleLower))
                    {
                        isOpening = true;
                    }
                }

                SetPincersFromAngle();
            }
            yield return null;
        }
    }

    public override void OpenPincers(bool open, float duration = 0f)
    {
        // A zero duration snaps the pincers instead of animating them, which also keeps
        // RoutineOpenPincers from dividing by zero.
        if (Mathf.Approximately(duration, 0f))
        {
            PincerAngle = open ? PincerOpenAngle : PincerClosedAngle;
            SetPincersFromAngle();
            return;
        }

        if (open)
        {
            StartCoroutine(RoutineOpenPincers(PincerOpenAngle, duration, EaseType.EaseOutQuad));
        }
        else
        {
            // BiteSoundId indexes BiteSounds and has to be in range.
            SoundPlayer.PlaySound(BiteSounds[BiteSoundId], transform.position);
            StartCoroutine(RoutineOpenPincers(PincerClosedAngle, duration, EaseType.EaseInQuad));
        }
    }

    private IEnumerator RoutineOpenPincers(float targetAngle, float duration, EaseType easeType)
    {
        // Animates from wherever the pincers are now, and stops early if the head dies.
        float startAngle = PincerAngle;
        float timer = 0f;

        while (IsAlive && timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

                float easedTimer = Calculations.GetEaseValue(timer, easeType);

                PincerAngle = Mathf.Lerp(startAngle, targetAngle, easedTimer);

                SetPincersFromAngle();
            }
            yield return null;
        }
    }

    private void SetPincersFromAngle()
    {
        foreach (PincerData p in PincerList)
        {
            // The per-pincer multiplier scales the shared angle; e.g. a multiplier of -1 mirrors
            // it.
            float angle = PincerAngle * p.AngleMultiplier;

            Transform pincerTrans = p.PincerTrans;

            // Only the configured axis is replaced; the other two keep their current values.
            Vector3 localEulerAngles = pincerTrans.transform.localEulerAngles;

            switch (p.AxisType)
            {
                case TransformAxisType.X: localEulerAngles.x = angle; break;
                case TransformAxisType.Y: localEulerAngles.y = angle; break;
                case TransformAxisType.Z: localEulerAngles.z = angle; break;
            }

            pincerTrans.transform.localEulerAngles = localEulerAngles;
        }
    }

    // :: Settings

    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);

        if (EnemyAttackCollider != null)
        {
            EnemyAttackCollider.gameObject.SetActive(com);
        }
    }

    // :: Events

    protected override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col);

        // Only the touched collider's parent object is checked. A collapsing tower takes priority
        // and skips the terrain check.
        if (col.transform.parent != null)
        {
            CollapsingTower p_collapsingTower = col.transform.parent.gameObject.GetComponent<CollapsingTower>();
            if (p_collapsingTower)
            {
                p_collapsingTower.Trigger();
                return;
            }
        }

        if (col.transform.parent != null)
        {
            DestructibleTerrain p_destructibleTerrain = col.transform.parent.gameObject.GetComponent<DestructibleTerrain>();
            if (p_destructibleTerrain)
            {
                p_destructibleTerrain.Explode();
            }
        }
    }

    // :: Damage

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);

        // Lets the worm react to head hits; JellyWorm, for example, loses speed.
        Parent.HeadDamaged(damageData);
    }

    // :: Death

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // Ends a running jitter loop on its next frame.
        PincerJittering = false;
    }
}
