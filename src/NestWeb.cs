/*
 * Web obstacle that bends under the player and pushes them back. Its skinned renderers show only
 * while alive and in view, and on first view a mesh is baked from the collider skinned mesh for
 * the MeshCollider. Each time it enters view, a fixed-update coroutine measures how far the player
 * has crossed the web, pushes the player back, pulls them toward the web's height and bends the
 * web through a wobble bone. It rebakes the collider when the bend changes and breaks the web if
 * the player boosts deep into it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NestWeb : Destructible
{
    [SerializeField] private SkinnedMeshRenderer SkinnedMeshRenderer = null;
    [SerializeField] private SkinnedMeshRenderer ColliderMeshRenderer = null;
    [SerializeField] private MeshCollider MeshCollider = null;
    [SerializeField] private Transform WobbleBone = null;

    private Mesh BakedMesh { get; set; } = null;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // Both skinned renderers stay hidden until the first view change shows them.
        SkinnedMeshRenderer.enabled = false;
        ColliderMeshRenderer.enabled = false;
    }

    /// <summary>
    /// Renderer visibility changes only while alive, so a dead web stays hidden.
    /// </summary>
    protected override void SetInActiveView(bool inView)
    {
        if (IsAlive)
        {
            SkinnedMeshRenderer.enabled = inView;
            ColliderMeshRenderer.enabled = inView;
        }

        base.SetInActiveView(inView);

        if (inView)
        {
            StartCoroutine(RoutineUpdate());
        }
    }

    protected override void InActiveViewForFirstTime()
    {
        base.InActiveViewForFirstTime();

        BakedMesh = new Mesh();
        BakeMesh();
    }

    private void BakeMesh()
    {
        // Bakes the current bent shape into the same mesh object and assigns it again, so the
        // MeshCollider takes up the new shape.
        ColliderMeshRenderer.BakeMesh(BakedMesh);
        MeshCollider.sharedMesh = BakedMesh;
    }

    private IEnumerator RoutineUpdate()
    {
        Player player = RunnerStage.Player;
        float boneY = 0.0f;
        float dist = 0.0f;
        float dotBreakPoint = -3.0f;
        float heightRadius = 3.0f;
        float dot = 0.0f;
        float dotPrevious = 0.0f;

        float colliderUpdateTimer = 0.0f;
        float colldierUpdateInterval = 0.1f;

        while (InActiveView && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                dot = 0.0f;

                Vector3 wobbleBonePos = RunnerStage.GetCamConnectedPosition(WobbleBone.transform.position);
                // Note: Dir affects both the direction into which the Player is forced and the Collider Position

                int dir = 1;
                Vector3 posOffset = new Vector3(-1.25f, 0.0f, 0.0f);
                if (wobbleBonePos.x < player.Position.x)
                {
                    dir = -1; // Left
                    posOffset = new Vector3(0.8f, 0.0f, 0.0f);
                }

                Vector3 pos = RunnerStage.GetCamConnectedPosition(transform.position) + posOffset;
                Vector3 diff = pos - player.Position;

                if (Mathf.Abs(diff.y) < heightRadius)
                {
                    // Penetration is the horizontal gap scaled by dir, so a negative value means
                    // the player has crossed the line; for example, with dir 1, line x 10 and
                    // player x 11, the value is -1.
                    dot = Vector3.Dot(diff, Vector3.right) * dir;

                    if (dot < 0.0f)
                    {
                        if (!player.BoostAction.IsActive)
                        {
                            // Here we push the Player into the direction
                            player.Position += new Vector3(dot * 5.0f * dir * Time.deltaTime, 0.0f);
                        }
                        // The pull toward the web's height grows with depth: at -1 penetration and
                        // a 0.02 second step, the blend factor is 0.16.
                        float newY = Mathf.Lerp(player.Position.y, pos.y, Time.deltaTime * -dot * 8.0f);
                        player.Position = new Vector2(player.Position.x, newY);

                        // Boosting more than three units past the line breaks the web.
                        if(player.BoostAction.IsActive && dot < dotBreakPoint)
                        {
                            Kill(default);
                        }

                        dist = newY - pos.y;

                        // Reports the squeeze only when the player is more than one unit past the
                        // line and already at the rear screen boundary.
                        if (dot < -1.0f && player.Position.x <= player.BoundaryXBackward)
                        {
                            player.ScreenPushedAgainstObstacle();
                        }
                    }
                    else
                    {
                        dist = 0.0f;
                    }
                }
                else
                {
                    dist = 0.0f;
                }

                // The bone's height eases toward the player's vertical offset, and its x follows
                // the penetration, clamped so it only ever bends toward the pushed side.
                boneY = Mathf.Lerp(boneY, dist, Time.deltaTime * 9.0f);
                WobbleBone.transform.localPosition = new Vector3(Mathf.Clamp(dot, float.NegativeInfinity, 0.0f) * dir, boneY, 0.0f);

                // The collider is rebaked at most every 0.1 seconds, and only when the penetration
                // has changed since the last bake.
                colliderUpdateTimer += Time.deltaTime;
                if (colliderUpdateTimer >= colldierUpdateInterval)
                {
                    colliderUpdateTimer = 0.0f;
                    if (dot != dotPrevious)
                    {
                        dotPrevious = dot;
                        BakeMesh();
                    }
                }
            }
            // The loop steps on fixed updates, so the push follows the physics rate rather than
            // the frame rate.
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);       
    }

    /// <summary>
    /// Replaces the base death event: only the destroyed effect (detached so it outlives the web),
    /// hiding the mesh and the sound run here, and the web is removed one second later.
    /// </summary>
    protected override void DestructibleDeathEvent(DamageData damageData)
    {
        DestroyedPTFX.Go(RunnerStage, true);
        DestroyedPTFX.transform.SetParent(null);
        SkinnedMeshRenderer.enabled = false;
        SoundPlayer.PlaySound(ExplodeSound, CentralPoint);        
        Destroy(gameObject, 1.0f);
    }

    private IEnumerator RoutineDeath()
    {
        float duration = 0.275f;
        float endDistanceX = -2.5f;
        float timer = 0.0f;
        Player player = RunnerStage.Player;
        float velRef = 0.0f;
        Vector3 playerOffset = new Vector3(-2.0f, 0.0f, 0.0f);
        bool isFlashing = false;
        while (timer < 1.0f)
        {
            if(Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);
                float ease = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                WobbleBone.transform.localPosition = new Vector3(ease * endDistanceX, 0.0f, 0.0f);
                Vector3 playerPos = RunnerStage.GetCamConnectedPosition(WobbleBone.transform.position) + playerOffset;
                float x = Mathf.Lerp(player.Position.x, playerPos.x, Time.deltaTime * 16.0f);
                float y = Mathf.SmoothDamp(player.Position.y, playerPos.y, ref velRef, 0.15f);
                player.Position = new Vector3(x, y);
                if(!isFlashing && timer > 0.75f)
                {
                    isFlashing = true;
                    MeshFX.DamageFlash();
                }
            }
            yield return null;
        }
    }
}
