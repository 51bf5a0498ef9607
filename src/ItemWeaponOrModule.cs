/*
 * Handles a dropped weapon or module pickup: it spawns a display model under the item, optionally
 * moves it, and expires it after a time limit. A subclass calls CreateItemDisplayObject first,
 * which also sets the transform that the expiry blink toggles. FloatTowardsPlayer then starts a
 * physics movement coroutine for the non-static modes and an expiry coroutine for every mode
 * except Static. Both coroutines run only while IsActive holds and pause while Stage.CanUpdate is
 * false. If the item expires before pickup, it is removed and CollectFunction is called with
 * false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ItemWeaponOrModule : ItemPickup
{
    protected WeaponDisplay ItemDisplay { get; set; }
    protected FunctionBool CollectFunction { get; set; }

    public ParticleSystem FloatTowardsPlayerPTFX;

    /// <summary>
    /// Instantiates the display prefab as a child and resets its local position, rotation and scale
    /// to identity so it sits exactly on the pickup. SpinAxisTrans is then pointed at the display's
    /// rotation point, which is the object RoutineItemTimeOut hides and shows while blinking.
    /// </summary>
    protected void CreateItemDisplayObject(GameObject itemObj)
    {
        GameObject obj = Instantiate(itemObj, transform);
        ItemDisplay = obj.GetComponent<WeaponDisplay>();

        ItemDisplay.transform.localPosition = Vector3.zero;
        ItemDisplay.transform.localEulerAngles = Vector3.zero;
        ItemDisplay.transform.localScale = new Vector3(1, 1, 1);
        ItemDisplay.SetupForItemDisplay(transform, false);
        SpinAxisTrans = ItemDisplay.RotationPointTrans;
    }


    #region FloatTowardsPlayer
    /// <summary>
    /// Static returns before anything starts, so such an item never moves and never expires here.
    /// StaticWithTimeOut skips movement and effects but still reaches the expiry coroutine below.
    /// Every other mode starts both coroutines.
    /// </summary>
    protected void FloatTowardsPlayer(WeaponDropMovementMode movementMode, Vector3 dir, float force)
    {
        if (movementMode == WeaponDropMovementMode.Static)
            return;

        if (movementMode != WeaponDropMovementMode.Static && movementMode != WeaponDropMovementMode.StaticWithTimeOut)
        {
            StartCoroutine(RoutineFloatTowardsPlayer(movementMode, dir, force));

            if (FloatTowardsPlayerPTFX)
                FloatTowardsPlayerPTFX.Play();
        }

        StartCoroutine(RoutineItemTimeOut());
    }

    /// <summary>
    /// Moves the item by integrating its own position and velocity and pushing the result through
    /// RB.MovePosition, rather than applying forces. Interpolation is enabled so movement stepped
    /// in fixed updates still looks smooth.
    /// </summary>
    private IEnumerator RoutineFloatTowardsPlayer(WeaponDropMovementMode movementMode, Vector3 dir, float force)
    {
        RB.interpolation = RigidbodyInterpolation.Interpolate;
        Vector3 dirForward = RunnerStage.MainRouteData.ForwardDir;
        // The burst direction is flattened against the route's forward direction before any
        // velocity is built from it.
        dir = RunnerStage.GetFlattenedZDir(dir, dirForward);
        Vector3 pos3D = transform.position;
        Vector3 vel = Vector3.zero;

        // Only the burst modes get an initial kick; FloatTowardsPlayer starts from rest and builds
        // speed through the steering step below.
        if (movementMode == WeaponDropMovementMode.BurstOut ||
            movementMode == WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer)
            vel = dir * force;

        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                pos3D += vel * Time.deltaTime;

                switch (movementMode)
                {
                    // Bleeds speed off linearly at 1 unit/s each second, so a force of 3 along dir
                    // stops after about 3 seconds of updates.
                    case WeaponDropMovementMode.BurstOut:
                        vel = Vector3.MoveTowards(vel, Vector3.zero, Time.deltaTime * 1f);
                        break;
                    case WeaponDropMovementMode.FloatTowardsPlayer:
                    // Steers velocity toward the direction to the player's central point scaled by
                    // 1.25, changing by at most 1.5 units/s each second. This makes the item curve
                    // toward the player instead of snapping onto them.
                    case WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer:
                        Vector3 dirToPlayer = Calculations.GetDirBetween2Vectors(pos3D, RunnerStage.Player.CentralPoint) * 1.25f;                        
                        vel = Vector3.MoveTowards(vel, dirToPlayer, Time.deltaTime * 1.5f);
                        break;
                }

                RB.MovePosition(pos3D);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Runs a 10 second lifetime. State 0 waits until 8 seconds have passed, state 1 blinks until
    /// 10 seconds, and state 2 ends the loop. Lifetime uses scaled deltaTime, but the blink
    /// interval uses unscaledDeltaTime.
    /// </summary>
    private IEnumerator RoutineItemTimeOut()
    {
        float timeLimit = 10f;
        float fadeStartTime = timeLimit - 2f;

        float counter = 0;
        float blinkDuration = 0.07f;
        // blinkCounter starts full so the first frame of state 1 toggles at once; blinkOn starts
        // false, so that first toggle hides the display. It then flips every 0.07 seconds.
        float blinkCounter = blinkDuration;
        bool blinkOn = false;

        int state = 0;

        while (IsActive && state < 2)
        {        
            if (Stage.CanUpdate)
            {
                counter += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (counter >= fadeStartTime)
                            state++;
                        break;
                    case 1:
                        blinkCounter += Time.unscaledDeltaTime;

                        if (blinkCounter >= blinkDuration)
                        {
                            blinkCounter = 0;
                            SpinAxisTrans.gameObject.SetActive(blinkOn);
                            blinkOn = !blinkOn;
                        }

                        if (counter >= timeLimit)                        
                            state = 2;

                        break;
                }
            }

            yield return null;
        }

        // IsActive is checked again because the item may have been collected or removed while the
        // loop ran; only a real expiry removes it and reports false to CollectFunction.
        if (IsActive)
        {
            Remove();

            if (CollectFunction != null)
                CollectFunction(false);
        }
    }
    #endregion   

    /// <summary>
    /// Removes the base pickup first, then the separately instantiated display. ItemDisplay must
    /// already have been created, and the trail effect is stopped only if one is assigned.
    /// </summary>
    public override void Remove()
    {
        base.Remove();
        ItemDisplay.Remove();

        if (FloatTowardsPlayerPTFX)
            FloatTowardsPlayerPTFX.Stop();
    }
}
