/*
 * Moves a projectile on a boomerang path. It leaves along Dir at BaseSpeed and slows toward a
 * speed of 20 backwards along Dir. Meanwhile a sideways drift, perpendicular to Dir in the screen
 * plane, first builds one way and then reverses once the shot is moving backwards. The motion runs
 * in a coroutine on the stage's fixed update until the projectile dies.
 */
using System.Collections;
using UnityEngine;

public class ProjectileBoomerang : ProjectilePhysics
{
    public override ProjectileCategoryType ProjectileCategory => ProjectileCategoryType.Boomerang;

    private float Speed { get; set; }

    private Vector3 DownVelocity { get; set; }

    [SerializeField]
    private float ReturnAccLow = 8.0f;
    [SerializeField]
    private float ReturnAccHigh = 14.0f;
    [SerializeField]
    private float AccY = 7.0f;
    [SerializeField]
    private float VelYTarget = 15.0f;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }

    protected override void RunLaunchEvents(float speed)
    {
        base.RunLaunchEvents(speed);
    }

    protected override void SetInitialVelocity(float speed)
    {
        // The speed is taken from BaseSpeed.
        Speed = BaseSpeed;

        float directionDot = Vector3.Dot(Dir, RunnerStage.MainRouteData.RightDir);

        FacingDir = 1;
        if (directionDot < 0)
        {
            FacingDir = -1;
        }

        int yDir = 1;
        if(RunnerStage.Player.Position3D.y < Position3D.y)
        {
            yDir = -1;
        }

        // Dir is turned 90 degrees in the x-y plane, with the side set by facing and by whether
        // the player is above or below. Example: Dir (1,0,0), FacingDir 1 and yDir 1 give -90
        // degrees, so downDir is (0,-1,0). The drift then starts at (0,6,0).
        Vector3 downDir = Quaternion.AngleAxis(90 * yDir * -FacingDir, Vector3.forward) * Dir;
        DownVelocity = downDir * -6.0f;

        Velocity = Speed * Dir;

        StartCoroutine(RoutineMotion(downDir));
    }

    private IEnumerator RoutineMotion(Vector3 downDir)
    {
        Vector3 downVelTarget = downDir * VelYTarget;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // A positive value means the shot is still moving outward along Dir.
                float forwardVelocity = Vector3.Dot(Velocity, Dir);

                float accDown = ReturnAccLow;

                if (forwardVelocity > 0)
                {
                    // The drift moves toward VelYTarget along downDir at AccY per second while
                    // outbound, and toward the opposite side once returning.
                    DownVelocity = Vector3.MoveTowards(DownVelocity, downVelTarget, Time.deltaTime * AccY);
                }
                else
                {
                    accDown = ReturnAccHigh;

                    DownVelocity = Vector3.MoveTowards(DownVelocity, -downVelTarget, Time.deltaTime * AccY);
                }

                // Example: BaseSpeed 5 at 8 per second stops outward motion after about 0.63 s,
                // then pulls back at 14 per second toward -20.
                Velocity = Vector3.MoveTowards(Velocity, Dir * -20.0f, Time.deltaTime * accDown);

                // The rigidbody velocity is the sum of forward motion, drift and the inherited
                // camera velocity.
                RB.velocity = Velocity + DownVelocity + InheritedCameraVelocity;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
