/*
 * A drone that does not rotate while moving. It turns toward or away from the target based on
 * IsFacingTarget before and during movement and attacks. Its attack is a 0.5 second charge-up,
 * after which control passes back through ReachedFlightDestinationFunction if it is alive.
 */
using System.Collections;
using UnityEngine;

public class PlainsDrone : DroneBase
{
    protected override bool RotatesWhilstMoving { get { return false; } }
    protected override float TargetDestinationOffsetMinY { get { return 1.0f; } }
    protected override float TargetDestinationOffsetMaxY { get { return 1.5f; } }

    protected override void FinalDronePreparation()
    {
        if (EnemyControl.IsFacingTarget)
        {
            TurnModule.ForceTurn(FacingDir);
        }
        else
        {
            TurnModule.ForceTurn(-FacingDir);
        }
    }

    protected override void StartedMovement(float axisMovementX, float duration)
    {
        if (!EnemyControl.IsFacingTarget)
        {
            TurnModule.Turn(-FacingDir, duration, 0f, false, false);
        }
    }

    public override void TurnModuleUpdate(float turnAngle)
    {
        // The turn angle is applied as yaw on the swivel, offset by 90 degrees.
        SwivelTrans.transform.localEulerAngles = new Vector3(0.0f, 90.0f + turnAngle, 0.0f);
    }

    protected override void StartAttack()
    {
        // A drone not facing its target swings to the opposite facing over 0.35 seconds while
        // charging.
        if(EnemyControl.IsFacingTarget == false)
        {
            TurnModule.Turn(-FacingDir, 0.35f, 0f, false, false);
        }

        ChargeUp.Play();
        StartCoroutine(RoutineChargeUp());
    }

    private IEnumerator RoutineChargeUp()
    {
        yield return new WaitForSeconds(0.5f);

        if (IsAlive)
        {
            ChargeUp.Stop();

            ReachedFlightDestinationFunction(false);
        }
    }
}
