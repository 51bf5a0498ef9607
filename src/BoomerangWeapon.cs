using System.Collections;
using UnityEngine;

/// <summary>
/// A thrown copy of a melee weapon. It flies out along the throw direction, eases to a stop and
/// comes back to its thrower, spinning and slashing all the way. On its return the thrower's caught
/// function decides: caught, the copy is removed; not caught, it explodes where it is.
/// </summary>
public class BoomerangWeapon : MonoBehaviour
{
    [SerializeField] private float ThrowDistance = 8f;
    [SerializeField] private float SpinSpeed = 1080f;

    private RunnerStage RunnerStage { get; set; }

    private MeleeWeapon MeleeWeapon { get; set; }

    private Entity Parent { get; set; }

    private Vector3 ParentPoint { get; set; }

    /// <summary>
    /// throwDir is in the route's axes, x along the route and y up. flightDurations holds the
    /// seconds out in x and back in y; widthMultiplier scales the slash width of the spinning
    /// weapon.
    /// </summary>
    public void BoomerangGo(RunnerStage runnerStage, GameObject weaponObj, Entity parent, PTFXPool impactPool, Vector3 startPos, float damageMultiplier,
        int facingDir, Vector3 throwDir, Vector2 flightDurations, float widthMultiplier, FunctionReturnBool caughtFunction)
    {
        RunnerStage = runnerStage;
        Parent = parent;
        ParentPoint = parent.CentralPoint;
        transform.position = startPos;
        transform.rotation = Quaternion.LookRotation(parent.MainRouteForward);

        MeleeWeapon = Instantiate(weaponObj).GetComponent<MeleeWeapon>();
        MeleeWeapon.Initiate(runnerStage, parent, null);
        MeleeWeapon.PTFXPool = impactPool;
        if (parent.IsPlayer)
        {
            MeleeWeapon.HitFunction = MeleeWeapon.PlayerHitFunction;
        }
        // Set up before the slash, so the slash's own damage multiplier is the one that holds.
        MeleeWeapon.SetupForBoomerang(transform);
        MeleeWeapon.Slash(MeleeAttackType.Normal, damageMultiplier, widthMultiplier);

        Vector3 throwOffset = (parent.MainRouteRight * throwDir.x + parent.MainRouteUp * throwDir.y) * ThrowDistance;
        StartCoroutine(RoutineFlight(throwOffset, facingDir, flightDurations, caughtFunction));
    }

    /// <summary>
    /// The flight is kept as an offset from the thrower's central point, so the weapon keeps pace
    /// with a moving thrower and comes back to where the thrower is now.
    /// </summary>
    IEnumerator RoutineFlight(Vector3 throwOffset, int facingDir, Vector2 flightDurations, FunctionReturnBool caughtFunction)
    {
        Vector3 startOffset = transform.position - ParentPoint;
        Vector3 farOffset = startOffset + throwOffset;
        float timer = 0f;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / flightDurations.x);
                UpdateFlight(Vector3.Lerp(startOffset, farOffset, Calculations.GetEaseValue(timer, EaseType.EaseOutSine)), facingDir);
            }
            yield return null;
        }
        timer = 0f;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / flightDurations.y);
                UpdateFlight(Vector3.Lerp(farOffset, Vector3.zero, Calculations.GetEaseValue(timer, EaseType.EaseInSine)), facingDir);
            }
            yield return null;
        }

        MeleeWeapon.StopSlash();
        if (!caughtFunction())
        {
            MeleeWeapon.Explode(RunnerStage, MeleeWeapon.CentralPointTrans.position, default(DamageData));
        }
        MeleeWeapon.Remove();
        Destroy(gameObject);
    }

    /// <summary>
    /// Spins against the facing direction, so the blade leads on its way out.
    /// </summary>
    void UpdateFlight(Vector3 offset, int facingDir)
    {
        // A thrower removed mid-flight leaves its last point as the place to return to.
        if (Parent != null)
        {
            ParentPoint = Parent.CentralPoint;
        }
        transform.position = ParentPoint + offset;
        MeleeWeapon.BoomerangSpinTrans.Rotate(Vector3.forward, SpinSpeed * -facingDir * Time.deltaTime, Space.Self);
    }
}
