using UnityEngine;

/// <summary>
/// A faster, narrower-waving Bat starts facing back along the main route without random scale or
/// roll. It turns toward its travel direction at up to 80°/s instead of snapping, and its particle
/// system plays on launch and stops on unregister.
/// </summary>
public class DragonFlame : Bat
{
    [SerializeField]
    ParticleSystem PTFX = default;

    protected override float SpeedMin
    {
        get { return 8.0f; }
    }

    protected override float SpeedMax
    {
        get { return 10.0f; }
    }

    protected override float WaveAngleMin
    {
        get { return 12.0f; }
    }

    protected override float WaveAngleMax
    {
        get { return 16.0f; }
    }

    protected override void LaunchPrivate(Vector3 pos, Vector3 dir)
    {
        transform.position = pos;
        Position3D = pos;
        Rotation = Quaternion.LookRotation(-MainRouteForward);
        transform.rotation = Rotation;
        PTFX.Play();
    }

    protected override void UpdateWaveRotation(Vector3 dir)
    {
        Rotation = Quaternion.RotateTowards(Rotation, Quaternion.LookRotation(dir), Time.deltaTime * 80f);

        RB.MoveRotation(Rotation);
    }

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        PTFX.Stop();
    }
}
