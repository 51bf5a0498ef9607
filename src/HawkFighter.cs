/*
 * Sets up a laser-firing flying enemy on top of its angled-attacker base, with fixed formation
 * spacing and attack timings, one pooled laser per FireShot call, an aim rotation that pitches and
 * rolls together, engine particles and a boost light that follow the engine mode, effect release
 * when unregistered, and a burst of parts on death.
 */
using UnityEngine;

public class HawkFighter : FlyingEnemyAngledAttacker
{
    [SerializeField] private ParticleSystem[] EnginePTFX = default;
    [SerializeField] private FlickeringLight BoostPTFX = default;
    [SerializeField] private ParticleSystem ExplodingBitsPTFX = default;

    /// <summary>
    /// Roll is 1.2 times the aim pitch, and the same factor widens FormationSpacingY to 1.2.
    /// </summary>
    private const float RotRollMultiplier = 1.2f;

    public override float FormationSpacingX
    {
        get { return 2.0f; }
    }

    public override float StaggeredFormationSpacingX
    {
        get { return 1.5f; }
    }

    public override float FormationSpacingY
    {
        get { return 1.0f * RotRollMultiplier; }
    }

    protected override float AfterAttackTime
    {
        get { return 0.7f; }
    }

    protected override float AttackDelayTime
    {
        get { return 1.5f; }
    }

    protected override int VolleyTotal
    {
        get { return 3; }
    }

    protected override float AimAngleLimit
    {
        get { return 50.0f; }
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        BoostPTFX.Initiate();
    }

    public override void RestoreFromPool()
    {
        base.RestoreFromPool();
    }

    protected override void FireShot(FlyingEnemyAttackType attackType, int shotCount)
    {
        // attackType and shotCount are not used; each call spawns one HawkLaser from the turret.
        RunnerStage.FirePooledProjectile(PooledProjectileType.HawkLaser, TurretPoint, TurretDir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed);
    }

    protected override Quaternion GetAttackAimRotationTarget(Quaternion baseRot, float aimAngleTarget)
    {
        // For an aim angle of 20, the result pitches 20 degrees about local X, then rolls 24
        // degrees about local Z, both applied after baseRot.
        return baseRot * Quaternion.AngleAxis(aimAngleTarget, Vector3.right) * Quaternion.AngleAxis(aimAngleTarget * RotRollMultiplier, Vector3.forward);
    }

    protected override void SetEngineMode(FlyingEnemyEngineMode engineMode)
    {
        // Acts only on a real change: all particles are stopped first, then restarted only for On
        // or HighSpeed.
        if (engineMode != EngineMode)
        {
            foreach (var particle in EnginePTFX)
            {
                particle.Stop();
            }
            // EngineMode still holds the previous mode here, because it is updated at the end, so
            // the boost light fades out only when leaving HighSpeed.
            if(EngineMode == FlyingEnemyEngineMode.HighSpeed)
            {
                BoostPTFX.FadeOutLight(0.15f);
            }


            // Modes other than On and HighSpeed leave all engine particles stopped.
            switch (engineMode)
            {
                case FlyingEnemyEngineMode.On:
                case FlyingEnemyEngineMode.HighSpeed:
                    foreach (var particle in EnginePTFX)
                    {
                        particle.Play();
                    }
                    if (engineMode == FlyingEnemyEngineMode.HighSpeed)
                    {
                        BoostPTFX.FadeInLight(0.15f);
                    }
                    break;
            }
            EngineMode = engineMode;
        }
    }


    #region Death

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();
        // A non-pooled enemy hands its effects off to linger for 1.5 s for the boost light and 1.0
        // s for the engines; a pooled one just stops the boost.
        if (!IsPooled)
        {
            ReleasePTFX(BoostPTFX, 1.5f);
            foreach (var particle in EnginePTFX)
            {
                ReleasePTFX(particle, 1.0f);
            }
        }
        else
        {
            BoostPTFX.Stop();
        }
    }


    #endregion Death

    #region Attack

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);
        if (damageData.ImpactLevel == ImpactLevelType.Powerful)
        {
            // A powerful non-lethal hit knocks the fighter along PersonalRight at camera speed
            // plus 4, so a CamSpeed of 6 gives 10.
            Velocity = PersonalRight * (RunnerStage.CamSpeed + 4.0f);
        }
    }

    #endregion Attack

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        ExplodingBitsPTFX.Play();
        ExplodeParts(damageData);
    }
}
