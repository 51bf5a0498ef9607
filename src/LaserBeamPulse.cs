/*
 * Moves a single pulse along a parent beam, from the beam's origin to its length, and uses a
 * damage collision at the far end. As it travels, the pulse grows in scale and fades in its
 * particle tint, both driven by distance rather than time. Initiate must run first because it
 * caches the default tint colours and the reciprocal multipliers. Go then starts an inactive
 * pulse, and UpdatePos advances it each frame until it reaches the end or is fully faded out.
 * State 0 fades in, state 1 holds full alpha, and state 2 follows the caller's fade-out
 * multiplier.
 */
using UnityEngine;

public class LaserBeamPulse : MonoBehaviour
{
    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        AttackLayerMask = runnerStage.ReferenceHolder.LayerMaskEnemyHit;

        // Caches each renderer's original tint so the Alpha setter always scales from the original
        // alpha instead of compounding earlier changes; Go sets Alpha, so this must run before Go.
        PTFXColourDefault = new Color[PTFXRenderer.Length];
        for (int i = 0; i < PTFXRenderer.Length; i++)
        {
            PTFXColourDefault[i] = PTFXRenderer[i].material.GetColor("_TintColor");
        }

        // Detaches the impact effect so it stays where it was played, independent of this pulse's
        // transform, which is why Remove destroys it separately.
        ImpactPTFX.transform.SetParent(null);

        OnScreenSize = new Vector2(0.4f, 0.4f);
        OnScreenSizeHalf = OnScreenSize * 0.5f;

        // Reciprocals turn distance into a 0..1 fraction, e.g. ScaleDistance 4.5 gives about
        // 0.222, so full scale comes at 4.5 units; FadeInDistance 1.5 gives full alpha at 1.5
        // units.
        GrowthMultiplier = 1f / ScaleDistance;
        FadeInMultiplier = 1f / FadeInDistance;
    }

    public bool Go(BringerOfLightBeam parentBeam)
    {
        // The return value tells the caller whether this pulse was started; an already active
        // pulse is left untouched.
        if (!IsActive)
        {
            State = 0;
            ScaleTime = 0f;
            Alpha = 0f;

            IsActive = true;
            DistanceAlongBeam = 0f;
            transform.position = parentBeam.Origin;

            PTFX.Play();

            return true;
        }
        return false;
    }

    public void UpdatePos(BringerOfLightBeam parentBeam, float fadedOutMultiplier)
    {
        if (IsActive)
        {
            var runnerPlayer = RunnerStage.Player;
            // Speed is relative to the player's motion along its facing, e.g. MoveSpeed 35 with
            // velocity.x 10 and FacingDir 1 gives 25 units per second; clamping keeps the pulse
            // between the origin and the beam end.
            DistanceAlongBeam += (MoveSpeed - (runnerPlayer.Velocity.x * runnerPlayer.FacingDir)) * Time.deltaTime;
            DistanceAlongBeam = Mathf.Clamp(DistanceAlongBeam, 0, parentBeam.BeamLength);
            transform.position = parentBeam.Origin + parentBeam.Dir * DistanceAlongBeam;
            transform.rotation = parentBeam.Rotation;

            // Stops recomputing once full scale is reached; e.g. at 2.25 units ScaleTime is 0.5
            // before easing.
            if (ScaleTime < 1f)
            {
                ScaleTime = Mathf.Clamp(DistanceAlongBeam * GrowthMultiplier, 0f, 1f);
                var ease = Calculations.GetEaseValue(ScaleTime, EaseType.EaseOutSine);
                var xy = Mathf.Lerp(ScaleMinXY, 1f, ease);
                var z = Mathf.Lerp(ScaleMinZ, 1f, ease);
                PivotTrans.localScale = new Vector3(xy, xy, z);
            }

            // Any fade-out below 1 locks the pulse into state 2; only Go sets the state back to 0.
            if (fadedOutMultiplier < 1f && State < 2)
            {
                State = 2;
            }

            switch (State)
            {
                case 0:
                    if (Alpha < 1f)
                    {
                        // At 0.75 units alpha is 0.5; once alpha reaches 1, the next frame moves
                        // to state 1.
                        Alpha = Mathf.Clamp(DistanceAlongBeam * FadeInMultiplier, 0f, 1f);
                    }
                    else
                    {
                        State++;
                    }

                    break;
                case 1:

                    break;
                case 2:

                    Alpha = fadedOutMultiplier;

                    break;
            }

            // Reaching the end hides and deactivates the pulse; the impact effect plays only when
            // the collision against the beam's tough collider reports Success.
            if (DistanceAlongBeam >= parentBeam.BeamLength)
            {
                PTFX.Stop();
                IsActive = false;
                Alpha = 0f;
                if (parentBeam.ToughHitCollider != null && parentBeam.ToughHitCollider.Parent != null)
                {
                    if (DamageCollider.Collision(parentBeam.ToughHitCollider, transform.position, parentBeam.Dir) == HitResultType.Success)
                    {
                        ImpactPTFX.Go(RunnerStage, transform.position, parentBeam.Rotation);
                    }
                }
            }
            else if (Mathf.Approximately(fadedOutMultiplier, 0f))
            {
                // Fully faded out before reaching the end: the pulse ends with no collision, and
                // alpha is already 0 from state 2.
                PTFX.Stop();
                IsActive = false;
            }
        }
    }

    public void Remove()
    {
        Destroy(ImpactPTFX.gameObject);
        Destroy(gameObject);
    }

    [SerializeField]
    private Transform PivotTrans;
    [SerializeField]
    private ParticleSystem PTFX;
    [SerializeField]
    private Renderer[] PTFXRenderer;
    private Color[] PTFXColourDefault;
    [SerializeField]
    private DamageCollider DamageCollider;
    [SerializeField]
    private PooledPTFX ImpactPTFX;
    [SerializeField]
    private float MoveSpeed = 35f;

    private float _Alpha;

    private const float ScaleMinXY = 0.2f;
    private const float ScaleMinZ = 0.5f;
    private const float ScaleDistance = 9f * 0.5f;
    private const float FadeInDistance = 1.5f;

    private RunnerStage RunnerStage { get; set; }

    private bool IsActive { get; set; }
    private int AttackLayerMask { get; set; }
    private Vector2 OnScreenSize { get; set; }
    private Vector3 OnScreenSizeHalf { get; set; }
    private float DistanceAlongBeam { get; set; }

    private int State { get; set; }
    private float Alpha
    {
        get { return _Alpha; }
        // Writes every renderer's material tint with the cached alpha scaled by value, e.g. a
        // default alpha of 0.8 and a value of 0.5 gives 0.4.
        set
        {
            _Alpha = value;
            for (int i = 0; i < PTFXRenderer.Length; i++)
            {
                var col = PTFXColourDefault[i];
                col.a *= value;
                PTFXRenderer[i].material.SetColor("_TintColor", col);
            }
        }
    }

    private float ScaleTime { get; set; }
    private float GrowthMultiplier { get; set; }
    private float FadeInMultiplier { get; set; }
} 
