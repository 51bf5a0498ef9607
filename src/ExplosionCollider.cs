/*
 * Drives a growing damage trigger for an explosion, using the sphere, box or mesh collider that
 * ColliderShape selects. Initiate prepares the damage collider's entity list and resets the shape
 * to disabled. Go clears that list, optionally seeds it with one entity to ignore, enables the
 * shape on the layer matching AttackerType and starts RoutineExplode. That coroutine eases the
 * shape from its start values to its end values, holds, and then resets it. While the shape is
 * active, every trigger or collision contact with a HitCollider becomes a direction and contact
 * point passed to DamageCollider.Collision.
 */
using System.Collections;
using UnityEngine;

public class ExplosionCollider : MonoBehaviour
{
	public void Initiate()
	{
		this.DamageCollider.ActivateEntityList();
		this.ResetCollider();
	}

	/// <summary>
	/// The stored entity is consumed by the next Go call, which adds it to the damage collider's
	/// list and then clears this field, so it affects one explosion only.
	/// </summary>
	public void SetEntityToIgnore(Entity entityToIgnore)
	{
		this.EntityToIgnore = entityToIgnore;
	}

	private Entity EntityToIgnore { get; set; }

	public void Go()
	{
		// Clearing first means entities listed by an earlier Go do not carry over into this
		// explosion.
		this.DamageCollider.EntityList.Clear();
		if (this.EntityToIgnore != null)
		{
			this.DamageCollider.EntityList.Add(this.EntityToIgnore);
			this.EntityToIgnore = null;
		}
		// Sphere and box are set back to their start size before being enabled. The mesh case sets
		// no scale or position here and keeps whatever ResetCollider last left.
		ExplosionColliderShapeType colliderShape = this.ColliderShape;
		if (colliderShape != ExplosionColliderShapeType.Sphere)
		{
			if (colliderShape != ExplosionColliderShapeType.Box)
			{
				if (colliderShape == ExplosionColliderShapeType.Mesh)
				{
					this.MeshCollider.enabled = true;
					switch (this.AttackerType)
					{
					case AttackerType.Player:
						this.MeshCollider.gameObject.layer = Constants.Layers.PlayerAttack;
						break;
					case AttackerType.Enemy:
						this.MeshCollider.gameObject.layer = Constants.Layers.EnemyAttack;
						break;
					case AttackerType.Neutral:
						this.MeshCollider.gameObject.layer = Constants.Layers.NeutralAttack;
						break;
					}
				}
			}
			else
			{
				this.BoxCollider.enabled = true;
				this.BoxCollider.size = this.BoxSizeStart;
				this.BoxCollider.center = this.BoxOffsetStart;
				switch (this.AttackerType)
				{
				case AttackerType.Player:
					this.BoxCollider.gameObject.layer = Constants.Layers.PlayerAttack;
					break;
				case AttackerType.Enemy:
					this.BoxCollider.gameObject.layer = Constants.Layers.EnemyAttack;
					break;
				case AttackerType.Neutral:
					this.BoxCollider.gameObject.layer = Constants.Layers.NeutralAttack;
					break;
				}
			}
		}
		else
		{
			this.SphereCollider.enabled = true;
			this.SphereCollider.radius = this.RadiusStart;
			switch (this.AttackerType)
			{
			case AttackerType.Player:
				this.SphereCollider.gameObject.layer = Constants.Layers.PlayerAttack;
				break;
			case AttackerType.Enemy:
				this.SphereCollider.gameObject.layer = Constants.Layers.EnemyAttack;
				break;
			case AttackerType.Neutral:
				this.SphereCollider.gameObject.layer = Constants.Layers.NeutralAttack;
				break;
			}
		}
		// Started by name so that ForceStop can stop it with StopCoroutine using the same string,
		// which Unity requires for string-started coroutines.
		base.StartCoroutine("RoutineExplode");
	}

