/*
 * A pooled flying character is launched at a point and then flies along a fixed base direction.
 * Its heading swings back and forth in a wave while it rolls continuously about its facing axis.
 * LaunchWaveMotion places it through the overridable LaunchPrivate, then starts RoutineMove, which
 * steps each fixed update while the bat is alive. On each step the coroutine moves the rigidbody
 * and periodically checks for terrain overlap. Speed and wave amplitude come from virtual
 * properties, so subclasses can retune the flight.
 */
using UnityEngine;
using System.Collections;

public class Bat : Character
{
    public override Vector3 PersonalRight { get; set; }

    /// <summary>
    /// Roll in degrees about the facing axis. RoutineMove keeps it in [0, 360), and it is applied
    /// on top of the look rotation at launch and on every rotation update.
    /// </summary>
    float RollAngle { get; set; }

    /// <summary>
    /// RoutineMove draws one speed per launch from this range, in units per second.
    /// </summary>
    protected virtual float SpeedMin
    {
        get { return 4.0f; }
    }

    protected virtual float SpeedMax
    {
        get { return 9.0f; }
    }

    /// <summary>
    /// Half-amplitude of the heading swing in degrees, drawn once per launch. For example, 40 makes
    /// the heading swing between -40° and +40°.
    /// </summary>
    protected virtual float WaveAngleMin
    {
        get { return 30.0f; }
    }

    protected virtual float WaveAngleMax
    {
        get { return 45.0f; }
    }

    /// <summary>
    /// While pooled the bat is hidden and not interpolated. Its personal axes are copied from the
    /// main route, so the wave rotates about the route's forward direction.
    /// </summary>
    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        IsVisible = false;
        RB.interpolation = RigidbodyInterpolation.None;

        PersonalUp = MainRouteUp;
        PersonalRight = MainRouteRight;
        PersonalForward = MainRouteForward;
    }

    public void LaunchWaveMotion(Vector3 pos, Vector3 launchDir, Vector3 gargoyleDir, int sineDir, float waveSpeedUpDuration)
    {
        // Interpolation is off during the teleport so the rigidbody does not blend from its old
        // position, and it is restored for the flight.
        RB.interpolation = RigidbodyInterpolation.None;
        LaunchPrivate(pos, gargoyleDir);
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        StartCoroutine(RoutineMove(launchDir, sineDir, waveSpeedUpDuration));
    }

    protected virtual void LaunchPrivate(Vector3 pos, Vector3 gargoyleDir)
    {
        // Each bat gets a random uniform size between 0.8 and 1.1. Fly starts at a random
        // normalized time so bats do not flap in sync.
        float scale = Random.Range(0.8f, 1.1f);
        transform.localScale = new Vector3(scale, scale, scale);
        transform.position = pos;
        Position3D = pos;
        Animator.Play(Constants.AnimationStates.Fly, -1, Random.value); 

        RollAngle = Random.Range(0f, 360f);

        transform.rotation = Quaternion.LookRotation(gargoyleDir) * Quaternion.AngleAxis(RollAngle, Vector3.forward);
    }

    IEnumerator RoutineMove(Vector3 baseDir, float sineDir, float waveSpeedUpDuration)
    {
        // The turn rate scales with speed. For example, speed 6 gives 84°/s, so at amplitude 42°
        // one swing from 0 to the limit takes 0.5 s.
        float angle = 0f;
        float speed = Random.Range(SpeedMin, SpeedMax);
        float angleLimit = Random.Range(WaveAngleMin, WaveAngleMax);
        float turnSpeed = speed * 14f;
        float targetAngle = angleLimit * sineDir;
        float collisionCheckTimer = 0f;
        float collisionCheckInterval = 0.125f;
        float collisionRadius = 0.4f;
        float waveSpeedMultiplier = 0f;

        // With zero ramp time the wave starts at full rate, which also keeps the division by
        // waveSpeedUpDuration below from running.
        if (Mathf.Approximately(waveSpeedUpDuration, 0f))
            waveSpeedMultiplier = 1f;

        // The roll spins at 70 to 250°/s, with a random sign.
        float rotSpeed = Random.Range(70f, 250f);

        if (Random.value >= 0.5f)
            rotSpeed = -rotSpeed;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                RollAngle += rotSpeed * Time.deltaTime;

                if (RollAngle >= 360f)
                    RollAngle -= 360f;
                else if (RollAngle < 0f)
                    RollAngle += 360f;

                // Ramps the turn rate from 0 to full over waveSpeedUpDuration seconds. For
                // example, with 0.5, the first swing starts slowly and reaches full rate after
                // half a second.
                if (waveSpeedMultiplier < 1f)
                    waveSpeedMultiplier = Mathf.MoveTowards(waveSpeedMultiplier, 1f, Time.deltaTime / waveSpeedUpDuration);
                
                angle = Mathf.MoveTowards(angle, targetAngle, Time.deltaTime * turnSpeed * waveSpeedMultiplier);

                // Reaching the target flips the sign, so angle oscillates between -angleLimit and
                // +angleLimit.
                if (Mathf.Approximately(angle, targetAngle))
                {
                    sineDir = -sineDir;
                    targetAngle = angleLimit * sineDir;
                }

                // baseDir never changes. Only its rotation about PersonalForward varies, and
                // Position3D is advanced along it with the rigidbody following.
                var dir = Quaternion.AngleAxis(angle, PersonalForward) * baseDir;

                Position3D += dir * speed * Time.deltaTime;

                RB.MovePosition(Position3D);

                UpdateWaveRotation(dir);

                collisionCheckTimer += Time.deltaTime;

                // The terrain test runs every 0.125 s with a 0.4 sphere. A hit spawns the death
                // effect and removes the bat through RemoveInstantly, not RunDeathAction.
                if (collisionCheckTimer >= collisionCheckInterval)
                {
                    collisionCheckTimer = 0f;

                    var hits = Physics.OverlapSphere(Position3D, collisionRadius, RunnerStage.ReferenceHolder.LayerMaskBasicTerrain);

                    if (hits != null && hits.Length > 0)
                    {
                        RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, transform.position, Quaternion.identity);
                        RemoveInstantly();
                    }
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    protected virtual void UpdateWaveRotation(Vector3 dir)
    {
        var rot = Quaternion.LookRotation(dir) * Quaternion.AngleAxis(RollAngle, Vector3.forward);

        RB.MoveRotation(rot);
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        // A bat that leaves the active view is removed at once.
        if(!inView)
            RemoveInstantly();
    }

    protected override void UnregisterPooled()
    {
        // Interpolation is cleared before unregistering so the next launch's teleport is not
        // smoothed.
        RB.interpolation = RigidbodyInterpolation.None;

        base.UnregisterPooled();
    }

    public override void RemoveInstantly()
    {
        // Acts only while IsAlive, then also disables the animator and hides the bat.
        if (IsAlive)
        {
            base.RemoveInstantly();

            if (Animator)
                Animator.enabled = false;

            IsVisible = false;
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        if (MeshFX)
            MeshFX.StopDamageFlash();

        RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, transform.position, Quaternion.identity);
        SoundPlayer.PlaySound(DeathSound, transform.position);

        IsVisible = false;

        // Only about half of deaths also break the bat into parts.
        if (Random.value > 0.5f)
            ExplodeParts(damageData, false);
    }
}
