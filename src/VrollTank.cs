/*
 * Configures a hovering tank that fires a rail cannon in a repeating cycle. Its constant overrides
 * give TankBase its distances, speeds and turret limits. RoutineAim steps through aim, lock, fire
 * and cool-down, freezing movement and aim for the shot by switching CanMove and CanAim.
 * UpdatePositionOffset bobs the hull, and the hover light follows the hit view.
 */
using UnityEngine;
using System.Collections;

public class VrollTank : TankBase
{
    private const float HoverSpeed = 0.5f;
    private const float HoverOffset = 0.08f;

    protected override float SurfaceDetectionSphereRadius { get { return 1f; } }
    protected override float RayOffsetY { get { return 2f; } }
    protected override float IdealDistanceToTargetX { get { return 5f; } }
    protected override float TooFarFromTargetX { get { return 12f; } }
    protected override float TurnDistance { get { return 2f; } }

    // vroll values
    protected override float MoveSpeed { get { return 2.85f; } }
    protected override float Acc { get { return 2f; } }
    protected override float TurretOffsetX { get { return -0.4f; } }
    protected override float TurretOffsetY { get { return 0.93f; } }
    protected override float TurretAngleLimitUpper { get { return 50f; } }

    [SerializeField] private FlickeringLight HoverLight = null;
    private float HoverTime { get; set; }

    //====================================================================================================================================================

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }

    public override void Spawn(SpawnType spawnType)
    { 
        // Only the special spawn type is handled here, with a console print.
        if (spawnType == SpawnType.Special)
        {
            print("special spawn");
        }
    }


    protected override void SetInHitView(bool inView)
    {
        base.SetInHitView(inView);

        if (inView)
        {
            HoverLight.Play();
        }
        else
        {
            HoverLight.Stop();
        }
    }


    protected override IEnumerator RoutineAim()
    {
        // State 0 waits 1.75 s and for entry into the barricade, then shows a laser sight. State 1
        // waits 1 s and for any turn to finish, then stops movement and aim and charges. State 2
        // fires after 0.7 s, and state 3 restores movement after 0.5 s and loops. Timers keep
        // counting while a condition blocks, so a blocked step proceeds as soon as it clears.
        int state = 0;
        float timer = 0;
        CanAim = true;
        CanMove = true;
        LaserBeam aimingLaser = null;

        bool going = true;
        while (IsAlive && going)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= 1.75f && HasEnteredBarricade)
                        {
                            aimingLaser = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret, 1f, true, false);
                            timer = 0;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= 1f && !IsTurning)
                        {
                            CanMove = false;
                            CanAim = false;
                            ChargeUp.Play();
                            timer = 0;
                            state++;
                        }
                        break;
                    case 2:
                        if (timer >= 0.7f)
                        {
                            if (aimingLaser != null)
                            {
                                aimingLaser.Stop();
                            }

                            ChargeUp.Stop();
                            // Out of view at firing time, no shot is made and the cycle ends.
                            if (InActiveView)
                            {
                                RunnerStage.FirePooledLaserBeam(PooledProjectileType.TankRailCannon, Turret, 1f, true, false);
                            }
                            else
                            {
                                going = false;
                            }
                            timer = 0;
                            state++;
                        }
                        break;
                    case 3:
                        if (timer >= 0.5f)
                        {
                            CanAim = true;
                            CanMove = true;
                            timer = 0;
                            state = 0;

                            // break out if not in view
                            if (!InActiveView)
                            {
                                going = false;
                            }
                        }
                        break;
                }
            }
            yield return null;
        }

        // Cleanup also runs when death ends the loop, so no charge effect or laser sight is left
        // playing.
        ChargeUp.Stop();
        if (aimingLaser != null)
        {
            aimingLaser.Stop();
        }
    }


    protected override void UpdatePositionOffset()
    {
        // The phase advances 0.5 per second and wraps at 2, giving a four-second cycle. Its eased
        // value, scaled by 0.08, becomes an upward offset.
        HoverTime += Time.deltaTime * HoverSpeed;
        if (HoverTime >= 2f)
        {
            HoverTime -= 2f;
        }

        float val = Calculations.GetMotionTime(HoverTime, EaseType.EaseInOutSine);
        PosOffset = Vector3.up * val * HoverOffset;
    }


    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        // After the base explosion, the first mesh renderer and the visibility flag are switched
        // off and the hover light is stopped.
        MeshFX.MeshList[0].Renderer.enabled = false;
        _IsVisible = false;
        HoverLight.Stop();
    }
}
