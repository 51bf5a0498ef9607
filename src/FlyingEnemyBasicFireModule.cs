/*
 * Fires one shot for a flying enemy once it has lined up with the player. Go waits until the enemy
 * is almost level with the route position along the route's forward axis. It then records which
 * side of the stage the enemy is on and waits until the horizontal gap on that side drops below
 * FireDotX. At that point it fires, but only if the player is visible. Either Fire overload plays
 * a charge-up effect for ChargeUpDuration, then launches a pooled projectile. The shot is aimed
 * either at the player's central point or along a given 2D direction in the route's right/up
 * plane.
 */
using System.Collections;
using UnityEngine;

public class FlyingEnemyBasicFireModule : MonoBehaviour
{
    [SerializeField]
    private float ChargeUpDuration = 0.4f;

    [SerializeField]
    private FlyingEnemy Parent;

    [SerializeField]
    private ParticleSystem ChargeUpPTFX;

    [SerializeField]
    private float FireDotX = 7f;

    [SerializeField]
    private SoundData FireSound;

    private bool FireAtPlayer { get; set; }

    private Vector3 ShotDir2D { get; set; }

    private RunnerStage RunnerStage
    {
        get
        {
            return Parent.RunnerStage;
        }
    }

    public void Go()
    {
        StartCoroutine(RoutinePrepareToFire());
    }

    private IEnumerator RoutinePrepareToFire()
    {
        bool isReadyToFire = false;
        bool inLineWithPlayer = false;
        while (Parent.IsAlive && !inLineWithPlayer)
        {
            if (Stage.CanUpdate)
            {
                Vector3 offset = RunnerStage.RoutePosition - Parent.Position3D;
                // Lined up means the offset's component along the route forward is under 0.1 in
                // magnitude.
                if (Mathf.Abs(Vector3.Dot(Parent.MainRouteForward, offset)) < 0.1f)
                {
                    inLineWithPlayer = true;
                }
            }
            yield return null;
        }
        if (Parent.IsAlive)
        {
            // The side is fixed here from the sign of the gap, and a gap of 0 counts as side 1.
            // For example, enemy x 12 against stage x 2 gives side 1 and gap 10, which must fall
            // below 7 before firing. Crossing to the other side makes the signed gap negative,
            // which also passes.
            float xOffset = Parent.AxisPosition.x - RunnerStage.AxisPosition.x;
            int screenSide = 1;
            if (xOffset < 0f)
            {
                screenSide = -1;
            }
            while (Parent.IsAlive && !isReadyToFire)
            {
                if (Stage.CanUpdate && (Parent.AxisPosition.x - RunnerStage.AxisPosition.x) * screenSide < FireDotX)
                {
                    isReadyToFire = true;
                }
                yield return null;
            }
            if (Parent.IsAlive && RunnerStage.Player.IsVisible)
            {
                Fire();
            }
        }
    }

    public void Fire()
    {
        FireAtPlayer = true;
        StartCoroutine(RoutineFire());
    }

    public void Fire(Vector2 shotDir2D)
    {
        FireAtPlayer = false;
        ShotDir2D = shotDir2D;
        StartCoroutine(RoutineFire());
    }

    private IEnumerator RoutineFire()
    {
        ChargeUpPTFX.Play();
        float timer = 0f;
        while (timer < 1f && Parent.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // The timer is a 0..1 fraction advanced by deltaTime / ChargeUpDuration. With 0.4,
                // it reaches 1 after 0.4 s of unpaused time.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / ChargeUpDuration);
            }
            yield return null;
        }
        if (Parent.IsAlive)
        {
            Vector3 dir = Parent.MainRouteForward;
            // Both the turret position and the player-aim direction go through the stage's
            // flattening helpers, with the route forward as reference.
            Vector3 position = RunnerStage.GetFlattenedZPosition(Parent.TurretPoint, dir);
            Vector3 shotDir = Vector3.zero;
            if (FireAtPlayer)
            {
                shotDir = RunnerStage.GetFlattenedZDir(Calculations.GetDirBetween2Vectors(Parent.TurretPoint, RunnerStage.Player.CentralPoint), dir);
            }
            else
            {
                // For a given direction, x maps onto the route's right axis and y onto its up
                // axis. For example, (1, 0) fires straight along RightDir.
                shotDir = RunnerStage.MainRouteData.RightDir * ShotDir2D.x + RunnerStage.MainRouteData.UpDir * ShotDir2D.y;
            }
            // The fire sound plays only when one is assigned.
            if ((bool)FireSound)
            {
                RunnerStage.SoundPlayer.PlaySound(FireSound, position);
            }
            RunnerStage.FirePooledProjectile(Parent.BasicProjectileType, position, shotDir, dir, transform, AttackerType.Enemy, Parent.ProjectileSpeed, true, 1f);
        }
    }
}
