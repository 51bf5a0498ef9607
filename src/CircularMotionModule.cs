/*
 * Produces a per-frame offset that circles an oval in the plane given by the caller's up and right
 * vectors. The radius scale and the turn speed can each be eased by a coroutine started by name.
 * Each coroutine is stopped by name before it is restarted, so at most one of each kind runs. The
 * offset stays zero until RadiusMultiplier is raised above 0, either by EnableCircularMotion or by
 * a direct set.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Packs a target value and a duration into one object, because StartCoroutine by name accepts a
/// single argument.
/// </summary>
public struct CircularMotionChangeData
{
    public float NewValue;
    public float Duration;

    public CircularMotionChangeData(float newValue, float duration)
    {
        NewValue = newValue;
        Duration = duration;
    }
}

public class CircularMotionModule : MonoBehaviour
{
    [SerializeField] private float Speed = 150;//Turn speed
    [SerializeField] private float Radius = .25f;
    [SerializeField] private Vector2 Elipse = new Vector2(1, 1);
    /// <summary>
    /// Dir multiplies each angle step, so its sign sets the direction and 0 holds the angle still.
    /// </summary>
    public int Dir = 1;//0 = clocwise | 1 = Anitclokwise

    private const string ROUTINE_CIRCULAR_MOTION_EXPAND = "RoutineCircularMotionExpand";
    private const string ROUTINE_CHANGE_SPEED = "RoutineChangeSpeed";

    /// <summary>
    /// An auto-property starting at 0, so UpdateCircularMotion gives no offset until this is
    /// raised.
    /// </summary>
    public float RadiusMultiplier
    {
        get;
        set;
    }
    private float Angle { get; set; }

    #region Radius Radial Magnitude
    public void EnableCircularMotion(float targetRadiusMultiplier = 1f, float duration = 1f)//Modules normally only called to disable
    {
        // Stopping the running expand first lets a new call replace it instead of two routines
        // fighting over RadiusMultiplier.
        StopCoroutine(ROUTINE_CIRCULAR_MOTION_EXPAND);
        StartCoroutine(ROUTINE_CIRCULAR_MOTION_EXPAND, new CircularMotionChangeData(targetRadiusMultiplier, duration));//When Enabled Expands for time set in target ship
    }

    private IEnumerator RoutineCircularMotionExpand(CircularMotionChangeData circularMotionData)
    {
        float timer = 0;
        float startRadius = RadiusMultiplier;

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                // The timer runs from 0 to 1 over Duration seconds; with Duration 2 it gains 0.5
                // per second.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / circularMotionData.Duration);
                // Recomputed from the starting radius each frame, moving toward the target by at
                // most timer units.
                RadiusMultiplier = Mathf.MoveTowards(startRadius, circularMotionData.NewValue, timer);
            }
            yield return null;
        }
    }
    #endregion

    public void NewSettings(float speed, float radius, Vector2 elipse, int dir)
    {
        Speed = speed;
        Radius = radius;
        Elipse = elipse;
        Dir = dir;
    }

    public float GetSpeed
    {
        get { return Speed; }
    }

    public void SetAngle(float angle)
    {
        Angle = angle;
    }

    public Vector3 UpdateCircularMotion(Vector3 up, Vector3 right)
    {
        // Advances Dir × Speed degrees per second, e.g. Dir 1, Speed 150, 0.1 s adds 15°, so 355
        // becomes 370 and wraps to 10.
        Angle += Dir * Speed * Time.deltaTime;//aka speed

        if (Angle >= 360)
        {
            Angle -= 360;
        }
        else if (Angle < 0)
        {
            Angle += 360;
        }

        // A multiplier of 0 or less gives no offset at all.
        if (RadiusMultiplier > 0)
        {
            Vector3 disp = Calculations.GetPointAroundOval(Radius * RadiusMultiplier, Angle, Elipse);
            return right * disp.x + up * disp.y;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Used to end ships instantly when a badge is used, linked in with radius mitlipler
    /// </summary>
    public void ForceStop()
    {
        // The expand routine is stopped first so it cannot raise the multiplier again after it is
        // zeroed.
        StopCoroutine(ROUTINE_CIRCULAR_MOTION_EXPAND);
        RadiusMultiplier = 0;
    }

    #region Speed
    public void ChangeSpeed(float targetSpeed, float changeDuration)
    {
        StopCoroutine(ROUTINE_CHANGE_SPEED);

        // A duration of 0 or less applies the new speed at once.
        if (changeDuration > 0)
        {
            StartCoroutine(ROUTINE_CHANGE_SPEED, new CircularMotionChangeData(targetSpeed, changeDuration));
        }
        else
        {
            Speed = targetSpeed;
        }
    }

    private IEnumerator RoutineChangeSpeed(CircularMotionChangeData changeData)
    {
        float timer = 0;
        float startSpeed = Speed;

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / changeData.Duration);
                // E.g. from 150 to 300 over 1 s, Speed is 225 halfway through.
                Speed = Mathf.Lerp(startSpeed, changeData.NewValue, timer);
            }
            yield return null;
        }
    }
    #endregion
}
