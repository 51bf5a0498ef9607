/*
 * Drives a plains grunt flying enemy with tighter, faster elliptical circular motion than the
 * default. It randomises its fly animation on reuse and plays sound and particles on death.
 */
using UnityEngine;

public class PlainsGrunt : FlyingEnemy
{
    public override float FormationSpacingX => 2f;
    public override float StaggeredFormationSpacingX => 1.75f;
    public override float FormationSpacingY => 1f;

    protected override bool UsesCircularMotionWithFlyData => true;
    protected override float CircularMotionSpeed => 200f;
    protected override float CircularMotionRadius => 0.18f;
    protected override float CircularMotionElipseY => 2.5f;
    protected override float DeathSoundChanceDecimal => 0.6f;

    public override void RestoreFromPool()
    {
        base.RestoreFromPool();
        // A random start point in the fly animation keeps reused grunts out of step.
        Animator.Play(Constants.AnimationStates.Fly, -1, Random.value);
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        SoundPlayer.PlaySound(ExplodeSound, transform.position);
        DeathPTFX.Play();

        // Only non-pooled grunts are destroyed here, before the base death handling runs.
        if (!IsPooled)
        {
            Destroy(gameObject);
        }

        base.RunDeathAction(damageData);
    }
}
