/*
 * Drives a patrolling ground enemy that walks back and forth along a barricade with its group and
 * spits projectiles in time with a stage timer. It stays hidden with colliders off until it first
 * enters the active view, which reveals it and starts the aim coroutine. That coroutine hands off
 * to a charge-up coroutine that fires, pauses and resumes walking, and IsMidFiring keeps a second
 * sequence from starting meanwhile. UpdateFixed moves it each physics step, reverses it at a group
 * partner or patrol limit, and pushes the position to the rigidbody.
 */
using UnityEngine;
using System.Collections;

public class JellyCrawler : GroundedEnemyGroupMember
{
    [SerializeField] private float ChargeUpDuration = 0.5f;
    [SerializeField] private float AfterFiringPauseDuration = 0.4f;

    [SerializeField] private GameObject ChargeUpObj = null;
    [SerializeField] private ParticleSystem DeathPTFX = null;
    [SerializeField] private SoundData[] DeathSoundArray = null;
    [SerializeField] private SoundData[] AttackSoundArray = null;
    [SerializeField] private Transform ExplodePointTrans = null;
    [SerializeField] private Transform BodyTrans = null;
    [SerializeField] private Collider AsteroidBounceCollider = null;

    /// <summary>
    /// Created in Initiate at the Turret, played during charge-up and removed on death.
    /// </summary>
    private ChargeUpFX ChargeUp { get; set; }

    private bool IsMidFiring { get; set; }
    private float MoveSpeed { get; set; }
    private bool IsMoving { get; set; }

    private float ShotTimerOffset { get; set; }  // if jelly comes into view just before firing, this variable takes care of it


    /// <summary>
    /// Combined with ShotTimerOffset in RoutineAim to decide the firing moment.
    /// </summary>
    protected StageTimer ShotTimer { get { return CurrentGameData.JellyCrawlerTimer; } }

    //=============================================================================================================================

    public override float CollisionRadius { get { return 0.75f; } }

    //=============================================================================================================================

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Fixed walking speed; facing -1, UpdateFixed gets gsp -1.7 units per second.
        MoveSpeed = 1.7f;

        // sync with StageTimer and set offset
        ShotTimerOffset = ShotTimer.GetTimerOffset;

        ChargeUp = RunnerStage.CreateChargeUp(ChargeUpObj, Turret, Vector3.zero);

