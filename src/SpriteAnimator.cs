/*
 * Plays flipbook animations from a sprite-sheet texture by moving the material's main texture
 * offset. Awake picks a material from a particle system's trails, an AraTrail or a mesh renderer,
 * selects the first animation and sets the per-cell scale. Turning AnimationOn on starts a frame
 * coroutine and, if enabled, a scrolling coroutine, and both end when it is turned off. PlayAnim
 * and SetFrame set the frame directly, and DrawFrame turns the current frame plus scroll into an
 * offset.
 */
using System.Collections;
using System.Collections.Generic;
using Ara;
using UnityEngine;
using UnityEngine.Rendering;

//===============================================================================================
[System.Serializable]
public class SpriteAnimationDefinition
{
	public int StartFrame;
	public int EndFrame;
	public float Speed;
	public int LinkingAnimation;
	public Function AnimationFinishedFunction;
}

//===============================================================================================
public class SpriteAnimator : MonoBehaviour
{
	[SerializeField] private bool IsLooping = true;
	[SerializeField] private ParticleSystem ParticleSystem = default;
	[SerializeField] private AraTrail AraTrail = default;
	[SerializeField] private MeshRenderer MeshRenderer = default;
	public List<SpriteAnimationDefinition> Animations = default;
	[SerializeField] private Vector2Int RowSize = new Vector2Int(1, 1);
	public Vector2 ForcedTextureScale = default;
	[SerializeField] private bool HasScrollingTextures = default;
	[SerializeField] private Vector2 TexScrollSpeed = default;
	//===============================================================================================
	private Material Material { get; set; }
	private SpriteAnimationDefinition AnimCurrent { get; set; }
	private float FrameF { get; set; }
	private int Frame { get; set; }
	private Vector2 TexScale;
	private Vector2 TexScroll;
	//===============================================================================================
	private bool _AnimationOn;
	public bool AnimationOn
	{
		get
		{
			return _AnimationOn;
		}
		set
		{
			// Coroutines start only on a change from off to on, and turning it off lets both loops
			// exit at their next check.
			if (_AnimationOn != value)
			{
				_AnimationOn = value;

				if (value)
				{
					StartCoroutine(RoutineUpdate());

					if (HasScrollingTextures)
					{
						StartCoroutine(RoutineScrollTexture());
					}
				}
			}
		}
	}

	//===============================================================================================
	private void Awake()
	{
		if (this.ParticleSystem)
		{
			ParticleSystemRenderer renderer = this.ParticleSystem.GetComponent<ParticleSystemRenderer>();
			// The trail material is copied and assigned back, so offset changes do not reach the
			// shared asset.
			this.Material = Instantiate(renderer.trailMaterial);
			renderer.trailMaterial = this.Material;
		}
		else if (this.AraTrail)
		{
			this.Material = Instantiate(this.AraTrail.materials[0]);
			this.AraTrail.materials[0] = this.Material;
		}
		else
		{
			this.Material = this.MeshRenderer.material;
		}

		// Animations must hold at least one entry, since slot 0 becomes the default.
		this.AnimCurrent = this.Animations[0];

		SetTextureScale();
	}

	public void SetTextureScale()
	{
		float scaleX;
		if (Mathf.Approximately(ForcedTextureScale.x, 0f))
		{
			// An unforced axis shows one cell, so a RowSize of (4, 2) gives a scale of (0.25,
			// 0.5).
			scaleX = 1f / RowSize.x;
		}
		else
		{
			scaleX = ForcedTextureScale.x;
		}
		float scaleY;
		if (Mathf.Approximately(ForcedTextureScale.y, 0f))
		{
			scaleY = 1f / RowSize.y;
		}
		else
		{
			scaleY = ForcedTextureScale.y;
		}
		TexScale = new Vector2(scaleX, scaleY);
		Material.SetTextureScale("_MainTex", TexScale);
	}

