/*
 * Plays one particle effect from an explosion and ties it to the stage. Initiate must run first,
 * because Go reads the stored RunnerStage and the collision callback fills the stored event list.
 * Go starts the particles and can add drift that follows the camera. It hands unpooled effects
 * over to timed destruction and registers nearby water triggers, so particles inside them raise
 * splashes on the found Liquid. Particle collisions spawn a pooled impact effect at each contact
 * point.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplodingPTFX : MonoBehaviour
{
    [SerializeField] private ParticleSystem PTFX;
    [SerializeField] public bool IsPartOfLightExplosion = true;
    [SerializeField] private PooledPTFXReference ExplosionPTFXRef;
    [SerializeField] private SplashSize SplashSize;
    [SerializeField] private float CameraVelocityMultiplier;
    private const float DestroyPTFXLifetimeExtra = 1f;
    private Liquid Liquid { get; set; }
    private List<ParticleCollisionEvent> CollisionEvents { get; set; }
    private RunnerStage RunnerStage { get; set; }

    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        CollisionEvents = new List<ParticleCollisionEvent>();
    }

    public void Go(bool isPooled)
    {
        PTFX.Play();

        if (CameraVelocityMultiplier > 0f)
        {
            // This is set as the velocity over lifetime, so the particles keep pace with a moving
            // camera; a multiplier of zero or below skips it.
            Vector3 velocity = RunnerStage.CameraVelocity * CameraVelocityMultiplier;

            ParticleSystem.VelocityOverLifetimeModule velOverLifetimeModule = PTFX.velocityOverLifetime;
            velOverLifetimeModule.x = velocity.x;
            velOverLifetimeModule.y = velocity.y;
            velOverLifetimeModule.z = velocity.z;
        }

        if (isPooled == false)
        {
            PTFX.transform.SetParent(null);
            // Unpooled effects are detached so they outlive their parent, then freed after their
            // longest start lifetime plus one second: a 2 s lifetime gives 3 s.
            Destroy(PTFX.gameObject, PTFX.main.startLifetime.constantMax + DestroyPTFXLifetimeExtra);
        }

        if (SplashSize != SplashSize.Tiny)
        {
            if (isPooled == true)
            {
                // A reused effect still holds the water triggers and Liquid from its last use, so
                // these are cleared before searching again.
                Liquid = null;
                while (PTFX.trigger.colliderCount > 0) PTFX.trigger.RemoveCollider(0);
            }

            // Water is searched in a 10-unit sphere centred 5 units below the effect, and trigger
            // colliders are included.
            Vector3 spherePos = PTFX.transform.position + Vector3.down * 5f;
            float sphereRadius = 10f;
            Collider[] cols = Physics.OverlapSphere(spherePos, sphereRadius, RunnerStage.ReferenceHolder.LayerMaskWater, QueryTriggerInteraction.Collide);

            if (cols != null && cols.Length > 0)
            {
                foreach (var col in cols)
                {
                    if (col.isTrigger)
                    {
                        PTFX.trigger.AddCollider(col);
                        // With several water triggers, all are registered, but Liquid ends up as
                        // the last one's component.
                        Liquid = col.GetComponent<Liquid>();
                    }
                }
            }
        }
    }

    private void OnParticleCollision(GameObject other)
    {
        if (ExplosionPTFXRef != null)
        {
            int numCollisionEvents = PTFX.GetCollisionEvents(other, CollisionEvents);

            foreach (var ev in CollisionEvents)
            {
                var point = ev.intersection;
                // One pooled impact effect is spawned per collision point, with no rotation.
                RunnerStage.CreatePooledPTFX(ExplosionPTFXRef.PooledPTFX, point, Quaternion.identity);
            }
        }
    }

    private void OnParticleTrigger()
    {
        if (SplashSize != SplashSize.Tiny && Liquid != null)
        {
            List<ParticleSystem.Particle> particles = new List<ParticleSystem.Particle>();

            int numParticlesInside = PTFX.GetTriggerParticles(ParticleSystemTriggerEventType.Inside, particles);
            // Each particle currently inside a registered water trigger splashes at its own
            // position, on every trigger callback.
            for (int i = 0; i < numParticlesInside; i++)
            {
                Liquid.Splash(SplashSize, particles[i].position);
            }
        }
    }
}
