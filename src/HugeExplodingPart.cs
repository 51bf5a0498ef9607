/*
 * Launches a large debris piece when its explosion fires. It sets the rigidbody's velocity, drag
 * and spin, plays its falling effect, then makes the piece collidable either at once or after a
 * delay. Unless CanTravelInfiniteDistance is set, a coroutine destroys the piece once it has moved
 * DestroyDistance from where it exploded. While the piece is still alive, Destroyed reports its
 * position to ExplodedFunction.
 */
using System.Collections;
using UnityEngine;

public class HugeExplodingPart : ExplodingPart
{
    [SerializeField]
    private float ExplodeSpeedMin = 5;

    [SerializeField]
    private float ExplodeSpeedMax = 10;

    [SerializeField]
    private float SpinSpeedMin = 50;

    [SerializeField]
    private float SpinSpeedMax = 350;

    [SerializeField]
    private float DestroyDistance = 40;

    [SerializeField]
    private HugeExplodingPartSpinAxis SpinAxis;

    [SerializeField]
    private float Drag;

    [SerializeField]
    private float AngularDrag;

    [SerializeField]
    private float BecomeCollidableDelay;

    [SerializeField]
    private bool CanTravelInfiniteDistance;

    public override void Explode(RunnerStage runnerStage, Vector3 centralPoint, DamageData damageData)
    {
        ExplodePrivate(runnerStage);

        // Fire
        Vector3 dir = Vector3.zero;

        // Any other DirectionType leaves dir at zero, so the piece only gets the upward push.
        switch (DirectionType)
        {
            case ExplodingPartDirectionType.RelativeToCentralPoint:
                dir = Calculations.GetDirBetween2Vectors(centralPoint, transform.position);
                break;
            case ExplodingPartDirectionType.RelativeToDamageDir:
                dir = damageData.HitDir3D;
                break;
        }

        // Example: dir (1,0,0), speed 7, upward force 3 and multiplier 1 give a velocity of
        // (7,3,0).
        Vector3 velocity = (dir * Random.Range(ExplodeSpeedMin, ExplodeSpeedMax) + Vector3.up * Random.Range(UpwardForceMin, UpwardForceMax)) * VelocityMultiplier;

        if (UniqueFallingPTFX != null)
        {
            UniqueFallingPTFX.Play();
        }

        RB.velocity = velocity;
        RB.drag = Drag;
        RB.angularDrag = AngularDrag;

        // Spin
        Vector3 spinDir = Vector3.zero;

        switch (SpinAxis)
        {
            case HugeExplodingPartSpinAxis.Random:
                // A Vector2 converts to a Vector3 with z of 0, so the random axis lies in the
                // world XY plane. The other cases use the piece's own axes.
                spinDir = Random.insideUnitCircle.normalized;
                break;
            case HugeExplodingPartSpinAxis.X:
                spinDir = transform.right;
                break;
            case HugeExplodingPartSpinAxis.Y:
                spinDir = transform.up;
                break;
            case HugeExplodingPartSpinAxis.Z:
                spinDir = transform.forward;
                break;
        }

        RB.angularVelocity = spinDir * Random.Range(SpinSpeedMin, SpinSpeedMax);

        // Handle collisions

        if (Mathf.Approximately(BecomeCollidableDelay, 0))
        {
            SetAsCollidable();
        }
        else
        {
            // A nonzero delay waits that many seconds before switching the collider's layer.
            StartCoroutine(RoutineBecomeCollidable());
        }

        if (!CanTravelInfiniteDistance)
        {
            StartCoroutine(RoutineDistance());
        }
    }

    private IEnumerator RoutineBecomeCollidable()
    {
        yield return new WaitForSeconds(BecomeCollidableDelay);

        // Pieces that died during the delay keep their current layer.
        if (IsAlive)
        {
            SetAsCollidable();
        }
    }

    private void SetAsCollidable()
    {
        if (Collider != null)
        {
            if (CanColliderWithOtherExplodingParts)
            {
                Collider.gameObject.layer = Constants.Layers.Giblet; // Exploding part layer
            }
            else
            {
                Collider.gameObject.layer = Constants.Layers.CollidesWithTerrain;
            }
        }
    }

    private IEnumerator RoutineDistance()
    {
        // Distance is measured in a straight line from the explosion point and checked on each
        // updating frame while the piece is alive.
        var startPoint = transform.position;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                if (Vector3.Distance(transform.position, startPoint) > DestroyDistance)
                {
                    Destroyed();
                }
            }

            yield return null;
        }
    }

    protected override void Destroyed()
    {
        // ExplodedFunction only hears about a piece that is still alive, and it is told before
        // base.Destroyed runs.
        if (IsAlive && ExplodedFunction != null)
        {
            ExplodedFunction(transform.position);
        }

        base.Destroyed();
    }

    private enum HugeExplodingPartSpinAxis
    {
        Random,
        X,
        Y,
        Z
    }
}
