/*
 * Spawns a bone ball that spins while it climbs out of the terrain and then removes itself.
 * SetupRisingSkeletonBall places it 1.5 units below the ground found by a downward raycast and
 * starts RoutineRise, which lifts it each fixed step and swaps rumbling particles for falling ones
 * when it breaks out. UpdateNonFixed spins the swivel transform separately every frame.
 */
using System.Collections;
using UnityEngine;

public class RisingSkeletonBall : Character
{
    [SerializeField] private ParticleSystem FallingBonesPTFX = null;
    [SerializeField] private ParticleSystem RumblingBonesPTFX = null;
    [SerializeField] private PooledPTFX ExplodingBonesPTFX = null;
    private float SpinSpeed { get; set; }
    private float SpinAngle { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Moving the rumble particles up to the parent keeps them on the ground instead of rising
        // with the ball.
        RumblingBonesPTFX.transform.SetParent(transform.parent);
    }

    public void SetupRisingSkeletonBall(Vector3 pos, Vector3 forward)
    {
        // The spin is between 60 and 150 degrees per second, and a coin flip picks the direction.
        SpinSpeed = Random.Range(60f, 150f);
        if (Random.value >= 0.5f)
        {
            SpinSpeed = -SpinSpeed;
        }

        // Interpolation is off while the body is placed directly, so the jump to the spawn point
        // is not blended from its previous position.
        RB.interpolation = RigidbodyInterpolation.None;

        // With no terrain within 20 units below pos, Position3D keeps its current value. On a hit
        // the rumble sits 1 unit under the surface and the body 1.5 units under it.
        if (Physics.Raycast(pos, -Vector3.up, out RaycastHit hit, 20, ReferenceHolder.LayerMaskBasicTerrain))
        {
            RumblingBonesPTFX.transform.position = hit.point - Vector3.up * 1;

             Position3D = hit.point - Vector3.up * 1.5f;
        }

        transform.position = Position3D;

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        StartCoroutine(RoutineRise());
    }

    /// <summary>
    /// Rises at 1.5 units/s until it has covered 1.4 units, about 0.93 s. It then accelerates at 4
    /// units/s² toward 6 units/s, reaching that speed about 1.1 s later, and is removed once it has
    /// covered 17 units.
    /// </summary>
    private IEnumerator RoutineRise()
    {
        float distanceTravelled = 0;
        float velStationary = 1.5f;
        float velTargetFast = 6;
        float acc = 4;

        float velY = velStationary;

        bool hasLeftGround = false;

        RumblingBonesPTFX.Play();

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                float change = velY * Time.deltaTime;
                distanceTravelled += change;
                Position3D = Position3D + Vector3.up * change;

                if (distanceTravelled >= 1.4f)
                {
                    if (!hasLeftGround)
                    {
                        hasLeftGround = true;
                        RumblingBonesPTFX.Stop();

                        FallingBonesPTFX.Play();
                    }

                    velY = Mathf.MoveTowards(velY, velTargetFast, Time.deltaTime * acc);

                    if (distanceTravelled >= 17)
                    {
                        RemoveInstantly();
                    }
                }

                RB.MovePosition(Position3D);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        // Reached once IsAlive turns false, so neither effect keeps playing after removal.
        RumblingBonesPTFX.Stop();
        FallingBonesPTFX.Stop();
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        SpinAngle += SpinSpeed * Time.deltaTime;

        // Keeps the angle within 0 to 360 for both spin directions.
        if (SpinAngle >= 360)
        {
            SpinAngle -= 360;
        }
        else if (SpinAngle < 0)
        {
            SpinAngle += 360;
        }

        SwivelTrans.localEulerAngles = new Vector3(0, SpinAngle, 0);
    }

    protected override void UnregisterPooled()
    {
        base.UnregisterPooled();

        IsVisible = false;
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        ExplodingBonesPTFX.Go(RunnerStage);
    }
}
