/*
 * Gives a stage object a destroyable form that is bound to a DestructibleToken placed in the
 * level. Initiate links the token back to this object and copies the token's transform onto it.
 * While alive, Update checks visibility each frame and runs per-frame logic only in active view;
 * entering or leaving view also fades an attached light. On death, RunDeathAction runs the base
 * handling, then DestructibleDeathEvent (effects, sound, hide and show lists, debris, trigger,
 * attached-object cleanup and the chosen destruction style), then drops any item the token
 * carries. Subclasses override either method to change the effects while keeping that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Destructible : Entity
{
    /// <summary>
    /// Selects the last step of DestructibleDeathEvent: remove the object, swap its mesh, play the
    /// death animation or shift its texture; any other value leaves the object in place.
    /// </summary>
    [SerializeField] private DestructionType DestructionType;
    /// <summary>
    /// Read only in the ChangeMesh branch, where Normal shakes the mesh briefly after the swap.
    /// </summary>
    [SerializeField] private DestructibleDestroyedShakeType DestroyedShakeType = DestructibleDestroyedShakeType.None;
    [SerializeField] protected MeshFilter MeshFilter;
    [SerializeField] private Renderer Renderer = null;

    // Mesh
    [SerializeField] private Mesh DestroyedMesh = null;
    [SerializeField] private Material DestroyedMaterial = null;
    [SerializeField] private ShakeType ShakeType;

    // Destroy
    [SerializeField] private List<ParticleSystem> PTFXList = null;
    [SerializeField] private LightControl Light = null;
    [SerializeField] protected PooledPTFX DestroyedPTFX = null;
    [SerializeField] private Transform DestroyedTrans = null;
    [SerializeField] private Transform ItemDropTrans = null;
    [SerializeField] private Transform ExplodingPartCentreTrans = null;
    [SerializeField] private bool UsesUniqueItemMovement = false;
    [SerializeField] private ItemMovementType ItemMovementType;
    [SerializeField] private float ItemMovementForce;
    [SerializeField] private List<Transform> HideList = null;
    [SerializeField] private List<Transform> ShowList = null;
    [SerializeField] private bool HasMiniHealthBar = false;
    [SerializeField] private MiniHealthBarWidthType MiniHealthBarWidth;
    [SerializeField] private Vector3 MiniHealthBarOffset = Vector3.zero;

    // Properties
    public override bool IsDestructible => true;
    protected DestructibleToken DestructibleToken { get; set; } = null;
    /// <summary>
    /// Debris and exploding parts burst from the optional centre transform, or from the object's
    /// own position when none is set.
    /// </summary>
    private Vector3 ExplodingPartPoint => ExplodingPartCentreTrans == null ? transform.position : ExplodingPartCentreTrans.transform.position;
    /// <summary>
    /// Dropped items appear at the optional drop transform, otherwise at the entity's central
    /// point.
    /// </summary>
    private Vector3 ItemDropPoint => ItemDropTrans != null ? ItemDropTrans.transform.position : CentralPoint;

    /// <summary>
    /// The token is linked and marked active before the base Initiate runs, and the transform copy
    /// comes after it, so the token's placement wins over any position set during base initiation.
    /// </summary>
    public virtual void Initiate(RunnerStage runnerStage, DestructibleToken destructibleToken)
    {
        DestructibleToken = destructibleToken;
        DestructibleToken.Destructible = this;
        DestructibleToken.IsActive = true;
        Initiate(runnerStage);

        transform.position = destructibleToken.transform.position;
        transform.rotation = destructibleToken.transform.rotation;
        transform.localScale = destructibleToken.transform.localScale;

        if (HasMiniHealthBar)
        {
            AddMiniHealthBar(MiniHealthBarWidth, MiniHealthBarOffset);
        }

        // SetParent keeps the copied world transform by default, so the object stays put and from
        // then on follows the moving parent.
        if(destructibleToken.IsOnDynamicSurface)
        {
            transform.SetParent(destructibleToken.transform.parent);
        }
    }

    /// <summary>
    /// A dead destructible skips the view check entirely, so its light is no longer faded by
    /// visibility changes.
    /// </summary>
    protected virtual void Update()
    {
        if (IsAlive)
        {
            CheckIfInView();
            if (InActiveView)
            {
                UpdateNonFixed();
            }
        }
    }

    /// <summary>
    /// The light fades over half a second in both directions; Light is optional and skipped when
    /// unset.
    /// </summary>
    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
        if (inView)
        {
            if (Light)
            {
                Light.FadeInLight(0.5f);
            }
        }
        else
        {
            if (Light)
            {
                Light.FadeOutLight(0.5f);
            }
        }
    }

    // Destroy
    protected override void RunDeathAction(DamageData damageData)
    {
        // Effects and the destruction style run before the drop, so with DestructionType.Destroy
        // the drop code still runs in this same call, since Destroy takes effect at the end of the
        // frame.
        base.RunDeathAction(damageData);
        DestructibleDeathEvent(damageData);

        if (DestructibleToken)
        {
            // Drops are launched along the object's local up; for example, a force of 4 with an
            // upright object gives a velocity of (0, 4, 0).
            Vector3 dropVelocity = transform.up * ItemMovementForce;
            // When the token carries both, weapon data takes precedence and the module data is
            // ignored.
            if (DestructibleToken.WeaponBaseData != null || DestructibleToken.ModuleBaseData != null)
            {
                GameObject itemToUse = null;
                bool isWeapon = false;
                bool isNewItem = true;
                if (DestructibleToken.WeaponBaseData != null)
                {
                    isWeapon = true;
                    itemToUse = ReferenceHolder.ItemWeaponObj;
                    // An item counts as new only if the player does not already own it; weapons
                    // are checked by their data, modules by their ModuleType.
                    isNewItem = !RunnerStage.CurrentGameData.CheckIfPlayerOwnsWeapon(DestructibleToken.WeaponBaseData);
                }
                else
                {
                    itemToUse = ReferenceHolder.ItemModuleObj;
                    isNewItem = !RunnerStage.CurrentGameData.CheckIfPlayerOwnsModule(DestructibleToken.ModuleBaseData.ModuleType);
                }

                // A new item spawns a fresh pickup that is given its weapon or module data, while
                // an already owned item is replaced by a pooled heart, so the player never picks
                // up a duplicate.
                if (isNewItem)
                {
                    ItemPickup pickup = Instantiate(itemToUse, ItemDropPoint, Quaternion.identity).GetComponent<ItemPickup>();

                    pickup.Initiate(null, RunnerStage);
                    pickup.Go(
                        ItemDropPoint,
                        Quaternion.identity,
                        dropVelocity,
                        null,
                        false,
                        FindScreenType.Off,
                        UsesUniqueItemMovement,
                        ItemMovementType,
                        0);

                    if (isWeapon)
                    {
                        pickup.SetWeaponData(DestructibleToken.WeaponBaseData, WeaponDropMovementMode.Static, Vector3.zero, 0, null);
                    }
                    else
                    {
                        pickup.SetModuleData(DestructibleToken.ModuleBaseData, WeaponDropMovementMode.Static, Vector3.zero, 0, null);
                    }
                }
                else
                {
                    RunnerStage.SpawnPooledItem(PooledItemType.Heart, null, ItemDropPoint, Quaternion.identity, dropVelocity, FindScreenType.Off, UsesUniqueItemMovement, ItemMovementType, 0);
                }
            }
            else if (DestructibleToken.PooledItemRef != null)
            {
                RunnerStage.SpawnPooledItem(
                    DestructibleToken.PooledItemRef.ItemType,
                    null,
                    ItemDropPoint,
                    Quaternion.identity,
                    dropVelocity,
                    FindScreenType.Off,
                    UsesUniqueItemMovement,
                    ItemMovementType,
                    DestructibleToken.PooledItemRef.ItemID);
            }
        }
    }

    // This is a callback to an Event Trigger in the Editor
    public void ET_Explode()
    {
        // Kills with a default DamageData, so the death path runs exactly as it does for damage.
        Kill(new DamageData());
    }

    // This is for Destructibles that use additional Stage specific Prefabs spawned from Factories
    protected virtual void DestructibleDeathEvent(DamageData damageData)
    {
        // Each step is optional and runs only when its reference is set; the order matters because
        // detached effects must be unparented before the object can be destroyed at the end.
        if (PooledExplosionPTFX)
        {
            RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, GorePoint, Quaternion.identity);
        }

        if (DestroyedPTFX)
        {
            DestroyedPTFX.Go(RunnerStage, true);
        }

        if (ExplodeSound != null)
        {
            SoundPlayer.PlaySound(ExplodeSound, CentralPoint);
        }

        if(HideList != null)
        {
            foreach (Transform trans in HideList)
            {
                trans.gameObject.SetActive(false);
            }
        }

        if (ShowList != null)
        {
            foreach (Transform trans in ShowList)
            {
                trans.gameObject.SetActive(true);
            }
        }

        if (PTFXList != null)
        {
            foreach (ParticleSystem ptfx in PTFXList)
            {
                // Each system stops emitting and is unparented so that it is not removed with this
                // object, then destroyed two seconds later.
                ptfx.Stop();
                ptfx.transform.SetParent(null);
                Destroy(ptfx.gameObject, 2f);
            }
        }

        if (Light != null)
        {
            // The light is detached and told to destroy itself once its 0.2 second fade ends.
            Light.DestroyOnFadeOut = true;
            Light.FadeOutLight(0.2f);
            Light.transform.SetParent(null);
        }

        if (ExplodingPartManager != null)
        {
            ExplodingPartManager.Explode(RunnerStage, ExplodingPartPoint, damageData);
        }

        if (DestructibleToken && DestructibleToken.DestroyedTrigger)
        {
            DestructibleToken.DestroyedTrigger.Trigger(RunnerStage);
        }

        // Attachments and the mini health bar go before any destruction branch runs, including
        // branches that keep the object alive.
        DestroyAttachedObjects();

        if (ShakeType == ShakeType.CameraShakeStandard)
        {
            RunnerStage.ShakeCamera(0.15f, 0.2f, CentralPoint);
        }

        switch (DestructionType)
        {
            case DestructionType.Destroy:

                if (DestroyedPTFX)
                {
                    // Detaches the destroyed effect so it keeps playing after the object is
                    // removed.
                    DestroyedPTFX.transform.SetParent(null);
                }

                Destroy(gameObject);
                break;

            case DestructionType.ChangeMesh:

                MeshFilter.mesh = DestroyedMesh;
                if (DestroyedMaterial != null)
                {
                    // The destroyed material is applied to the first MeshFX entry's renderer, not
                    // to the Renderer field.
                    MeshFX.MeshList[0].Renderer.material = DestroyedMaterial;                
                }

                if(DestroyedTrans != null)
                {
                    DestroyedTrans.gameObject.SetActive(true);
                }

                if(DestroyedShakeType == DestructibleDestroyedShakeType.Normal)
                {
                    MeshFX.Shaker.Shake(0.15f, 0.25f, null);
                }

                break;

            case DestructionType.Animation:
                Animator.Play(Constants.AnimationStates.Death);
                break;

            case DestructionType.ShiftTexture:

                // Sets the main texture's horizontal offset to half its width; going through
                // Renderer.material gives this renderer its own material instance, so the change
                // does not reach other objects sharing the material.
                Renderer.material.SetTextureOffset("_MainTex", new Vector2(0.5f, 0f));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Null entries in the attached list are skipped, and the list is then set to null, so a second
    /// call leaves attachments alone and only repeats the health bar kill.
    /// </summary>
    private void DestroyAttachedObjects()
    {
        if (DestructibleToken != null && DestructibleToken.AttachedObjList != null)
        {
            for (int i = 0; i < DestructibleToken.AttachedObjList.Count; i++)
            {
                if (DestructibleToken.AttachedObjList[i] != null)
                {
                    Destroy(DestructibleToken.AttachedObjList[i].gameObject);
                }
            }

            DestructibleToken.AttachedObjList = null;
        }

        if (MiniHealthBar != null)
        {
            MiniHealthBar.KillBar(0);
        }
    }

    /// <summary>
    /// Removes the object without death effects, triggers or item drops, while still clearing
    /// attachments and the health bar.
    /// </summary>
    public override void RemoveInstantly()
    {
        DestroyAttachedObjects();
        Destroy(gameObject);
    }

    [Serializable]
    private enum DestructibleDestroyedShakeType
    {
        None,
        Normal
    }
}
