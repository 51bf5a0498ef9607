/*
 * Drives a jet bike enemy that uses the base angled attack for the Ranged type and, for every
 * other type, keeps pace while a timed routine fires a two-missile volley. It also maps engine
 * modes to engine particles and a boost light, and breaks into parts on death.
 */
using System.Collections;
using UnityEngine;

public class JetBike : FlyingEnemyAngledAttacker
{
    [SerializeField] private ParticleSystem[] EnginePTFX;
    [SerializeField] private FlickeringLight BoostPTFX;
    [SerializeField] private SoundData FireSound;
    [SerializeField] private Transform RocketLauncherTurret;

    public override float FormationSpacingX => 2f;
    public override float StaggeredFormationSpacingX => 1.5f;
    public override float FormationSpacingY => 1.2f;

    protected override float AttackDelayTime => 1f;

    protected override int VolleyTotal => 2;

    protected override void RunAttackAction(FlyingEnemyAttackType attackType, FlyingEnemyActivityData previousActivityData)
    {
        // Only Ranged uses the base angled attack. Every other attack type keeps pace with the
        // player and runs the missile routine.
        if (attackType == FlyingEnemyAttackType.Ranged)
        {
            base.RunAttackAction(attackType, previousActivityData);
        }
        else
        {
            RunKeepUpMovement(previousActivityData);
            StartCoroutine(RoutineUpdateRocketAttack());
        }
    }

    protected override void FireShot(FlyingEnemyAttackType attackType, int shotCount)
    {
        // A shotCount of 0 or less fires a plasma bolt from the main turret with a sound; every
        // later shot launches a missile from the rocket launcher.
        if (shotCount < 1)
        {
            SoundPlayer.PlaySound(FireSound, transform.position);
            RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardPlasmaBolt, TurretPoint, TurretDir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed, false);
        }
        else
        {
            RunnerStage.FirePooledProjectile(PooledProjectileType.JetBikeMissile, RocketLauncherTurret.transform.position, RocketLauncherTurret.transform.forward, PersonalForward, RocketLauncherTurret, AttackerType.Enemy, 0f, true);
        }
    }

    /// <summary>
    /// Runs a three-stage timer. It waits 0.8 s, then fires one missile every 0.4 s until two are
    /// out, then waits 1 s. That puts the missiles at 1.2 s and 1.6 s of updating time, and the
    /// routine ends at 2.6 s.
    /// </summary>
    private IEnumerator RoutineUpdateRocketAttack()
    {
        float timer = 0f;
        int state = 0;
        int volleyTotal = 2;
        float fireWaitTime = 0.8f;

        while (IsAlive && state < 3)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:

                        if (timer >= fireWaitTime)
                        {
                            timer = 0f;
                            state++;
                        }

                        break;

                    case 1:

                        if (timer >= 0.4f)
                        {
                            timer = 0f;
                            volleyTotal--;
                            // Each missile is tilted up to 5 degrees either way about
                            // PersonalForward so the two do not fly the same line.
                            Vector3 dir = Quaternion.AngleAxis(Random.Range(-5f, 5f), PersonalForward) * RocketLauncherTurret.transform.forward;
                            Projectile missile = RunnerStage.FirePooledProjectile(PooledProjectileType.JetBikeMissile, RocketLauncherTurret.transform.position, dir, PersonalForward, RocketLauncherTurret, AttackerType.Enemy, 0f, true);

                            // The pool can return null, and in that case the missile speed
                            // settings are skipped.
                            if (missile != null)
                            {
                                ProjectileHoming homingMissile = missile.GetComponent<ProjectileHoming>();
                                // Zero rotation speeds stop the homing component from steering, so
                                // the missile holds its launch direction.
                                homingMissile.SetRotationSpeeds(0f, 0f);
                                homingMissile.SetMovementSpeeds(25f, 6f);
                            }

                            if (volleyTotal == 0)
                            {
                                state++;
                            }
                        }

                        break;

                    case 2:

                        if (timer >= 1f)
                        {
                            timer = 0f;
                            state++;
                        }

                        break;
                }
            }

            yield return null;
        }

        // Keep-up movement is only switched off if the bike survived the volley.
        if (IsAlive)
        {
            KeepUpActive = false;
        }

        yield break;
    }

    protected override void SetEngineMode(FlyingEnemyEngineMode engineMode)
    {
        // Repeating the current mode does nothing. Otherwise all engine particles stop first, so
        // any mode other than On or HighSpeed leaves them stopped.
        if (engineMode != EngineMode)
        {
            foreach (ParticleSystem ptfx in EnginePTFX)
            {
                ptfx.Stop();
            }

            // EngineMode still holds the previous mode here, so the boost light fades out only
            // when leaving HighSpeed.
            if (EngineMode == FlyingEnemyEngineMode.HighSpeed)
            {
                BoostPTFX.FadeOutLight(0.15f);
            }

            switch (engineMode)
            {
                case FlyingEnemyEngineMode.On:

                    foreach (ParticleSystem ptfx in EnginePTFX)
                    {
                        ptfx.Play();
                    }

                    break;

                case FlyingEnemyEngineMode.HighSpeed:

                    foreach (ParticleSystem ptfx in EnginePTFX)
                    {
                        ptfx.Play();
                    }

                    if (engineMode == FlyingEnemyEngineMode.HighSpeed)
                    {
                        BoostPTFX.FadeInLight(0.15f);
                    }

                    break;
            }

            // The new mode is stored last so the leaving check above reads the old value.
            EngineMode = engineMode;
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        // Parts are exploded after the base death handling has run.
        ExplodeParts(damageData, false);
    }
}