	//===============================================================================================
	private IEnumerator RoutineUpdate()
	{
		while (this.AnimationOn)
		{
			if (Stage.CanUpdate)
			{
				if (AnimCurrent.Speed != 0f)
				{
					UpdateAnimation();
				}
			}

			yield return null;
		}
	}
	private IEnumerator RoutineScrollTexture()
	{
		while (this.AnimationOn)
		{
			if (Stage.CanUpdate)
			{
				TexScroll += TexScrollSpeed * Time.deltaTime;

				if (TexScroll.x >= 1f)
				{
					TexScroll.x--;
				}
				else if (TexScroll.x < 0f)
				{
					TexScroll.x++;
				}
				if (TexScroll.y >= 1f)
				{
					TexScroll.y--;
				}
				else if (TexScroll.y < 0f)
				{
					TexScroll.y++;
				}
				DrawFrame();
			}

			yield return null;
		}
	}

	private void UpdateAnimation()
	{
		// FrameF counts frames at Speed per second. With Speed 12, StartFrame 0 and EndFrame 3,
		// the frame reaches 4 after about 0.33 s and the end handling runs.
		this.FrameF += (this.AnimCurrent.Speed * Time.deltaTime);
		int frame = Mathf.FloorToInt(this.FrameF);

		if (frame != this.Frame)
		{
			this.Frame = frame;

			if (this.Frame >= this.AnimCurrent.EndFrame + 1)
			{
				// IsLooping applies to every animation and takes precedence over LinkingAnimation.
				// Restarting at StartFrame drops any fractional overshoot.
				if (IsLooping)
				{
					this.FrameF = this.AnimCurrent.StartFrame;
					this.Frame = this.AnimCurrent.StartFrame;
					DrawFrame();
				}
				else
				{
					// A negative LinkingAnimation means no follow-on animation, so it holds the
					// last frame, stops, and then calls the finished function.
					if (this.AnimCurrent.LinkingAnimation >= 0)
					{
						PlayAnim(this.Animations[this.AnimCurrent.LinkingAnimation]);
					}
					else
					{
						this.FrameF = this.AnimCurrent.EndFrame;
						this.Frame = this.AnimCurrent.EndFrame;
						this.AnimationOn = false;
						DrawFrame();

						if (this.AnimCurrent.AnimationFinishedFunction != null)
						{
							this.AnimCurrent.AnimationFinishedFunction();
						}
					}
				}
			}
			else
			{
				DrawFrame();
			}
		}
	}

	public void PlayAnim(int animSlot)
	{
		PlayAnim(this.Animations[animSlot]);
	}

	public void PlayAnim(SpriteAnimationDefinition newAnim)
	{
		this.AnimCurrent = newAnim;
		this.Frame = this.AnimCurrent.StartFrame;
		this.FrameF = this.AnimCurrent.StartFrame;
		DrawFrame();

		if (!this.AnimationOn)
		{
			this.AnimationOn = true;
		}
	}

	public void SetFrame(int newFrame)
	{
		// newFrame counts from the current animation's StartFrame, not from the start of the
		// sheet.
		this.Frame = newFrame + this.AnimCurrent.StartFrame;
		this.FrameF = this.Frame;
		DrawFrame();
	}

	private void DrawFrame()
	{
		int frame = this.Frame;
		float x = this.TexScroll.x;
		float y = this.TexScroll.y;

		if (ForcedTextureScale.x == 0f)
		{
			// Cells run left to right along rows of RowSize.x, and each row moves the offset down
			// one cell height, starting one cell below zero. With RowSize (4, 2), frame 5 gives x
			// = 1 × 0.25 = 0.25 and y = −1 × 0.5 − 0.5 = −1.
			x += (frame % RowSize.x) * TexScale.x;
		}
		if (ForcedTextureScale.y == 0f)
		{
			y += (frame / RowSize.x) * -TexScale.y - TexScale.y;
		}

		this.Material.SetTextureOffset("_MainTex", new Vector2(x, y));
	}
}
