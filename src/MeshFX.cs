/*
 * Drives the visual effects on a list of renderer materials: showing and hiding the renderers,
 * shaking a parent transform, damage flashes that swap emission maps or colours, alpha fades,
 * tints, glow timing and a white-to-black fade. Initiate must run first; it adds a Shaker whose
 * callback moves ShakeParent, turns on emission for each runtime material and makes every renderer
 * visible. The component disables itself in Awake, and DamageFlash is what enables it, so Update
 * only advances the flash on/off cycle. Fades and glows run as coroutines, and most of them stop
 * advancing while the Stage reports it is paused or cannot update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class MeshFX : MonoBehaviour
{
	/// <summary>
	/// Pairs an emission colour with a flash count.
	/// </summary>
	private struct FlashData 
	{
		public int		Total;
		public Color	Colour;
		
		public FlashData( Color colour, int total )
		{
			Colour = Color.clear;
			
			Total = total;
			Colour = colour;
		}
	}

	/// <summary>
	/// Every effect method loops over all entries, using each entry's Renderer, runtime material,
	/// base material, emission textures, default emission colour and tint property.
	/// </summary>
	public List<MeshData> MeshList;

	/// <summary>
	/// The local position this has when AddShaker runs is the rest pose, and each shake offset is
	/// applied on top of it.
	/// </summary>
	public Transform ShakeParent;
	
	public MeshDissolver Dissolver;
	
	//---------------------------------------------------------------------------------------------------	
	private const string ROUTINE_GLOW = "RoutineGlow";
	private const string ROUTINE_GLOW_FADE_IN = "RoutineGlowFadeIn";
	private const string ROUTINE_EMISSION_FLASH = "RoutineEmissionFlash";

	private const float FlashTimeOn = 0.04f;
	private const float FlashTimeOff = 0.06f;
	/// <summary>
	/// Length of each on or off half of a damage flash, in unscaled seconds.
	/// </summary>
	private const float FlashDuration = 0.07f;

	/// <summary>
	/// In UpdateFlyingEnemyFadeColour, timer values at or below this count as unfaded and reset the
	/// colour to white.
	/// </summary>
	private const float FadedColourLimit = 0.05f;
	
	/// <summary>
	/// The getter returns the cached flag and does not read the renderers. The setter writes the
	/// value to every renderer in MeshList, even when the value has not changed.
	/// </summary>
	public bool IsVisible 
	{ 
		get
		{
			return _IsVisible;
		}
		set
		{
			for( int m = 0; m < MeshList.Count; m++ )
			{
				MeshList[ m ].Renderer.enabled = value;
			}

			_IsVisible = value;
		}
	}
	private bool _IsVisible;

	private float FadeDuration { get; set; }
	
	public Shaker Shaker { get; set; }
	public bool UseShakeOffset { get; set; }
	
	private bool IsGlowing { get; set; }
	private float GlowDuration { get; set; }
	private Color GlowColour { get; set; }
	
	//---------------------------------------------------------------------------------------------------	

	private	ReferenceHolder ReferenceHolder { get; set; }
	
	private Vector3 ShakeParentOffsetDefault;

	private Color DamageFlashColour { get; set; }

	private float FlashTimer { get; set; }
	private int FlashCount { get; set; }
	private bool FlashOn { get; set; }
	
	private bool IsFlyingEnemyFaded { get; set; }	// Special Requirement for FlyingEnemy
	
	//---------------------------------------------------------------------------------------------------	
	
	void Awake()
	{
		// Stays disabled so that Update does nothing until DamageFlash enables it.
		enabled = false;
	}

	// Called from Entity Setup()
	public void Initiate( ReferenceHolder referenceHolder )
	{
		ReferenceHolder = referenceHolder;

		// Dark red with zero alpha. It is used as the damage emission for meshes that have no
		// damage emission texture.
		DamageFlashColour = new Color( 0.6f, 0.0f, 0.0f, 0.0f );

		UseShakeOffset = true;
		// AddShaker reads ShakeParent, so ShakeParent must be assigned before Initiate runs. Each
		// call adds another Shaker component to the GameObject.
		AddShaker();

		InitiateMeshes();

		IsVisible = true;
	}

	private void InitiateMeshes()
	{
		for( int m = 0; m < MeshList.Count; m++ )
		{
			MeshData meshData = MeshList[ m ];
			
			// Enable the emission on each material (clone)
			if( meshData.MaterialRuntime.HasProperty( "_EmissionColor" ) )
			{
				meshData.MaterialRuntime.EnableKeyword( "_EMISSION" );
			}

			// Writes the entry back into the list. This matters if MeshData is a value type,
			// because the loop variable would then be a copy.
			MeshList[ m ] = meshData;
		}
	}
	
	//---------------------------------------------------------------------------------------------------	
	// Mesh Shake Effect Functions
	
	public void AddShaker()
	{
		// Captured once. UpdateShakerPosition resets to this value before every offset, so offsets
		// never build up.
		ShakeParentOffsetDefault = ShakeParent.localPosition;

		Shaker = gameObject.AddComponent<Shaker>();
		Shaker.SetShakeUpdateFunction( UpdateShakerPosition );
	}

	// Called from Shaker.cs > FixedUpdate()
	private void UpdateShakerPosition()
	{
		// Resets to the rest pose, then adds the offset in world space. Shake X goes to world X
		// and shake Y goes to world Z, so the jitter stays on the horizontal plane. For example,
		// an offset of (0.1, -0.05) puts the parent 0.1 along X and -0.05 along Z from rest.
		ShakeParent.localPosition = ShakeParentOffsetDefault;
		
		ShakeParent.position += new Vector3( Shaker.ShakeOffset.x, 0.0f, Shaker.ShakeOffset.y );
	}

	//---------------------------------------------------------------------------------------------------	
	// Body Part Flash Effect Functions
	
	private Color GetFlashColour( FlashColourType flashColourType )
	{
		// All three colours have zero alpha. Any other type returns clear, which means no
		// emission.
		switch( flashColourType )
		{
			case FlashColourType.Red :
				return new Color( 0.6f, 0.0f, 0.0f, 0.0f );
			case FlashColourType.White :
				return new Color( 0.75f, 0.75f, 0.75f, 0.0f );
			case FlashColourType.Blue :
				return new Color( 0.0f, 0.0f, 0.6f, 0.0f );
			default :
				return Color.clear;
		}
	}
	
	/// <summary>
	/// Writes the same colour to every runtime material and overrides whatever a damage flash or
	/// default set there.
	/// </summary>
	public void SetEmissionColour( Color flashColour )
	{
		foreach( MeshData meshData in MeshList )
		{
			meshData.MaterialRuntime.SetColor( "_EmissionColor", flashColour );
		}
	}
	
	public void FadeEmissionColour( Color fromColour, Color toColour, float duration )
	{
		StartCoroutine( RoutineEmissionColourFade( fromColour, toColour, duration ) );
	}

	/// <summary>
	/// The timer is progress from 0 to 1 and advances by deltaTime / duration only on frames where
	/// Stage.CanUpdate is true. For example, a duration of 0.5 s at 60 fps adds about 0.033 per
	/// frame and takes about 30 frames. MoveTowards stops exactly at 1, so the loop ends on the
	/// target colour.
	/// </summary>
	private IEnumerator RoutineEmissionColourFade( Color fromColour, Color toColour, float duration )
	{
		float timer = 0.0f;

		while( timer < 1.0f )
		{
			if( Stage.CanUpdate )
			{
				timer = Mathf.MoveTowards( timer, 1.0f, Time.deltaTime / duration );

				Color flashColour = Color.Lerp( fromColour, toColour, timer );
				SetEmissionColour( flashColour );
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// The flash starts in the lit state at once. Update then toggles it every 0.07 s and counts
	/// one flash per on/off pair. With flashTotal 2, the mesh goes lit, unlit (count 1), lit, then
	/// unlit (count 0) and disables itself after about 0.28 s. A total of 0, or any negative total,
	/// never reaches zero, so the flash repeats until StopDamageFlash.
	/// </summary>
	public void DamageFlash( int flashTotal = 1 )
	{
		FlashOn = true;
		SetDamageEmissionTexture( true );

		FlashCount = flashTotal;
		FlashTimer = MeshFX.FlashDuration;
		
		if( FlashCount == 0 )
		{
			FlashCount = -1;
		}

		enabled = true;
	}

	/// <summary>
	/// Restores the default emission and stops Update. DamageFlash resets FlashOn and FlashCount
	/// the next time it is called.
	/// </summary>
	public void StopDamageFlash()
	{
		SetDamageEmissionTexture( false );
		
		enabled = false;
	}

	/// <summary>
	/// Uses unscaled time, so the flash keeps its speed when Time.timeScale changes, but it halts
	/// while Stage.IsPaused is true. The timer is reset to the full duration rather than carried
	/// over, so any frame overshoot is dropped.
	/// </summary>
	void Update()
	{
		if( !Stage.IsPaused )
		{
			FlashTimer -= Time.unscaledDeltaTime;

			if( FlashTimer <= 0.0f )
			{
				FlashOn = !FlashOn;
				FlashTimer = MeshFX.FlashDuration;

				SetDamageEmissionTexture( FlashOn );

				// Counts only on the switch to unlit, so the last flash always leaves the mesh
				// unlit.
				if( !FlashOn && FlashCount >= 0 )
				{
					FlashCount--;

					if( FlashCount == 0 )
					{
						enabled = false;
					}	
				}
			}
		}
	}

	/// <summary>
	/// When com is true, meshes with a damage emission texture swap that map in and use white
	/// emission so the texture shows at full strength; the others get DamageFlashColour. When com
	/// is false, the default emission map is put back where one was swapped, and every mesh gets
	/// its default emission colour.
	/// </summary>
	private void SetDamageEmissionTexture( bool com )
	{
		foreach( MeshData meshData in MeshList )
		{
			if( com )
			{
				if( meshData.EmissionTextureDamage )
				{
					meshData.MaterialRuntime.SetTexture( "_EmissionMap", meshData.EmissionTextureDamage );
					meshData.MaterialRuntime.SetColor( "_EmissionColor", Color.white );
				}
				else
				{
					meshData.MaterialRuntime.SetColor( "_EmissionColor", DamageFlashColour );
				}
			}
			else
			{
				if( meshData.EmissionTextureDamage )
				{
					meshData.MaterialRuntime.SetTexture( "_EmissionMap", meshData.EmissionTextureDefault );
					meshData.MaterialRuntime.SetColor( "_EmissionColor", meshData.LumosityColourDefault );
				}
				else
				{
					meshData.MaterialRuntime.SetColor( "_EmissionColor", meshData.LumosityColourDefault );
				}
			}
		}
	}
	
	//---------------------------------------------------------------------------------------------------	
	// Body Part Fade In / Out Functions

	public void FadeIn( float duration, Function fadeFinishedFunction, int[] meshIdsToFade = null )
	{
		// Sets alpha to 0 before the coroutine's first step, so the meshes do not show at full
		// opacity for a frame. The blend mode is not changed here. The routine restores each
		// mesh's stored blend mode when it finishes.
		UpdateColour( 0.0f );
		StartCoroutine( RoutineFade( 0.0f, 1.0f, duration, true, fadeFinishedFunction ) );
	}

	public void FadeOut( float duration, Function fadeFinishedFunction, int[] meshIdsToFade = null )
	{
		// Switches to the Fade blend mode so that alpha takes effect. The fade then ends without
		// restoring the mode, so the meshes stay in Fade mode until RestoreBlendMode or a later
		// FadeIn.
		foreach( MeshData meshData in MeshList )
		{
			StandardShaderUtils.ChangeRenderMode( meshData.MaterialRuntime, StandardShaderUtils.BlendMode.Fade );
		}

		UpdateColour( 1.0f );
		StartCoroutine( RoutineFade( 1.0f, 0.0f, duration, false, fadeFinishedFunction ) );
	}
	
	public void RestoreBlendMode()
	{
		foreach( MeshData meshData in MeshList )
		{
			// Uses the blend mode stored on each entry.
			StandardShaderUtils.ChangeRenderMode( meshData.MaterialRuntime, meshData.BlendMode );
		}
	}
	
	public void RestoreMaterials()
	{
		foreach( MeshData meshData in MeshList )
		{
			// Renderer.materials returns a copy of the array, so the edited array has to be
			// assigned back. Slot MaterialID then holds BaseMaterial instead of the runtime
			// material.
			Material[] materials = meshData.Renderer.materials;
			materials[ meshData.MaterialID ] = meshData.BaseMaterial;
			meshData.Renderer.materials = materials;
		}
	}

	/// <summary>
	/// Uses the same progress timer as RoutineEmissionColourFade, but it only advances when
	/// Stage.IsPaused is false. For a fade from 1 to 0, alpha is 0.75 at progress 0.25. On the
	/// frame progress reaches exactly 1, the callback runs first and then the blend mode is
	/// restored if requested.
	/// </summary>
	private IEnumerator RoutineFade( float fromAlpha, float toAlpha, float duration, bool restoreBlendMode, Function fadeFinishedFunction )
	{
		bool fading = true;
		float alpha = fromAlpha;
		float timer = 0.0f;
		
		while( fading )
		{
			if( !Stage.IsPaused )
			{
				timer = Mathf.MoveTowards( timer, 1.0f, Time.deltaTime / duration );
				alpha = Mathf.Lerp( fromAlpha, toAlpha, timer );

				UpdateColour( alpha );

				// What to do when finished
				if( timer == 1.0f )
				{
					fading = false;

					if( fadeFinishedFunction != null )
					{
						fadeFinishedFunction.Invoke();
					}
					
					if( restoreBlendMode )
					{
						RestoreBlendMode();
					}
				}
			}
			
			yield return null;
		}
	}

	public void SetMaterialColour( Color colour )
	{
	}
	
	/// <summary>
	/// Keeps the RGB of the base material and replaces only the alpha in the runtime _Color. It
	/// does nothing while MeshList is null.
	/// </summary>
	private void UpdateColour( float alpha )
	{
		if( MeshList != null )
		{
			foreach( MeshData meshData in MeshList )
			{
				Color colour = meshData.BaseMaterial.color;
				meshData.MaterialRuntime.SetColor( "_Color", new Color( colour.r, colour.g, colour.b, alpha ) );
			}
		}
	}

	//---------------------------------------------------------------------------------------------------	
	// Body Part Tint Functions
	
	public void SetColour( Color colour )
	{
		foreach( MeshData meshData in MeshList )
		{
			// Each entry names its own tint property, so meshes with different shaders can be
			// tinted with one call.
			meshData.MaterialRuntime.SetColor( meshData.TintColourStr, colour );
		}
	}

	//---------------------------------------------------------------------------------------------------	
	// Body Part Glow Functions
	
	public void StartGlow( Color glowColour, float glowDuration, int numberOfGlows )
	{
		IsGlowing = true;
		GlowColour = glowColour;
		GlowDuration = glowDuration;

		// The string overload of StopCoroutine only stops coroutines started by name, which is why
		// the glow is started through the name string. Restarting the glow also resets its count.
		StopCoroutine( MeshFX.ROUTINE_GLOW );
		
		StartCoroutine( MeshFX.ROUTINE_GLOW, numberOfGlows );
	}
	
	public void StartGlowWithFadeIn( Color glowColour, float glowDuration, int numberOfGlows, float fadeInDuration )
	{
		IsGlowing = true;
		GlowColour = glowColour;
		GlowDuration = glowDuration;

		FadeDuration = fadeInDuration;

		StopCoroutine( MeshFX.ROUTINE_GLOW );
		StopCoroutine( MeshFX.ROUTINE_GLOW_FADE_IN );
		
		StartCoroutine( MeshFX.ROUTINE_GLOW_FADE_IN, numberOfGlows );
	}
	
	public void StopGlow()
	{
		// Clearing IsGlowing also ends the glow loops on their next frame.
		IsGlowing = false;

		StopCoroutine( MeshFX.ROUTINE_GLOW );
		StopCoroutine( MeshFX.ROUTINE_GLOW_FADE_IN );

		// Reset Body Part back to its default color
		for( int m = 0; m < MeshList.Count; m++ )
		{
			MeshData meshData = MeshList[ m ];

			meshData.MaterialRuntime.SetColor( meshData.TintColourStr, meshData.TintColourDefault );
		}
	}

	/// <summary>
	/// The timer ping-pongs between 0 and 1, and each half takes GlowDuration / 2, so one full glow
	/// up and down lasts GlowDuration. A glow is counted only when the timer returns to 0. For
	/// example, a duration of 1 with 2 glows ends after about 2 s. Any count of 0 or below runs
	/// until StopGlow. The timer runs on Time.deltaTime without checking any Stage flag.
	/// </summary>
	private IEnumerator RoutineGlow( int numberOfGlows )
	{
		int glowCurrent = 0;
		float timer = 0.0f;
		int glowDir = 1;

		while( IsGlowing )
		{
			timer += ( Time.deltaTime / ( GlowDuration * 0.5f ) ) * glowDir;
			timer = Mathf.Clamp( timer, 0.0f, 1.0f );

			if( glowDir == 1 )
			{
				if( timer == 1.0f )
				{
					glowDir = -1;
				}
			}
			else if( glowDir == -1 )
			{
				if( timer == 0.0f )
				{
					glowDir = 1;

					// If finite numbor of glows then decrement counter
					if( numberOfGlows > 0 )
					{
						glowCurrent++;
						
						if( glowCurrent == numberOfGlows )
						{
							IsGlowing = false;
						}
					}
				}
			}

			yield return null;
		}
	}
	
	/// <summary>
	/// Runs the same glow timing, plus a separate alphaTimer that climbs from 0 to 1 over
	/// FadeDuration.
	/// </summary>
	private IEnumerator RoutineGlowFadeIn( int numberOfGlows )
	{
		int glowCurrent = 0;
		float timer = 0.0f;
		float alphaTimer = 0.0f;
		int glowDir = 1;
		
		while( IsGlowing )
		{
			timer += ( Time.deltaTime / ( GlowDuration * 0.5f ) ) * glowDir;
			timer = Mathf.Clamp( timer, 0.0f, 1.0f );

			if( alphaTimer < 1.0f )
			{
				alphaTimer += Time.deltaTime / FadeDuration;
				alphaTimer = Mathf.Clamp( alphaTimer, 0.0f, 1.0f );
				
				Mathf.Lerp( 0.0f, 1.0f, alphaTimer );
			}

			if( glowDir == 1 )
			{
				if( timer == 1.0f )
				{
					glowDir = -1;
				}
			}
			else if( glowDir == -1 )
			{
				if( timer == 0.0f )
				{
					glowDir = 1;

					// If finite numbor of glows then decrement counter
					if( numberOfGlows > 0 )
					{
						glowCurrent++;
						
						if( glowCurrent == numberOfGlows )
						{
							IsGlowing = false;
						}
					}
				}
			}
			
			yield return null;
		}
	}

	public void SetLayer( int layer )
	{
		foreach( MeshData meshData in MeshList )
		{
			// Changes the layer of each renderer's own GameObject only.
			meshData.Renderer.gameObject.layer = layer;
		}
	}
	
	//---------------------------------------------------------------------------------------------------	
	// Special Requirement for FlyingEnemy

	public void ResetFlyingEnemyColour()
	{
		// Writes white only while the faded flag is set, so calling this repeatedly does no
		// further writes.
		if( IsFlyingEnemyFaded )
		{
			foreach( MeshData meshData in MeshList )
			{
				meshData.MaterialRuntime.SetColor( "_Color", Color.white );
			}

			IsFlyingEnemyFaded = false;
		}
	}

	public void SetFlyingEnemyColourToFaded()
	{
		IsFlyingEnemyFaded = true;
		
		foreach( MeshData meshData in MeshList )
		{
			meshData.MaterialRuntime.SetColor( "_Color", Color.black );
		}
	}

	/// <summary>
	/// Color.Lerp clamps its timer to the range 0 to 1. For example, a timer of 0.5 gives mid grey,
	/// and 1 or above gives black. A timer at or below 0.05 resets the colour to white once.
	/// </summary>
	public void UpdateFlyingEnemyFadeColour( float timer )
	{
		if( timer > FadedColourLimit )
		{
			IsFlyingEnemyFaded = true;
			
			foreach( MeshData meshData in MeshList )
			{
				meshData.MaterialRuntime.SetColor( "_Color", Color.Lerp( Color.white, Color.black, timer ) );
			}
		}
		else
		{
			ResetFlyingEnemyColour();
		}
	}
}
