/*
 * Drives the fall of a character after a hit. Go hands the parent to Rigidbody movement, starts a
 * trail effect and launches the body through RoutineFall. The first liquid entered calls the
 * caller's callback, splashes and slows the body with drag. The first SurfaceCollider hit then
 * makes the parent explode if no liquid was entered, or otherwise lets the body sink and be
 * destroyed ten seconds later. Moving 30 units from the start also destroys the object.
 */
using System.Collections;
using UnityEngine;

public class FallingEnemy : MonoBehaviour
{
	[SerializeField] private Character Parent;
	[SerializeField] private Rigidbody RB;
	[SerializeField] private PooledPTFX FallingPTFX;
	[SerializeField] private SplashSize SplashSize;
	[SerializeField] private Collider WaterCollider;
    [SerializeField] private Collider DamageCollider;
    private bool HasEnteredLiquid { get; set; }
    private bool HasCollidedWithSurface { get; set; }
    private bool IsActive { get; set; }
    private Function EnteredLiquidFunction { get; set; }
    private RunnerStage RunnerStage
	{
		get { return Parent.RunnerStage; }
	}

	public void Go(DamageData damageData, Vector3 forward, Function enteredLiquidFunction)
    {
        Parent.SetRBMovementMode(true);

		RB.freezeRotation = true;
		RB.useGravity = true;
        EnteredLiquidFunction = enteredLiquidFunction;

        FallingPTFX.Go(Parent.RunnerStage, true);

        StartCoroutine(RoutineFall(damageData, forward));

        IsActive = true;
        WaterCollider.enabled = true;
        // The water collider is moved to the terrain-colliding layer so it can meet surfaces and
        // liquid triggers while falling.
        WaterCollider.gameObject.layer = Constants.Layers.CollidesWithTerrain; // FallingPiece
        this.DamageCollider.gameObject.SetActive(true);
    }

    private IEnumerator RoutineFall(DamageData damageData, Vector3 forward)
    {
        var startPos = transform.position;
        float distanceToStart = 0f;
        // The launch is a velocity change of twice the hit direction plus 5 upward; a hit of
        // (1,0,0) gives (2,5,0).
        var force = damageData.HitDir3D * 2f;
        force += Vector3.up * 5f;

        RB.AddForce(force, ForceMode.VelocityChange);

        RB.AddTorque(forward * -0.7f, ForceMode.VelocityChange);

        // The distance is only updated while the stage can update, and the loop checks once per
        // physics step.
        while (distanceToStart < 30f)
        {
            if (Stage.CanUpdate)
            {
                distanceToStart = Vector3.Distance(startPos, transform.position);
            }

            yield return Parent.RunnerStage.YieldFixedUpdate;
        }

        FallingPTFX.Stop(0.2f);
        // The short delay lets the trail effect start stopping before the object goes.
        Destroy(gameObject, 0.3f);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (IsActive == true && HasEnteredLiquid == false)
        {
            var liquid = other.gameObject.GetComponent<Liquid>();

            if (liquid)
            {
                // Set at once so that only the first liquid entered counts.
                HasEnteredLiquid = true;

				// Notify the falling manager that he has fallen in the water
				if(EnteredLiquidFunction != null)
				{
                    EnteredLiquidFunction();
				}

                FallingPTFX.Stop(0.2f);
                if (this.DamageCollider) this.DamageCollider.gameObject.SetActive(false);
                liquid.Splash(SplashSize, transform.position);

                // High drag slows the sinking body, and low angular drag leaves it free to turn.
                RB.drag = 4f;
                RB.angularDrag = 0.2f;
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (IsActive == true && HasCollidedWithSurface == false && collision.collider.gameObject.GetComponent<SurfaceCollider>())
        {
            HasCollidedWithSurface = true;

            if (HasEnteredLiquid == false)
            {
                FallingPTFX.Stop(0.2f);

                // Not enough time to update or turn off RB if destroy the object right away
                RB.isKinematic = true;

                Parent.Explode();
                if (this.DamageCollider) this.DamageCollider.gameObject.SetActive(false);
            }
            // Entered the water then it destroys itself after 10 seconds
            else
            {
                // Underwater, rotation is unfrozen so the body can tumble after striking the
                // surface.
                RB.freezeRotation = false;
                StartCoroutine(RoutineCrashedUnderwater());
            }
        }
    }

    private IEnumerator RoutineCrashedUnderwater()
    {
        yield return new WaitForSeconds(10f);

        Destroy(gameObject);
    }
}
