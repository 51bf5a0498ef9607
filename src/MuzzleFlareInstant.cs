/*
 * Plays a one-shot muzzle flare and keeps it moving with whatever it is attached to until its time
 * runs out. Go fires the optional flash of light, plays the particle system and then hands over to
 * the base flare. For pooled flares, Go first copies the stage camera velocity into the horizontal
 * velocity-over-lifetime of the extra particle systems. Each frame, Update moves the flare by the
 * parent's scaled movement, or switches to camera following once there is no parent. After
 * Lifespan seconds a pooled flare switches itself off, and any other flare destroys its game
 * object.
 */
using UnityEngine;

public class MuzzleFlareInstant : MuzzleFlare
{
    [SerializeField]
    private ParticleSystem PTFX = null;

    [SerializeField]
    private InheritCameraVelocityPTFXData[] InheritCameraVelocityPTFX = null;

    [SerializeField]
    private FlashOfLight FlashOfLight = null;

    [SerializeField]
    private float Lifespan = 1.0f;

    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);

        // A pooled flare is stopped here, so it stays idle from creation until its first Go.
        PTFX.Stop();
    }

    public override void Go(Transform parent, Vector3 pos, Quaternion rot, RunnerStage runnerStage)
    {
        if (FlashOfLight)
        {
            FlashOfLight.Go();
        }

        // Only pooled flares copy camera velocity, so each reuse picks up the velocity at the
        // moment of firing.
        if (IsPooled && InheritCameraVelocityPTFX != null)
        {
            foreach(InheritCameraVelocityPTFXData data in InheritCameraVelocityPTFX)
            {
                Vector3 velocity = runnerStage.CameraVelocity * data.CameraVelocityMultiplier;

                // Particle modules write through to their particle system, so setting x and z on
                // this local copy changes the effect; y is left as authored.
                var ptfx_velocity = data.PTFX.velocityOverLifetime;
                ptfx_velocity.x = velocity.x;
                ptfx_velocity.z = velocity.z;
            }
        }

        PTFX.Play();

        base.Go(parent, pos, rot, runnerStage);
    }

    private void Update()
    {
        if (Parent != null)
        {
            // The delta is measured from the parent position stored on the previous frame. The x
            // and z parts are scaled by FollowMultiplierX and y by FollowMultiplierY, so a
            // multiplier of 0.5 makes the flare follow half of the parent's movement on those
            // axes.
            Vector3 deltaPos = Parent.transform.position - ParentRecordedPos;
            deltaPos.x *= FollowMultiplierX;
            deltaPos.z *= FollowMultiplierX;
            deltaPos.y *= FollowMultiplierY;

            transform.position = transform.position + deltaPos;
            // The parent position is stored after the move, so the next frame adds only the
            // movement made since then.
            ParentRecordedPos = Parent.transform.position;
        }
        else if (!IsFollowingCamera)
        {
            StartFollowingCamera();
        }

        Counter += Time.deltaTime;

        // Example: with Lifespan 1 and frames of about 0.016 s, Counter passes 1 after about 63
        // frames.
        if (Counter >= Lifespan)
        {
            if (IsPooled)
            {
                IsActive = false;
                enabled = false;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
