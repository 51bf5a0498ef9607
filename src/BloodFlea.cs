/*
 * A floating enemy has two attack modes, chosen by IsChampion. A normal flea polls its offset to
 * the player every CheckInterval and fires a three-shot spread when the player is in range and the
 * cooldown has passed. IsFiring blocks further polling until the volley ends. A champion instead
 * switches a continuous viscera rain on and off by its distance from the camera, and the rain
 * coroutine runs while IsFiring stays true. Movement eases a knockback velocity back to rest and
 * adds the inherited circular bob on top.
 */
using UnityEngine;
using System.Collections;

public class BloodFlea : FloatingEnemy
{
    [SerializeField]
    bool IsChampion = default;

    [SerializeField]
    ParticleSystem VisceraDropPTFX = default;

    float AttackCounter { get; set; }
    bool IsFiring { get; set; }

    Vector3 BaseVelocity { get; set; }

    const float AttackRange = 9f;
    const float AttackCooldownTime = 2.2f;
    float CheckInterval = 0.11f;

    float CheckCounter { get; set; }

    /// <summary>
    /// These thresholds apply to champions. The rain starts when the camera dot x magnitude drops
    /// below 10 and stops only past 12, so small moves near one threshold do not toggle it on every
    /// check.
    /// </summary>
    float ChampionActiveDotX = 10f;
    float ChampionDeactiveDotX = 12f;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // The counter starts at 1.54 of the 2.2 s cooldown, so the first volley can come 0.66 s
        // after spawn.
        AttackCounter = AttackCooldownTime * 0.7f;

        // With BaseVelocity zero, the flea rests in place. Velocity only becomes nonzero from a
        // SuperPowerful hit.
        BaseVelocity = Vector3.zero;
        Velocity = PlanarRight * BaseVelocity.x;
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        // Non-champions skip polling during a volley. Champions keep polling so they can switch
        // the rain off.
        if ((!IsFiring || IsChampion) && IsAlive)
        {
            CheckCounter += Time.deltaTime;
            AttackCounter += Time.deltaTime;

            if (CheckCounter >= CheckInterval)
            {
                CheckCounter = 0f;

                if (!IsChampion)
                {
                    var dot = RunnerStage.GetDotToPlayer(transform.position, PlanarRight, PlanarUp);

                    // Fires only when dot.x lies strictly between -9 and 0 and the cooldown has
                    // elapsed.
                    if (dot.x < 0f && dot.x > -AttackRange && AttackCounter >= AttackCooldownTime)
                    {
                        IsFiring = true;
                        AttackCounter = 0f;
                        StartCoroutine(RoutineFireVolley());
                    }
                }
                else
                {
                    float dotX = Mathf.Abs(RunnerStage.GetDotToCamera(CentralPoint).x);

                    if (!IsFiring)
                    {
                        if (dotX < ChampionActiveDotX)
                        {
                            IsFiring = true;
                            VisceraDropPTFX.Play();
                            StartCoroutine(RoutineDropViscera());
                        }
                    }
                    else
                    {
                        if (dotX > ChampionDeactiveDotX)
                        {
                            IsFiring = false;
                            VisceraDropPTFX.Stop();
                        }
                    }
                }
            }
        }
    }

    IEnumerator RoutineFireVolley()
    {
        // Three shots are fired 0.2 s apart around -PlanarRight. Because the angle is negated,
        // they are rotated +15°, 0° and -15° about PlanarForward.
        int shotTotal = 3;
        float angle = -15f;
        float angleInterval = 15f;

        var yieldShotInterval = new WaitForSeconds(0.2f);

        while (shotTotal > 0)
        {
            Vector3 fireDirection = Quaternion.AngleAxis(-angle, PlanarForward) * -PlanarRight;

            RunnerStage.FirePooledProjectile(PooledProjectileType.BloodSpitShot, TurretPoint, fireDirection, PlanarForward
                , Turret, AttackerType.Enemy, ProjectileSpeed);

            angle += angleInterval;
            shotTotal--;

            yield return yieldShotInterval;
        }

        // IsFiring clears after the third 0.2 s wait, so polling resumes 0.6 s after the volley
        // started.
        IsFiring = false;
    }

    IEnumerator RoutineDropViscera()
    {
        float timer = 0f;
        float visceraInterval = 0f;

        // A difficulty outside these cases leaves the interval at 0, so one drop fires on every
        // frame that updates.
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                visceraInterval = 0.24f;
                break;

            case DifficultyType.Normal:
                visceraInterval = 0.2f;
                break;

            case DifficultyType.Hard:
                visceraInterval = 0.17f;
                break;
        }

        // Each drop advances 80 to 140° around a 0.4 circle in the flea's plane. For example, 300
        // plus 100 wraps to 40.
        float dropOriginAngle = Random.Range(0f, 360f);
        float anglePlusMin = 80f;
        float anglePlusMax = 140f;

        float angle360f = 360f;
        float speedMin = 1f;
        float speedMax = 2f;

        while (IsFiring)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                if (timer >= visceraInterval)
                {
                    dropOriginAngle += Random.Range(anglePlusMin, anglePlusMax);

                    if (dropOriginAngle >= angle360f)
                        dropOriginAngle -= angle360f;

                    var angleDir2D = Calculations.ConvertAngleToDirection(dropOriginAngle);
                    var angleDir = angleDir2D.x * PlanarRight + angleDir2D.y * PlanarUp;

                    Vector3 pos = Position3D + angleDir * 0.4f;

                    RunnerStage.FirePooledProjectile(PooledProjectileType.BloodFleaVisceraDrop, pos, Vector3.down, PlanarForward
                        , transform, AttackerType.Enemy, Random.Range(speedMin, speedMax), playFireSound: false);

                    timer = 0f;
                }
            }

            // Waits one frame, not one fixed update, and exits once IsFiring turns false.
            yield return null;
        }
    }

    public override void UpdatePosition(float velocityMultiplier = 1)
    {
        // Knockback decays at 6 units/s each second, so a 6-unit push fades in one second.
        Velocity = Vector3.MoveTowards(Velocity, BaseVelocity, Time.deltaTime * 6f);
        BasePosition += Velocity * Time.deltaTime;

        Position3D = BasePosition + CircularPositionOffset;

        // The base call moves the rigidbody to BasePosition plus the bob offset, the same point
        // stored in Position3D.
        base.UpdatePosition(velocityMultiplier);

        RB.MoveRotation(Rotation);
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);

        // Only SuperPowerful hits push the flea, at 6 units/s along the hit direction.
        if (damageData.ImpactLevel == ImpactLevelType.SuperPowerful)
            Velocity = damageData.HitDir3D * 6f;
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        ExplodeParts(damageData, false);
        Explode();

        if (VisceraDropPTFX != null)
        {
            VisceraDropPTFX.Stop();
            VisceraDropPTFX.transform.SetParent(null);
            Destroy(VisceraDropPTFX.gameObject, 3f);
        }

        Animator.StopPlayback();

        MeshFX.StopDamageFlash();

        if (IsChampion)
            RunnerStage.ChampionDefeated(CentralPoint);

        Destroy(gameObject);
    }
	
	public override void Explode(Vector3 explodePoint)
	{
		base.Explode(explodePoint);
	}
}
