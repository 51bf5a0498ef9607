/*
 * Drives a flame weapon by cycling a fixed set of FlamethrowerCollider projectiles. Initiate
 * spawns FlamethrowerColliderTotal of them. While the flame is on, RoutineFire launches the
 * collider at the head of the list every FireColliderInterval seconds and moves it to the back, so
 * each one is reused in turn. ActivateFlame starts and stops that routine and the flame particle
 * effect, and it also starts RoutineUpdatePosition, which keeps this object on the turret and
 * aimed. Colliders read Rotation and the radius and speed fields through their Parent reference.
 * Initiate must run before ActivateFlame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Flamethrower : MonoBehaviour
{
    [SerializeField]
    public float FireSpeed = 10f;
    [SerializeField]
    public float FireDistance = 5f;
    [SerializeField]
    public int Damage = 10;
    /// <summary>
    /// Colliders read CollisionRadiusStart and CollisionRadiusEnd on every fixed step and lerp
    /// their radius between the two over FireDistance.
    /// </summary>
    public float CollisionRadiusStart = 0.1f;
    public float CollisionRadiusEnd = 1f;
    [SerializeField]
    private int FlamethrowerColliderTotal = 3;
    [SerializeField]
    private float FireColliderInterval = 0.12f;
    [SerializeField]
    private PooledPTFX FlamePTFX;
    [SerializeField]
    private bool CanFollowCamera;
    [SerializeField]
    private bool UsesSurfaceFire = true;
    [SerializeField]
    private PooledPTFXReference ImpactPTFX;
    [SerializeField]
    private ParticleSystem[] PTFXArray;
    [SerializeField]
    private GameObject FlamethrowerColliderObj;
    [SerializeField]
    private SurfaceFireType SurfaceFireType;
    [SerializeField]
    private HitSoundType HitSoundType;

    /// <summary>
    /// RoutineFire is started and stopped by this name so that StopCoroutine(string) can find it,
    /// so the string must match the method name.
    /// </summary>
    private const string ROUTINE_FIRE = "RoutineFire";
    /// <summary>
    /// The terrain SphereCast starts 0.7 units behind the turret along the facing direction and
    /// runs 1 unit, covering from 0.7 behind to 0.3 ahead.
    /// </summary>
    private const float InitialTerrainDetectionOffset = -0.7f;
    private const float InitialTerrainRayLength = 1f;
    private const float FlameDamageMultiplier = 1f;

    /// <summary>
    /// Colliders are kept in firing order: index 0 fires next and is then moved to the end.
    /// </summary>
    private List<FlamethrowerCollider> ColliderList { get; set; }

    private RunnerStage RunnerStage { get; set; }
    private bool IsUpdatingPosition { get; set; }
    private bool IsOn { get; set; }
    public Quaternion Rotation { get; set; }
    private Transform Turret { get; set; }
    public Function EnergyUsedFunction { get; set; }

    private AttackerType AttackerType { get; set; }
    /// <summary>
    /// The original Y velocity curve is captured once because the camera-follow step overwrites X
    /// and Z each frame and writes this Y curve back.
    /// </summary>
    private ParticleSystem.MinMaxCurve FlameVelocityCurveY { get; set; }

    private bool HasBeenInitiated { get; set; }
    /// <summary>
    /// The WaitForSeconds is cached so that each shot does not allocate a new one.
    /// </summary>
    private YieldInstruction YieldFireInterval { get; set; }
    private int TerrainLayerMask { get; set; }

    /// <summary>
    /// The first call stores shared state. Later calls only clear the list before spawning a fresh
    /// set of colliders; ClearForReuse destroys the old collider objects, not this method.
    /// </summary>
    public void Initiate(RunnerStage runnerStage, Transform turret, AttackerType attackerType, Collider[] colliderIgnoreArray = null)
    {
        if (!HasBeenInitiated)
        {
            RunnerStage = runnerStage;
            TerrainLayerMask = runnerStage.ReferenceHolder.LayerMaskBasicTerrain;

            if (attackerType == AttackerType.Player)
            {
                // The impact effect pool is registered only for the player, and Remove unregisters
                // it under the same condition.
                RunnerStage.ObjectPool.AddPTFXPool(ImpactPTFX.PooledPTFX, true);
            }
            if (CanFollowCamera)
            {
                // When CanFollowCamera is set, PTFXArray must hold at least one element.
                FlameVelocityCurveY = PTFXArray[0].velocityOverLifetime.y;
            }

            AttackerType = attackerType;

            Turret = turret;

            ColliderList = new List<FlamethrowerCollider>();

            YieldFireInterval = new WaitForSeconds(FireColliderInterval);

            HasBeenInitiated = true;
        }
        else
        {
            ColliderList.Clear();
        }


        for (int i = 0; i < FlamethrowerColliderTotal; i++)
        {
            FlamethrowerCollider flamethrowerCollider = Instantiate(FlamethrowerColliderObj).GetComponent<FlamethrowerCollider>();
            flamethrowerCollider.Initiate(runnerStage, this, Damage, ImpactPTFX.PooledPTFX, attackerType, colliderIgnoreArray, UsesSurfaceFire, SurfaceFireType, HitSoundType);

            ColliderList.Add(flamethrowerCollider);
        } 
    }
    /// <summary>
    /// Only colliders that already exist are changed; the Damage field is left as it was, so a
    /// later Initiate spawns colliders with the original Damage.
    /// </summary>
    public void ChangeDamage(int newDamage)
    {
        foreach (FlamethrowerCollider f in ColliderList)
        {
            f.ChangeDamage(newDamage);
        }
    }

    public void ActivateFlame(bool com, bool playSound = true)
    {
        if (com)
        {
            // The position routine is started only if it is not already running. UpdatePosition is
            // called first so the flame is placed correctly on this frame.
            if (!IsUpdatingPosition)
            {
                UpdatePosition();

                StartCoroutine(RoutineUpdatePosition());
            }

            if (!IsOn)
            {
                IsOn = true;

                StartCoroutine(ROUTINE_FIRE);

                FlamePTFX.Go(RunnerStage, playSound);
            }
        }
        else
        {
            if (IsOn)
            {
                IsOn = false;

                // The flame visual fades over 0.2 s. The position routine keeps running and ends
                // on its own.
                StopCoroutine(ROUTINE_FIRE);

                FlamePTFX.Stop(0.2f);
            }
        }
    }

    /// <summary>
    /// The routine yields before each pass, so it runs from the next frame onward. Once the flame
    /// is off it keeps tracking the turret for 2 seconds of unpaused time, so lingering particles
    /// stay in place. Turning the flame back on within that time resets the counter.
    /// </summary>
    private IEnumerator RoutineUpdatePosition()
    {
        IsUpdatingPosition = true;

        float finishCounter = 0;
        float finishTimeLimit = 2;

        while (IsUpdatingPosition)
        {
            yield return null;

            if (Stage.CanUpdate)
            {
                if (CanFollowCamera)
                {
                    Vector3 camVel = RunnerStage.CameraVelocity;

                    foreach (ParticleSystem p in PTFXArray)
                    {
                        var velOverLifeModule = p.velocityOverLifetime;
                        // X and Z become constant curves equal to the camera velocity so the
                        // emitted particles drift along with the moving camera.
                        velOverLifeModule.x = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0, camVel.x)));
                        velOverLifeModule.y = FlameVelocityCurveY;
                        velOverLifeModule.z = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0, camVel.z)));
                    }
                }


                UpdatePosition();

                if (IsOn)
                {
                    finishCounter = 0;
                }
                else
                {
                    finishCounter += Time.deltaTime;

                    if (finishCounter >= finishTimeLimit)
                    {
                        IsUpdatingPosition = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The player aims along the player's facing direction. Other attackers use the turret's
    /// forward. A non-player with no turret keeps its previous Rotation.
    /// </summary>
    private void UpdatePosition()
    {
        if (Turret != null)
        {
            transform.position = Turret.transform.position;
        }

        if (AttackerType == AttackerType.Player)
        {
            Rotation = Quaternion.LookRotation(RunnerStage.Player.FacingDirV3);
        }
        else if (Turret)
        {
            Rotation = Quaternion.LookRotation(Turret.transform.forward);
        }

        transform.rotation = Rotation;
    }

    /// <summary>
    /// The first pass runs as soon as the routine starts, so a collider fires immediately and then
    /// again every FireColliderInterval.
    /// </summary>
    private IEnumerator RoutineFire()
    {
        while (IsOn)
        {
            if (ColliderList.Count > 0)
            {
                FlamethrowerCollider t = ColliderList[0];

                Vector3 dir = Vector3.zero;
                bool fireFlame = true;

                if (AttackerType == AttackerType.Player)
                {
                    dir = RunnerStage.Player.FacingDirV3;

                    //Terrain block check
                    RaycastHit hit;

                    // If terrain lies within the short sweep, this shot is skipped. The list is
                    // not rotated, but EnergyUsedFunction is still called.
                    if (Physics.SphereCast(Turret.transform.position + dir * InitialTerrainDetectionOffset, t.TerrainCollider.radius, dir, out hit, InitialTerrainRayLength, TerrainLayerMask))
                    {
                        fireFlame = false;
                    }
                }
                else dir = Turret.transform.forward;

                if (fireFlame)
                {
                    t.Fire(Turret.transform.position, dir, RunnerStage.MainRouteData.ForwardDir, FlameDamageMultiplier);

                    ColliderList.RemoveAt(0);
                    ColliderList.Add(t);
                }

                if (EnergyUsedFunction != null)
                {
                    EnergyUsedFunction();
                }
            }
            else print("flame thrower has run out of colliders!");

            yield return YieldFireInterval;
        }
    }


    /// <summary>
    /// This stops the flame and destroys the collider objects. The list still holds the destroyed
    /// references until the next Initiate clears it.
    /// </summary>
    public void ClearForReuse()
    {
        ActivateFlame(false, true);

        for (int i = 0; i < ColliderList.Count; i++)
        {
            Destroy(ColliderList[i].gameObject);
        }
    }
    public void Remove()
    {
        ActivateFlame(false, true);

        // The flame effect is detached and destroyed 1.5 s later, so its particles can finish
        // after this object is gone.
        FlamePTFX.transform.SetParent(null);
        Destroy(FlamePTFX.gameObject, 1.5f);

        if(AttackerType == AttackerType.Player) RunnerStage.ObjectPool.RemovePTFXPool(ImpactPTFX.PooledPTFX);

        for (int i = 0; i < ColliderList.Count; i++)
        {
            Destroy(ColliderList[i].gameObject);
        }

        Destroy(gameObject);
    }
}
