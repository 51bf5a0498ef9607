/*
 * Plays a one-shot expanding ring, and Initiate must run first to store the camera, look up the
 * colour property name and hide the renderer. Go shows the ring and can arm a damage circle
 * collider. It starts coroutines that grow two bones from start to end scale over Duration with an
 * ease, blend and fade the colour, face the camera, and scroll the texture while active. The
 * collider radius follows the outer scale until a timed coroutine switches the collider off.
 */
using System.Collections;
using UnityEngine;

//===============================================================================================
public class ShockWave : MonoBehaviour
{
	public Renderer Renderer;
	public Transform BoneInner;
	public Transform BoneOuter;
	public float ScaleInnerStart = 0.1f;
	public float ScaleOuterStart = 1f;
	public float ScaleInnerEnd = 7f;
	public float ScaleOuterEnd = 11f;
	public Color ColourStart = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	public Color ColourEnd = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	public Vector2 Elipse = new Vector2(1f, 1f);
	public EaseType EaseType = EaseType.EaseOutQuad;
	public float Duration = 0.6f;
	[Range(0f, 1f)]
	public float FadeStartTime = 0.6f;
	public float TextureScale = 4f;
	public float TextureScrollSpeed = 0.15f;
	public bool UseUnscaledTime;
	public bool UsesAnimatedTexture;
	public float ColliderScaleMultiplier = 1f;
	public DamageCollider DamageCollider;
	[Range(0f, 1f)]
	public float DisableColliderTime = 0.6f;
	//===============================================================================================
	private bool IsActive { get; set; }
	private CircleCollider2D Collider { get; set; }
	private bool ColliderActive { get; set; }
	private string ColourStr { get; set; }
	private Camera Cam { get; set; }

	//===============================================================================================
	public void Initiate(Camera cam)
	{
		this.Cam = cam;
		// Renderer.material gives this renderer its own material instance, so later colour and
		// texture changes affect only this wave.
		this.ColourStr = Constants.MaterialProperties.GetColourString(this.Renderer.material);
		this.Renderer.enabled = false;
	}

	//===============================================================================================
	public void Go(float damageMultiplier = 1f, bool ownedByPlayer = false)
	{
		this.Renderer.enabled = true;
		IsActive = true;

		if (this.DamageCollider)
		{
			ColliderActive = true;
			this.DamageCollider.DamageMultiplier = damageMultiplier;

			if (ownedByPlayer)
			{
				this.DamageCollider.gameObject.layer = Constants.Layers.PlayerAttack;
			}

			// ColliderActive is already set, so the SetScaleOuter call below sizes the radius
			// straight away.
			Collider = this.DamageCollider.GetComponent<CircleCollider2D>();
			Collider.gameObject.SetActive(true);
			StartCoroutine(RoutineDisableCollider());
		}

		SetScaleInner(this.ScaleInnerStart);
		SetScaleOuter(this.ScaleOuterStart);
		StartCoroutine(RoutineGo());

		if (!UsesAnimatedTexture)
		{
			this.Renderer.material.SetTextureScale("_MainTex", new Vector2(this.TextureScale, 1f));

			float offset = Random.value;
			UpdateTextureOffset(offset);

			if (this.TextureScrollSpeed != 0f)
			{
				StartCoroutine(RoutineScrollTexture(offset));
			}
		}

		// This runs after RoutineGo's first step, so the colour shown first is ColourStart at full
		// alpha.
		UpdateColour(this.ColourStart, 1f);
	}

	private IEnumerator RoutineGo()
	{
		float timer = 0f;

		while (timer < 1f)
		{
			if (Stage.CanUpdate || UseUnscaledTime)
			{
				float timeElement = Time.deltaTime;

				if (UseUnscaledTime)
				{
					timeElement = Time.unscaledDeltaTime;
				}

				timer = Mathf.MoveTowards(timer, 1f, timeElement / this.Duration);
				// timer is linear progress from 0 to 1 over Duration seconds. The eased value
				// drives scale and colour, while the fade uses the linear timer.
				float easeTimer = Calculations.GetEaseValue(0f, 1f, timer, 1f, this.EaseType);
				float scaleInner = Mathf.Lerp(this.ScaleInnerStart, this.ScaleInnerEnd, easeTimer);
				float scaleOuter = Mathf.Lerp(this.ScaleOuterStart, this.ScaleOuterEnd, easeTimer);
				float alphaMultiplier = 1f;

				// Alpha falls linearly from 1 to 0 over the progress after FadeStartTime. With
				// 0.6, progress 0.8 gives t = 0.2 × 2.5 = 0.5, so alpha is halved.
				if (timer >= this.FadeStartTime)
				{
					float t = Mathf.Lerp(0f, 1f, (timer - this.FadeStartTime) * (1f / (1f - this.FadeStartTime)));
					alphaMultiplier = Mathf.Lerp(1f, 0f, t);
				}

				Color colour = Color.Lerp(this.ColourStart, this.ColourEnd, easeTimer);
				UpdateColour(colour, alphaMultiplier);

				SetScaleInner(scaleInner);
				SetScaleOuter(scaleOuter);
				// Turns the wave's forward axis toward the camera every frame.
				this.transform.LookAt(this.Cam.transform.position);
			}

			yield return null;
		}

		IsActive = false;
		this.Renderer.enabled = false;
	}

	private IEnumerator RoutineScrollTexture(float offset)
	{
		while (IsActive)
		{
			if (Stage.CanUpdate || UseUnscaledTime)
			{
				float timeElement = Time.deltaTime;

				if (UseUnscaledTime)
				{
					timeElement = Time.unscaledDeltaTime;
				}

				// Offset is kept in [0, 1) by one wrap per frame, which holds while speed times
				// frame time stays below 1.
				offset += this.TextureScrollSpeed * timeElement;

				if (offset >= 1f)
				{
					offset--;
				}
				else if (offset < 0f)
				{
					offset++;
				}

				UpdateTextureOffset(offset);
			}

			yield return null;
		}
	}
	private IEnumerator RoutineDisableCollider()
	{
		// WaitForSeconds uses scaled time and ignores Stage.CanUpdate and UseUnscaledTime. With
		// the defaults this is 0.6 × 0.6 = 0.36 seconds.
		float disableTime = this.Duration * this.DisableColliderTime;
		yield return new WaitForSeconds(disableTime);
		Collider.gameObject.SetActive(false);
		ColliderActive = false;
	}

	private void SetScaleInner(float scale)
	{
		this.BoneInner.transform.localScale = new Vector3(scale * this.Elipse.x, scale * this.Elipse.y, 1f);
	}

	private void SetScaleOuter(float scale)
	{
		this.BoneOuter.transform.localScale = new Vector3(scale * this.Elipse.x, scale * this.Elipse.y, 1f);

		if (ColliderActive)
		{
			// Radius is one tenth of the outer scale times the multiplier, so an outer scale of 11
			// gives 1.1. The Elipse factors are not applied here.
			Collider.radius = (scale * 0.1f) * this.ColliderScaleMultiplier;
		}
	}

	private void UpdateColour(Color colour, float alphaMultiplier)
	{
		this.Renderer.material.SetColor(ColourStr, new Color(colour.r, colour.g, colour.b, colour.a * alphaMultiplier));
	}

	private void UpdateTextureOffset(float offset)
	{
		this.Renderer.material.SetTextureOffset("_MainTex", new Vector2(offset, 0f));
	}
}