	/// <summary>
	/// timer runs from 0 to 1, advancing by deltaTime divided by GrowthDuration only on frames
	/// where Stage.CanUpdate is true, so paused frames do not count. For example, a GrowthDuration
	/// of 0.3 at 60 fps takes about 18 updating frames. Each step feeds the eased value into the
	/// lerps.
	/// </summary>
	private IEnumerator RoutineExplode()
	{
		float timer = 0f;
		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / this.GrowthDuration);
				float easeValue = Calculations.GetEaseValue(timer, this.GrowthEaseType);
				switch (this.ColliderShape)
				{
				case ExplosionColliderShapeType.Sphere:
					this.SphereCollider.radius = Mathf.Lerp(this.RadiusStart, this.RadiusEnd, easeValue);
					break;
				case ExplosionColliderShapeType.Box:
					this.BoxCollider.size = Vector3.Lerp(this.BoxSizeStart, this.BoxSizeEnd, easeValue);
					this.BoxCollider.center = Vector3.Lerp(this.BoxOffsetStart, this.BoxOffsetEnd, easeValue);
					break;
				case ExplosionColliderShapeType.Mesh:
					// For the mesh shape, the Box size and offset fields drive the mesh
					// transform's local scale and position rather than a collider size.
					this.MeshCollider.transform.localScale = Vector3.Lerp(this.BoxSizeStart, this.BoxSizeEnd, easeValue);
					this.MeshCollider.transform.localPosition = Vector3.Lerp(this.BoxOffsetStart, this.BoxOffsetEnd, easeValue);
					break;
				}
			}
			yield return null;
		}
		// With HoldForever set, the coroutine never resets the collider and runs until stopped
		// from outside, as ForceStop does. It clears the damage list every 0.1 seconds so entities
		// still inside can be hit again. Because timer starts at 10, the first clear happens on
		// the first frame.
		if (this.HoldForever)
		{
			timer = 10f;
			while (true)
			{
				timer += Time.deltaTime;
				if (timer >= 0.1f)
				{
					timer = 0f;
					this.DamageCollider.EntityList.Clear();
				}
				yield return null;
			}
		}
		if (this.HoldDuration > 0f)
		{
			yield return new WaitForSeconds(this.HoldDuration);
		}
		this.ResetCollider();
		yield break;
	}

	/// <summary>
	/// Returns the active shape to its start size and the Default layer and disables it, so it
	/// produces no contacts until the next Go.
	/// </summary>
	private void ResetCollider()
	{
		switch (this.ColliderShape)
		{
		case ExplosionColliderShapeType.Sphere:
			this.SphereCollider.radius = this.RadiusStart;
			this.SphereCollider.gameObject.layer = Constants.Layers.Default;
			this.SphereCollider.enabled = false;
			break;
		case ExplosionColliderShapeType.Box:
			this.BoxCollider.size = this.BoxSizeStart;
			this.BoxCollider.center = this.BoxOffsetStart;
			this.BoxCollider.gameObject.layer = Constants.Layers.Default;
			this.BoxCollider.enabled = false;
			break;
		case ExplosionColliderShapeType.Mesh:
			this.MeshCollider.transform.localScale = this.BoxSizeStart;
			this.MeshCollider.transform.localPosition = this.BoxOffsetStart;
			this.MeshCollider.gameObject.layer = Constants.Layers.Default;
			this.MeshCollider.enabled = false;
			break;
		}
	}

	public void ForceStop()
	{
		base.StopCoroutine("RoutineExplode");
		this.ResetCollider();
	}

	/// <summary>
	/// Only this enter callback breaks DestructibleTerrain. The stay callbacks forward the same
	/// HitCollider again on every physics step that it remains in contact.
	/// </summary>
	private void OnTriggerEnter(Collider col)
	{
		HitCollider component = col.GetComponent<HitCollider>();
		if (component)
		{
			this.ExplosionHitSomething(component);
		}
		else
		{
			DestructibleTerrain destructibleTerrain = col.GetComponent<DestructibleTerrain>();
			if (destructibleTerrain != null)
			{
				destructibleTerrain.Explode();
			}
		}
	}

	private void OnTriggerStay(Collider col)
	{
		HitCollider component = col.GetComponent<HitCollider>();
		if (component)
		{
			this.ExplosionHitSomething(component);
		}
	}

	private void OnCollisionEnter(Collision col)
	{
		HitCollider component = col.collider.GetComponent<HitCollider>();
		if (component)
		{
			this.ExplosionHitSomething(component);
		}
	}

	private void OnCollisionStay(Collision col)
	{
		HitCollider component = col.collider.GetComponent<HitCollider>();
		if (component)
		{
			this.ExplosionHitSomething(component);
		}
	}

	/// <summary>
	/// The direction runs from the explosion's position to the target's CentralPoint. For a sphere,
	/// the contact point is offset along that direction by the current radius. For a box, it is
	/// offset along the box's up axis by the centre's height, whatever the direction. For a mesh,
	/// it is offset by half the mesh's own z extent, with no transform scale applied.
	/// </summary>
	private void ExplosionHitSomething(HitCollider hitCollider)
	{
		Vector3 vector = Vector3.zero;
		Vector3 contactPoint = Vector3.zero;
		switch (this.ColliderShape)
		{
		case ExplosionColliderShapeType.Sphere:
			vector = Calculations.GetDirBetween2Vectors(this.SphereCollider.transform.position, hitCollider.CentralPoint);
			contactPoint = this.SphereCollider.transform.position + vector * this.SphereCollider.radius;
			break;
		case ExplosionColliderShapeType.Box:
			vector = Calculations.GetDirBetween2Vectors(this.BoxCollider.transform.position, hitCollider.CentralPoint);
			contactPoint = this.BoxCollider.transform.position + this.BoxCollider.transform.up * this.BoxCollider.center.y;
			break;
		case ExplosionColliderShapeType.Mesh:
			vector = Calculations.GetDirBetween2Vectors(base.transform.position, hitCollider.CentralPoint);
			contactPoint = this.MeshCollider.transform.position + vector * this.MeshCollider.sharedMesh.bounds.size.z * 0.5f;
			break;
		}
		this.DamageCollider.Collision(hitCollider, contactPoint, vector);
	}

	public ExplosionColliderShapeType ColliderShape;

	public SphereCollider SphereCollider;

	public BoxCollider BoxCollider;

	public MeshCollider MeshCollider;

	/// <summary>
	/// Sphere radius at the start and the end of growth.
	/// </summary>
	public float RadiusStart = 0.2f;

	public float RadiusEnd = 1f;

	/// <summary>
	/// Box collider size for the box shape; local scale of the mesh transform for the mesh shape.
	/// </summary>
	public Vector3 BoxSizeStart = new Vector3(1f, 1f, 1f);

	public Vector3 BoxSizeEnd = new Vector3(1f, 4f, 1f);

	/// <summary>
	/// Box collider centre for the box shape; local position of the mesh transform for the mesh
	/// shape.
	/// </summary>
	public Vector3 BoxOffsetStart = new Vector3(0f, 0.5f, 0f);

	public Vector3 BoxOffsetEnd = new Vector3(0f, 2f, 0f);

	public DamageCollider DamageCollider;

	/// <summary>
	/// Seconds of unpaused time taken to grow from start to end values.
	/// </summary>
	public float GrowthDuration = 0.3f;

	public bool HoldForever;

	public EaseType GrowthEaseType;

	/// <summary>
	/// Seconds the fully grown shape stays active before it resets; zero or less skips the wait. It
	/// is never reached when HoldForever is set.
	/// </summary>
	public float HoldDuration = 0.15f;

	public AttackerType AttackerType = AttackerType.Player;

	private const string ROUTINE_EXPLODE = "RoutineExplode";
}
