/*
 * Turns one piece of a broken object into a free physics body that flies off, spins, splashes into
 * liquid and is later removed or parked for reuse. For pooled use, InitiatePooled records the
 * starting hierarchy, pose and collider state once, and RestorePooled puts them back after
 * Destroyed has parked the piece. Explode, through ExplodePrivate, detaches the piece, readies its
 * collider and Rigidbody, sets launch and spin velocities, then starts RoutineDistance, which
 * loops while IsAlive is true. Hitting anything not on the Giblet layer, flying too far or timing
 * out ends the piece through Destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplodingPart : MonoBehaviour
{
    // Add the force value to this number when setting the velocity when exploding, 1 being the default and 2 would be add twice the force to the explosion
    public float VelocityMultiplier = 1f;
    public bool IsSprite;
    public bool IsPartOfLightExplosion = true;
    public bool ExplodeOnImpact = true;
    public PooledPTFXReference ExplodePTFXRef;
    public PooledPTFXReference FallingPTFXRef;
    public Transform FallingPTFXPointTrans;
    public ParticleSystem UniqueFallingPTFX;
    public SplashSize SplashSize;
    public SpinSpeedType SpinSpeed;
    public ExplodingPartDirectionType DirectionType;
    public float CameraVelocityMultiplier;
    public Transform MeshTrans;
    public Collider Collider;
    public SoundData ExplodeSound;
    public float UpwardForceMin;
    public float UpwardForceMax;
    public float ExplodeDelay;
    public bool CanColliderWithOtherExplodingParts = true;
    /// <summary>
    /// Parent of this object at pool setup, restored only when the mesh is a separate object.
    /// </summary>
    private Transform ExplodingPartParent { get; set; }
    public FunctionVector3 ExplodedFunction { get; set; }
	private RunnerStage RunnnerStage { get; set; }
    private PooledPTFX FallingPTFX { get; set; }
    protected bool IsAlive { get; set; }
    private Camera Cam { get; set; }
    private Liquid Liquid { get; set; }
    protected Rigidbody RB { get; set; }
    private bool IsPooled { get; set; }
    /// <summary>
    /// True when the mesh starts inactive; such parts get a parked Rigidbody at pool setup and have
    /// it destroyed again in Destroyed.
    /// </summary>
    private bool IsPooledAndPreGeneratesRB { get; set; }
    // If the collider is disactivated when pooling, this allows us to remember if we would like it to start active when it's restored
    private bool ColliderShouldBeActiveWhenRestored { get; set; }
    /// <summary>
    /// Parent of MeshTrans at setup; when MeshTrans is this object, this is this object's own
    /// parent.
    /// </summary>
    private Transform PooledMeshParent { get; set; }
    private Vector3 PooledEXPLocalPosition { get; set; }
    private Vector3 PooledEXPLocalRotation { get; set; }
    private Vector3 PooledMeshLocalPosition { get; set; }
    private Vector3 PooledMeshLocalRotation { get; set; }
    private bool PooledEXPAndMeshAreTheSame { get; set; }
    private bool DefaultMeshActiveState { get; set; }
    private float SpinSpeedMultiplier { get; set; }
    private const float RandomDirLimit = 45f;
    private const float MaxDistance = 50f;
    private const float BecomeCollidableTime = 0.1f;
    private const float MaximumLifespan = 15f;

    public void InitiatePooled()
    {
        DefaultMeshActiveState = MeshTrans.gameObject.activeSelf;
        IsPooledAndPreGeneratesRB = !DefaultMeshActiveState;
        IsPooled = true;
        PooledMeshParent = MeshTrans.transform.parent;

        if (MeshTrans == transform)
        {
            PooledEXPAndMeshAreTheSame = true;
        }
        else
        {
            PooledMeshLocalPosition = MeshTrans.transform.localPosition;
            PooledMeshLocalRotation = MeshTrans.transform.localEulerAngles;
            ExplodingPartParent = transform.parent;
        }

        if (Collider != null)
        {
            ColliderShouldBeActiveWhenRestored = Collider.enabled;
        }

        PooledEXPLocalPosition = transform.localPosition;
        PooledEXPLocalRotation = transform.localEulerAngles;

        if (IsPooledAndPreGeneratesRB)
        {
            // The body is kinematic and has no gravity, so it stays put until ExplodePrivate
            // switches it to a dynamic body.
            CreateRigidBody(false);
        }
    }

    public void RestorePooled()
    {
        // A part that is still flying is parked first, which also deactivates it.
        if (IsAlive)
        {
            Destroyed();
        }

        // When the part is its own mesh, setting the mesh's active state also sets this object's,
        // so it needs no separate reactivation.
        if (PooledEXPAndMeshAreTheSame == true)
        {
            transform.SetParent(PooledMeshParent);
            transform.localPosition = PooledEXPLocalPosition;
            transform.localEulerAngles = PooledEXPLocalRotation;
            MeshTrans.gameObject.SetActive(DefaultMeshActiveState);
        }
        else
        {
            // Destroyed deactivates pooled parts, so the object is switched back on before its
            // mesh is put back under the recorded parent.
            gameObject.SetActive(true);
            MeshTrans.transform.SetParent(PooledMeshParent);
            MeshTrans.transform.localPosition = PooledMeshLocalPosition;
            MeshTrans.transform.localEulerAngles = PooledMeshLocalRotation;
            MeshTrans.gameObject.SetActive(DefaultMeshActiveState);
            transform.SetParent(ExplodingPartParent);
            transform.localPosition = PooledEXPLocalPosition;
            transform.localEulerAngles = PooledEXPLocalRotation;
        }
    }

    protected void ExplodePrivate(RunnerStage runnerStage)
    {
        RunnnerStage = runnerStage;

        if (!IsPooled)
        {
            // Unpooled parts drop any Rigidbody on the mesh, so that only the one on this object
            // drives the physics.
            Rigidbody meshTrans = MeshTrans.GetComponent<Rigidbody>();

            if (meshTrans)
            {
                Destroy(meshTrans);
            }
        }

        // Falling PTFX - disconnected from the divided object
        if (FallingPTFXRef != null)
        {
            FallingPTFX = runnerStage.PTFXPoolDictionary[FallingPTFXRef.PooledPTFX].PullPTFX();

            Transform fallingPTFXPointTransFinal = transform;
            if (FallingPTFXPointTrans != null) fallingPTFXPointTransFinal = FallingPTFXPointTrans;

            if (FallingPTFX)
            {
                FallingPTFX.Go(fallingPTFXPointTransFinal, Vector3.zero, Vector3.zero);
            }
        }

        // The part is detached from the broken object so it moves on its own; a separate mesh is
        // reactivated if needed and placed under this object so it follows the Rigidbody.
        transform.SetParent(null);

        if (MeshTrans.transform != transform)
        {
            if (!MeshTrans.gameObject.activeSelf)
            {
                MeshTrans.gameObject.SetActive(true);
            }

            MeshTrans.SetParent(transform);
        }

        IsAlive = true;

        if (Collider != null)
        {
            Collider.enabled = true;
            // The Default layer lasts only until RoutineDistance moves the collider to the
            // terrain-colliding layer after BecomeCollidableTime (0.1 s).
            Collider.gameObject.layer = Constants.Layers.Default;
            Collider.isTrigger = false;
        }

        // A pooled part can keep its parked Rigidbody between uses, and that body is switched back
        // to dynamic here; otherwise a new one is added.
        if (RB == null)
        {
            CreateRigidBody(true);
        }
        else
        {
            RB.isKinematic = false;
            RB.useGravity = true;
            RB.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    private void CreateRigidBody(bool explodeNow)
    {
        RB = gameObject.AddComponent<Rigidbody>();
        // Zero angular drag keeps the spin going; the Slow type uses 1.5 so that the spin dies
        // down.
        RB.angularDrag = 0f;

        if (SpinSpeed == SpinSpeedType.Slow)
        {
            RB.angularDrag = 1.5f;
        }

        if (explodeNow)
        {
            RB.interpolation = RigidbodyInterpolation.Interpolate;
        }
        else
        {
            RB.useGravity = false;
            RB.isKinematic = true;
        }
    }

    public virtual void Explode(RunnerStage runnerStage, Vector3 centralPoint, DamageData damageData)
    {
        ExplodePrivate(runnerStage);

        Vector3 dir = Vector3.zero;

        // Any other DirectionType leaves this at zero before the camera and upward terms are
        // added.
        switch (DirectionType)
        {
            case ExplodingPartDirectionType.RelativeToCentralPoint:
                // Points from the central point toward the part, turned by up to 45 degrees each
                // around the forward, up and right axes, then scaled by 3 to 9 and by
                // VelocityMultiplier.
                dir = (Quaternion.AngleAxis(Random.Range(-RandomDirLimit, RandomDirLimit), Vector3.forward) * Quaternion.AngleAxis(Random.Range(-RandomDirLimit, RandomDirLimit), Vector3.up) * Quaternion.AngleAxis(Random.Range(-RandomDirLimit, RandomDirLimit), Vector3.right) * Calculations.GetDirBetween2Vectors(centralPoint, transform.position) * Random.Range(3f, 9f)) * VelocityMultiplier;
                break;
            case ExplodingPartDirectionType.RelativeToDamageDir:
                float y = 0f;

                if (!runnerStage.IsZeroGravityStage)
                {
                    y = Random.Range(5f, 6f);
                }
                // Zero Gravity Stages
                else
                {
                    y = Random.Range(-3.5f, 3.5f);
                }

                // The horizontal part is the hit direction turned up to 50 degrees around the
                // vertical and scaled 4 to 5, and its height is replaced by y. With hit direction
                // (1,0,0), no turn, scale 4.5, y of 5.5 and multiplier 1, the result is (4.5, 5.5,
                // 0).
                Vector3 dir2 = Quaternion.AngleAxis(Random.Range(-50f, 50f), Vector3.up) * damageData.HitDir3D * Random.Range(4f, 5f);
                dir = new Vector3(dir2.x, y, dir2.z) * VelocityMultiplier;
                break;
        }

        if (!Mathf.Approximately(CameraVelocityMultiplier, 0f))
        {
            dir += runnerStage.CameraVelocity * CameraVelocityMultiplier;
        }

        // The upward and camera terms are added after the multiplier, so VelocityMultiplier does
        // not scale them.
        dir += Vector3.up * Random.Range(UpwardForceMin, UpwardForceMax);
        RB.velocity = dir;

        if (!IsSprite)
        {
            // insideUnitCircle is two-dimensional, so the spin axis lies in the world X-Y plane at
            // a random angle.
            Vector3 pow = UnityEngine.Random.insideUnitCircle.normalized;
            float[] spinSpeed = GetSpinSpeed;
            // The spin speed is drawn between the two bounds given for the SpinSpeed type.
            RB.angularVelocity = pow * UnityEngine.Random.Range(spinSpeed[0], spinSpeed[1]);
        }
		else
        {
			// Sprites do not tumble; RoutineDistance turns them to face this camera each frame
			// instead.
			Cam = RunnnerStage.CamStage.Cam;
			RB.freezeRotation = true;
        }

        if (UniqueFallingPTFX != null)
        {
            UniqueFallingPTFX.Play();
        }

        StartCoroutine(RoutineDistance());
    }

    private float[] GetSpinSpeed
    {
        get
        {
            switch (SpinSpeed)
            {
                case SpinSpeedType.Normal: return new float[] { 50f, 350f };
                case SpinSpeedType.Slow: return new float[] { 10f, MaximumLifespan };
                default: return null;
            }
        }
    }

    private IEnumerator RoutineDistance()
    {
        var startPoint = transform.position;
        bool becameCollidable = false;
        float timer = 0f;
        float spriteRot = 0f;
        float spriteRotSpeed = Random.Range(100f, 300f);
        float spriteRotDir = 1f;

        // Picks a clockwise or anticlockwise roll for sprites with even odds.
        if (Random.value >= 0.5f)
        {
            spriteRotDir = -1f;
        }

        while (IsAlive)
        {
            // The timer and checks only advance while the stage allows updates, so a paused stage
            // also pauses the lifespan.
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                if (IsSprite)
                {
					spriteRot += spriteRotSpeed * spriteRotDir * Time.deltaTime;
					// Faces the camera, then rolls around its own forward axis by the accumulated
					// angle, giving a spinning billboard.
					MeshTrans.LookAt(Cam.transform.position, Vector3.up);
					MeshTrans.Rotate(Vector3.forward, spriteRot, Space.Self);
                }

                // The delay lets the part clear the object it came from before it can collide with
                // terrain.
                if (becameCollidable == false && Collider != null && timer >= BecomeCollidableTime)
                {
                    becameCollidable = true;
                    Collider.gameObject.layer = Constants.Layers.CollidesWithTerrain;
                }

                // Parts that explode on impact have no time limit here; they end by distance or by
                // collision.
                if (Vector3.Distance(transform.position, startPoint) > MaxDistance)
                {
                    Destroyed();
                }
                else if (ExplodeOnImpact == false && timer >= MaximumLifespan)
                {
                    Destroyed();
                }
            }

            yield return null;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (IsAlive && SplashSize != SplashSize.Tiny)
        {
            Liquid liquid = other.GetComponent<Liquid>();

            // Liquid remembers the last liquid entered, so entering the same one again gives no
            // second splash; a splash also needs a downward speed above 3.
            if (liquid && liquid != Liquid)
            {
                Liquid = liquid;

                if (RB.velocity.y < -3f)
                {
                    Liquid.Splash(SplashSize, transform.position);
                }
            }
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        // Contacts with objects on the Giblet layer are ignored, so fragments do not set each
        // other off.
        if (IsAlive && ExplodeOnImpact && col.gameObject.layer != Constants.Layers.Giblet)
        {
            if (ExplodePTFXRef != null)
            {
                RunnnerStage.CreatePooledPTFX(ExplodePTFXRef.PooledPTFX, transform.position, Quaternion.identity);
            }

            if (ExplodeSound != null)
            {
                RunnnerStage.SoundPlayer.PlaySound(ExplodeSound, transform.position);
            }

            Destroyed();
        }
    }

    protected virtual void Destroyed()
    {
        // I can do a check to see if it's already been destroyed through IsAlive because the fragment might collide with two walls and would call this method twice
        // sometimes causing the program to crash if it's a pooled object. However Destroy might be too harsh for pooled objects since they can be reinstated later...
        if (IsAlive)
        {
            // Clearing IsAlive first makes any second call do nothing and ends the RoutineDistance
            // loop.
            IsAlive = false;

            RemoveFallingPTFX();

            if (IsPooled == false)
            {
                Destroy(gameObject);
            }
            else
            {
                // A Rigidbody made at explode time stays on the object, parked as kinematic with
                // no gravity or interpolation, and ExplodePrivate reuses it.
                if (IsPooledAndPreGeneratesRB == false)
                {
                    RB.isKinematic = true;
                    RB.interpolation = RigidbodyInterpolation.None;
                    RB.useGravity = false;
                }
                // Otherwise delete the rigidbody so is in it's original state
                else
                {
                    Destroy(RB);
                }

                if (Collider != null)
                {
                    // The collider returns to its pool state: Default layer, trigger, and the
                    // enabled state recorded in InitiatePooled.
                    Collider.gameObject.layer = Constants.Layers.Default;
                    Collider.isTrigger = true;
                    Collider.enabled = ColliderShouldBeActiveWhenRestored;
                }

                Liquid = null;
                gameObject.SetActive(false);
            }
        }
    }

    private void RemoveFallingPTFX()
    {
        // Removing the falling PTFX
        if (FallingPTFX != null)
        {
            // The pooled effect fades over 0.2 s and is detached so it is not hidden along with
            // this part.
            FallingPTFX.Stop(0.2f);
            FallingPTFX.DisconnectFromParent();
            FallingPTFX = null;
        }

        if (UniqueFallingPTFX != null)
        {
            UniqueFallingPTFX.Stop();
            // It is unparented and destroyed after 2.5 s, so its remaining particles can finish.
            UniqueFallingPTFX.transform.SetParent(null);
            Destroy(UniqueFallingPTFX.gameObject, 2.5f);
        }
    }

    public void Remove()
    {
        if (Collider != null)
        {
            // Destroys the collider's whole GameObject, not only the component.
            Destroy(Collider.gameObject);
        }
    }
}