        // A negative Z scale on the placement token mirrors the crawler, so it faces left with
        // body yaw -90 instead of 90.
        if (EnemyToken.transform.localScale.z < 0)
        {
            FacingDir = -1;
            BodyTrans.transform.localEulerAngles = new Vector3(0, -90, 0);
        }
        else
        {
            BodyTrans.transform.localEulerAngles = new Vector3(0, 90, 0);
        }
        // Starts hidden and non-colliding; InActiveViewForFirstTime reverses this.
        IsVisible = false;
        EnableAllColliders(false);
        Animator.SetFloat("Gsp", 0);
    }



    public override void SetupGroundedEnemy(GroundedEnemyGroup parentGroup, RouteData routeData)
    {
        base.SetupGroundedEnemy(parentGroup, routeData);

        // need to disable interpolation, since the Jelly will *warp* (by default) from Vector3.zero to Position3D (with an unwanted LERP effect)
        RB.interpolation = RigidbodyInterpolation.None;
        transform.position = Position3D;
        transform.rotation = Rotation;
        // Interpolation comes back on only after the transform has been placed directly.
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        // The bounce collider is turned on only for static surfaces.
        if (!EnemyToken.IsOnDynamicSurface)
        {
            AsteroidBounceCollider.gameObject.SetActive(true);
        }
    }


    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        // Leaving view hides it, turns off its colliders and stops walking. The aim loop also
        // ends, since it checks InActiveView.
        if (!inView)
        {
            IsVisible = false;
            EnableAllColliders(false);
            IsMoving = false;
        }
    }


    protected override void InActiveViewForFirstTime()
    {
        IsVisible = true;
        EnableAllColliders(true);
        IsMoving = true;
        StartCoroutine(RoutineAim());
    }

    public override void TurnModuleUpdate(float turnAngle)
    {
        BodyTrans.transform.localEulerAngles = new Vector3(0, 90f - turnAngle, 0);
    }


    private IEnumerator RoutineAim()
    {
        // Starting 0.1 below the current reading means the first frame sees a rise, so the crawler
        // does not fire on the frame it appears.
        float counter = ShotTimer.GetCounterFromOffset(ShotTimerOffset) - 0.1f;

        while (IsAlive && InActiveView)
        {
            if (Stage.CanUpdate)
            {
                float newCounter = ShotTimer.GetCounterFromOffset(ShotTimerOffset);

                if (!IsMidFiring)
                {
                    bool hasLineOfSight = EnemyControl.HasLineOfSightToTarget(CentralPoint, float.PositiveInfinity);

                    // A shot starts only on the frame the counter reads lower than on the previous
                    // frame, and only with line of sight at that moment. The counter keeps
                    // updating during a shot, so a drop missed while firing or while blocked waits
                    // for the next one.
                    if (hasLineOfSight && newCounter < counter & hasLineOfSight)   // if it has line of sight at the exact time that newC < c, we fire lasers!
                    {
                        IsMidFiring = true;
                        ChargeUpAndFire();
                    }
                }
                counter = newCounter;
            }
            yield return null;
        }
    }


    private void ChargeUpAndFire()
    {
        // With int bounds Random.Range excludes the upper bound, so index is 0 or 1 and
        // AttackSoundArray needs at least two entries.
        int index = Random.Range(0, 2);
        SoundPlayer.PlaySound(AttackSoundArray[index], CentralPoint);
        ChargeUp.Play();
        // Walking stops for the whole charge, shot and pause; RoutineChargeUp turns it back on.
        IsMoving = false;
        StartCoroutine(RoutineChargeUp());
    }


    private IEnumerator RoutineChargeUp()
    {
        // State 0 charges for ChargeUpDuration and then fires, state 1 waits out the pause, and
        // state 2 ends the loop. Time advances only while Stage.CanUpdate.
        int state = 0;
        float timer = 0;
        while (IsAlive && state < 2)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= ChargeUpDuration)
                        {
                            ChargeUp.Stop();
                            Fire();
                            timer = 0;
                            state++;
                        }
                        break;

                    case 1:
                        {
                            // With the increment above, the timer gains two frame deltas per frame
                            // in this state. The pause therefore ends after about half of
                            // AfterFiringPauseDuration in real time, 0.2 s for the default 0.4.
                            timer += Time.deltaTime;
                            if (timer >= AfterFiringPauseDuration)
                            {
                                timer = 0;
                                state++;
                            }
                        }
                        break;
                }
            }
            yield return null;
        }
        // Also runs when death ends the loop, so the flag is cleared and the charge effect stopped
        // in either case.
        IsMidFiring = false;
        ChargeUp.Stop();

        // Walking resumes only if the crawler is still alive and in view, since leaving view
        // already stopped it.
        if (InActiveView && IsAlive)
        {
            IsMoving = true;
        }
    }


    private void Fire()
    {
        // RunnerStage flattens both the muzzle position and the aim at the target's centre along
        // PersonalForward before the pooled shot is fired.
        Vector3 pos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
        Vector3 dir = RunnerStage.GetFlattenedZDir(Calculations.GetDirBetween2Vectors(TurretPoint, EnemyControl.Target.CentralPoint), PersonalForward);
        RunnerStage.FirePooledProjectile(PooledProjectileType.JellySpitShot, pos, dir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed);
    }


    public override void UpdateFixed()
    {
        base.UpdateFixed();

        float gsp = 0f;

        if (EnemyToken.Patrols)
        {
            if (IsMoving)
            {
                // Facing sign times speed; the animator receives only the magnitude.
                gsp = FacingDir * MoveSpeed;
            }

            Animator.SetFloat("Gsp", Mathf.Abs(gsp));

            if (!EnemyToken.IsOnDynamicSurface)
            {
                // On a static surface the crawler moves in world space. DotX is then recomputed as
                // its offset along the barricade's right axis and clamped to the patrol limits.
                Position3D = Position3D + MovementRight * gsp * Time.deltaTime;
                Vector3 distV3 = Position3D - Barricade.transform.position;
                DotX = Vector3.Dot(Barricade.transform.right, distV3);
                DotX = Mathf.Clamp(DotX, LimitXLower, LimitXUpper);
            }
            else
            {
                // On a dynamic surface DotX itself is integrated. Position3D is rebuilt from the
                // barricade's current transform further down, so the crawler rides along with it.
                DotX = Mathf.Clamp(DotX + gsp * Time.deltaTime, LimitXLower, LimitXUpper);
            }

            bool hasHitPartner = false;
            foreach (GroundedEnemyGroupMember member in GroundedEnemyGroup.EnemyList)
            {
                if (member != this)
                {
                    // Only partners ahead in the walking direction count. For example, DotX 2
                    // walking right with a partner at 3.2 and both radii 0.75 gives 1.2 <= 1.5,
                    // which is a hit.
                    if ((gsp > 0 && member.DotX > DotX) || (gsp < 0 && member.DotX < DotX))
                    {
                        float dist = Mathf.Abs(DotX - member.DotX);
                        if (dist <= CollisionRadius + member.CollisionRadius)
                        {
                            hasHitPartner = true;
                        }
                    }
                }
            }

            // check boundary
            if (gsp > 0)
            {
                // Approximately matches here because the clamp above sets DotX exactly to the
                // limit once it is reached.
                if (Mathf.Approximately(DotX, LimitXUpper))
                {
                    hasHitPartner = true;
                }
            }
            else if (gsp < 0)
            {
                if (Mathf.Approximately(DotX, LimitXLower))
                {
                    hasHitPartner = true;
                }
            }

            if (hasHitPartner)
            {
                // Contact with a partner and a reached limit both reverse the facing.
                TurnModule.Turn(-FacingDir, 0.65f, 0f, false, false);
            }
        }

        if (EnemyToken.IsOnDynamicSurface)
        {
            Position3D = Barricade.transform.position + Barricade.transform.right * DotX;
        }
        SetRotationFromSurface(false, gsp);
        RB.MovePosition(Position3D);
    }


    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();
        // Cleared so an unregistered crawler does not keep the mid-shot flag set.
        IsMidFiring = false;
    }


    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // The charge effect is removed and the death effects and sound are started before the
        // object is destroyed at the end. As with attacks, the death sound index is 0 or 1.
        ChargeUp.Remove();
        RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, ExplodePointTrans.transform.position, Quaternion.identity);

        int index = UnityEngine.Random.Range(0, 2);
        SoundPlayer.PlaySound(DeathSoundArray[index], CentralPoint);
        ExplodeParts(damageData);
        DeathPTFX.Play();
        ReleasePTFX(DeathPTFX, 10f);

        MeshFX.StopDamageFlash();

        Destroy(gameObject);
    }
}
