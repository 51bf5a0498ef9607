/*
 * Runs a fire shield around the player that counts hits up to three, shrinks and recolours as it
 * takes them, and sets fire to nearby splatterable terrain. Initiate must run first, since it
 * stores the stage, layer masks and fire pool and resets the shield. Activate then toggles it,
 * swapping the player's first hit collider between nullified and normal fire resistance.
 * Activation starts two coroutines, one scrolling the texture and one burning surfaces, and both
 * end once IsActive goes false. DamageShield advances HitsTaken, which indexes the colour and
 * scale arrays through UpdateFromHits; on the third hit it clears the powered-up flag and asks the
 * player to turn the shield off.
 */
using UnityEngine;

public class FlameShield : MonoBehaviour
{
    [SerializeField] ParticleSystem PTFX;
    [SerializeField] PooledPTFX DamageWavePTFX;
    [SerializeField] Renderer PTFXRenderer;
    [SerializeField] Color[] ShieldColourArray;
    [SerializeField] float[] HPScaleArray;
    [SerializeField] DamageCollider DamageCollider;

    [SerializeField] SoundData FormSound;
    [SerializeField] SoundData DamageSound;
    [SerializeField] SoundData DissipateSound;

    RunnerStage RunnerStage { get; set; }
    private Player Player => RunnerStage.Player;

    /// <summary>
    /// Hit count at which the shield dissipates; the colour and scale arrays need at least this
    /// many entries, since they are indexed 0 to 2.
    /// </summary>
    const int HitLimit = 3;

    [SerializeField] float TextureScrollSpeed = .5f;
    [SerializeField] float HitRadius = 1.2f;

    public bool IsActive { get; set; }
    int AttackLayerMask { get; set; }
    int TerrainLayerMask { get; set; }

    [SerializeField] float BurnSurfaceRadius = 1.2f;
    SurfaceFirePool SurfaceFirePool { get; set; }
    [SerializeField] float DamageTickInterval = .110f;

    public int HitsTaken { get; set; }
    float Scale { get; set; }

    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;

        AttackLayerMask = RunnerStage.ReferenceHolder.LayerMaskEnemyAndTerrainHit;
        TerrainLayerMask = RunnerStage.ReferenceHolder.LayerMaskBasicTerrain;
        SurfaceFirePool = RunnerStage.ObjectPool.SurfaceFireDictionary[SurfaceFireType.Normal];

        RenewShield();
    }

    public void Activate(bool com, bool andRenew)
    {
        // Only a real change of state does anything, so repeated calls with the same value neither
        // replay the form sound nor start duplicate coroutines.
        if (IsActive != com)
        {
            IsActive = com;

            if (com)
            {
                if (andRenew)
                {
                    RenewShield();
                }

                RunnerStage.SoundPlayer.PlaySound(FormSound);

                PTFX.Play();

                RunnerStage.Player.HitColliders[0].FireResistance = DamageResistanceType.Nullify;

                // Both coroutines loop while IsActive is true, so setting it false in the branch
                // below is what stops them.
                StartCoroutine(RoutineUpdate());
                StartCoroutine(RoutineUpdateFixed());
            }
            else
            {
                RunnerStage.Player.HitColliders[0].FireResistance = DamageResistanceType.Normal;

                PTFX.Stop();
            }
        }
    }

    System.Collections.IEnumerator RoutineUpdate()
    {
        Vector2 texOffset = Vector2.zero;
        var texSpeed = new Vector2(0, TextureScrollSpeed);

        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                texOffset += texSpeed * Time.deltaTime;
                // Wraps the vertical offset back into 0..1; at the default speed of .5 it reaches
                // 1 after two seconds and drops back to 0.
                if (texOffset.y >= 1)
                {
                    texOffset.y -= 1;
                }

                PTFXRenderer.material.SetTextureOffset("_MainTex", texOffset);
            }

            yield return null;
        }
    }

    void UpdateFromHits()
    {
        // HitsTaken is only 0, 1 or 2 here, because DamageShield skips this call once the count
        // reaches HitLimit.
        var i = HitsTaken;

        PTFXRenderer.material.SetColor("_TintColor", ShieldColourArray[i]);

        Scale = HPScaleArray[i];
        transform.localScale = new Vector3(Scale, Scale, Scale);
    }

    public void RenewShield()
    {
        HitsTaken = 0;
        UpdateFromHits();
    }

    public void DamageShield()
    {
        DamageWavePTFX.Go(RunnerStage, true);

        // The damage wave plays before the count check, so it also plays on the final, dissipating
        // hit.
        HitsTaken++;

        if (HitsTaken < HitLimit)
        {
            UpdateFromHits();

            RunnerStage.SoundPlayer.PlaySound(DamageSound);
        }
        else
        {
            RunnerStage.CurrentGameData.IsPoweredUp = false;

            Player.ActivateFlameShield(false, false);

            RunnerStage.SoundPlayer.PlaySound(DissipateSound);
        }
    }

    System.Collections.IEnumerator RoutineUpdateFixed()
    {
        float damageCounter = 0;

        Vector3[] collisionDirArray =
        {
            Vector3.up * BurnSurfaceRadius,
            Vector3.down * BurnSurfaceRadius,
            Vector3.left * BurnSurfaceRadius,
            Vector3.right * BurnSurfaceRadius
        };

        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                damageCounter += Time.deltaTime;
                // Surfaces are burned on a fixed tick rather than every step; the counter is reset
                // to zero, so time past the interval is dropped, e.g. 0.12 accumulated against
                // 0.11 does not carry 0.01 forward.
                if (damageCounter >= DamageTickInterval)
                {
                    damageCounter = 0;

                    // The search radius follows the shield's current size, e.g. a HitRadius of 1.2
                    // at a scale of 0.8 gives 0.96.
                    var results = Physics.OverlapSphere
                    (
                        transform.position,
                        HitRadius * Scale,
                        TerrainLayerMask,
                        QueryTriggerInteraction.Collide
                    );

                    if (results.Length > 0)
                    {
                        foreach (var c in results)
                        {
                            var surfaceCollider = c.GetComponent<SurfaceCollider>();
                            if (surfaceCollider != null && surfaceCollider.CanBeSplattered)
                            {
                                // For each splatterable collider found, four rays go out from the
                                // player and each terrain hit gets a fire at its hit point, so
                                // several qualifying colliders repeat the same four casts.
                                for (int i = 0; i < collisionDirArray.Length; i++)
                                {
                                    // Maps the fixed up, down, left and right offsets onto the
                                    // player's current route axes, so the rays follow the route's
                                    // orientation rather than world axes.
                                    var dir = collisionDirArray[i].x * Player.MainRouteRight + collisionDirArray[i].y * Player.MainRouteUp;
                                    if (Physics.Raycast
                                    (
                                        Player.Position3D,
                                        dir,
                                        out var hit,
                                        BurnSurfaceRadius,
                                        TerrainLayerMask,
                                        QueryTriggerInteraction.Ignore)
                                    )
                                    {
                                        RunnerStage.CreateSurfaceFire(hit, SurfaceFirePool);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void Kill()
    {
        Activate(false, false);

        // The shield is switched off at once and the object is destroyed two seconds later.
        Destroy(gameObject, 2);
    }
}
