/*
 * Attaches a weapon model to an entity and runs its visuals: the particle effect, show and hide,
 * and an optional scrolling texture. Initiate parents the model to a given transform and applies
 * the base offsets, then shifts it so HoldPoint lands where the model's origin would be. Initiate
 * also sets IsActive, which keeps the scroll coroutine looping. The scroll step is scaled by
 * PartSpeedMultiplier, which ChangeMovingPartSpeed eases toward a target. Explode and Remove clear
 * IsActive so the scroll loop ends, and they detach the particle effect to be destroyed two
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EquippedWeapon : WeaponDisplay
{
    /// <summary>
    /// HoldPoint is read by Initiate to place the model. CentralPointTrans is used by MeleeWeapon
    /// as the position for its swing sound.
    /// </summary>
    public Transform HoldPoint, CentralPointTrans, ChargeUpPointTrans;

    public ExplodingPartManager ExplodingPartManager;

    public MeshRenderer[] MeshRendererArray;

    public ParticleSystem PTFX;

    public GameObject[] ObjArray;

    public SoundData Sound1, Sound2;

    /// <summary>
    /// Scales TextureScrollSpeed. Initiate sets it to 1, and RoutineChangeTextureScrollSpeed eases
    /// it.
    /// </summary>
    protected float PartSpeedMultiplier { get; set; }

    protected Entity Parent { get; set; }

    public RunnerStage RunnerStage { get; set; }

    public bool HasScrollingTexture;

    public MeshRenderer TextureScrollRenderer;

    public Vector2 TextureScrollSpeed;

    public virtual bool IsVisible
    {
        get
        {
            return _IsVisible;
        }
        set
        {
            // Re-assigning the current value does nothing, so SetVisibility runs only when
            // visibility actually changes.
            if (value != _IsVisible)
            {
                _IsVisible = value;
                SetVisibility(value);
            }
        }
    }

    protected bool _IsVisible;

    protected virtual Vector3 PositionOffsetBase => Vector3.zero;

    protected virtual Vector3 RotationOffsetBase => Vector3.zero;

    /// <summary>
    /// Loop condition of RoutineUpdateTextureScroll. Explode and Remove set it false, which ends
    /// the loop on its next pass.
    /// </summary>
    protected bool IsActive { get; set; }

    public virtual void Initiate(RunnerStage runnerStage, Entity parent, Transform connectedParent)
    {
        RunnerStage = runnerStage;
        // Sets the backing field directly so SetVisibility is not called here. Renderers keep
        // whatever state they already have.
        _IsVisible = true;
        Parent = parent;
        if (PTFX)
        {
            PTFX.Play();
        }
        if (connectedParent != null)
        {
            transform.SetParent(connectedParent.transform);
            transform.localEulerAngles = RotationOffsetBase;
            transform.localPosition = PositionOffsetBase;
            // Subtracts HoldPoint's local offset along the model's own axes. For example, a
            // HoldPoint at local (0, 0.2, 0) moves the model 0.2 down its up axis, which puts the
            // grip on the offset position.
            transform.position = transform.position - 
                transform.up * HoldPoint.transform.localPosition.y - 
                transform.forward * HoldPoint.transform.localPosition.z - 
                transform.right * HoldPoint.transform.localPosition.x;
        }
        IsActive = true;
        // Reset before the scroll starts so a slow-down left by an earlier use does not carry
        // over.
        PartSpeedMultiplier = 1f;
        if (HasScrollingTexture)
        {
            StartMovingParts();
        }
    }

    protected virtual void StartMovingParts()
    {
        StartCoroutine(RoutineUpdateTextureScroll());
    }

    protected virtual void SetVisibility(bool isVisible)
    {
        if (MeshRendererArray != null)
        {
            foreach (MeshRenderer m in MeshRendererArray)
            {
                m.enabled = isVisible;
            }
        }
        if (PTFX != null)
        {
            if (isVisible)
            {
                PTFX.Play();
            }
            else
            {
                PTFX.Stop();
            }
        }
    }

    public override void SetupForItemDisplay(Transform parentTrans, bool isMenu)
    {
        RotationPointTrans.transform.SetParent(parentTrans.transform);
        transform.SetParent(RotationPointTrans.transform);
        RotationPointTrans.localEulerAngles = RenderTextureCamRotation;
        transform.localEulerAngles = Vector3.zero;
        RotationPointTrans.localPosition = Vector3.zero;
        IsVisible = true;
    }

    #region Scrolling Textures

    string ROUTINE_CHANGE_TEXTURE_SCROLL_SPEED = "RoutineChangeTextureScrollSpeed";

    /// <summary>
    /// Keeps its own offset, so the material offset is always written from this local value and
    /// never read back.
    /// </summary>
    IEnumerator RoutineUpdateTextureScroll()
    {
        Vector2 texOffset = Vector2.zero;
        while (IsActive)
        {
            // Frames where Stage.CanUpdate is false are skipped, so the scroll pauses but the loop
            // stays alive.
            if (Stage.CanUpdate)
            {
                texOffset += TextureScrollSpeed * PartSpeedMultiplier * Time.deltaTime;
                // Wraps each axis back into 0 to 1 with one correction per frame. For example, x =
                // 0.98 plus a step of 0.05 gives 1.03, which becomes 0.03.
                if (texOffset.x >= 1f)
                {
                    texOffset.x = texOffset.x - 1f;
                }
                else if (texOffset.x < 0f)
                {
                    texOffset.x = texOffset.x + 1f;
                }
                if (texOffset.y >= 1f)
                {
                    texOffset.y = texOffset.y - 1f;
                }
                else if (texOffset.y < 0f)
                {
                    texOffset.y = texOffset.y + 1f;
                }
                // Renderer.material gives this renderer its own material instance, so other users
                // of the shared material do not scroll.
                TextureScrollRenderer.material.SetTextureOffset("_MainTex", texOffset);
            }
            yield return null;
        }
    }

    public void ChangeMovingPartSpeed(float targetSpeed, float duration)
    {
        // Stopping by string only affects coroutines started with the string overload, which is
        // why the next line starts it by name too. Any running ease is replaced.
        StopCoroutine(ROUTINE_CHANGE_TEXTURE_SCROLL_SPEED);
        // Packs the target multiplier into x and the duration in seconds into y.
        StartCoroutine(ROUTINE_CHANGE_TEXTURE_SCROLL_SPEED, new Vector2(targetSpeed, duration));
    }

    IEnumerator RoutineChangeTextureScrollSpeed(Vector2 com)
    {
        float timer = 0f;
        float startSpeed = PartSpeedMultiplier;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                // Advances by the fraction of the duration that has passed. With a duration of 2
                // at 60 frames per second, it takes about 120 updated frames. A duration of 0
                // makes the step infinite, so the timer reaches 1 at once.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / com.y);
                // Lerps from the multiplier captured at the start, so a new ease starts from
                // whatever value the previous one reached.
                PartSpeedMultiplier = Mathf.Lerp(startSpeed, com.x, timer);
            }
            yield return null;
        }
    }

    #endregion


    #region Explosions

    public void Explode(RunnerStage runnerStage, Vector3 centralPoint, DamageData damageData = default)
    {
        // Clearing IsActive ends the texture scroll before the parts are handed to
        // ExplodingPartManager.
        IsActive = false;
        RemovePTFX();
        ExplodingPartManager.Explode(runnerStage, centralPoint, damageData, false);
    }

    void RemovePTFX()
    {
        // After the first call PTFX is null, so later calls to Explode or Remove skip this.
        if (PTFX)
        {
            PTFX.Stop();
            // Detached so the effect outlives this object while its particles finish, then it is
            // destroyed after 2 seconds.
            PTFX.transform.SetParent(null);
            Destroy(PTFX.gameObject, 2f);
            PTFX = null;
        }
    }

    #endregion

    public override void Remove()
    {
        IsActive = false;
        RemovePTFX();
        base.Remove();
    }
}
