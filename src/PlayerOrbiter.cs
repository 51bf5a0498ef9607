/*
 * Moves one satellite around the player: the first SetId call sets it up, and later calls ease its
 * angular offset to a new slot. Each fixed step the controller passes a shared base angle and a
 * centre to UpdateOrbit. UpdateOrbit places the body on a circle around the route's forward axis,
 * aims the detached trail, and flips the damage direction as the angle passes 90 and 270 degrees.
 * Expand eases a distance multiplier that scales both orbit radius and size, and the layer
 * switches only once the ease ends. Successful projectile hits add energy to the player.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;
using System.Collections;

public class PlayerOrbiter : MonoBehaviour {
    [SerializeField] private Rigidbody RB         = null;
    [SerializeField] private DamageCollider DamageCollider  = null;
    [SerializeField] private MeshRenderer Renderer = null;
    [SerializeField] private ExplodingPart ExplodingPart = null;
    [SerializeField] private SoundData ImpactSound = null;

    [SerializeField] private Rigidbody TrailRB        = null;
    [SerializeField] private SpriteAnimator TrailAnimator = null;
    [SerializeField] private MeshRenderer TrailMeshRenderer = null;

    /// <summary>
    /// Tint read once in SetId, so UpdateTurnAngle scales alpha from the starting value each time
    /// instead of compounding earlier fades.
    /// </summary>
    private Color TrailColourDefault { get; set; }

    public const float ChangeDuration = 0.65f;

    /// <summary>
    /// Coroutines are started and stopped by these method names; a string StopCoroutine only stops
    /// routines started with the same string, so both calls must keep using them.
    /// </summary>
    private const string ROUTINE_CHANGE_ANGLE = "RoutineChangeAngle";
    private const string ROUTINE_EXPAND       = "RoutineExpand";

    /// <summary>
    /// Angles where the damage direction flips; 90 also splits facing in UpdateTurnAngle, and both
    /// offset the trail rotation.
    /// </summary>
    private const float AngleColliderReset1 = 90f;
    private const float AngleColliderReset2 = 270f;

    /// <summary>
    /// Index of the next threshold: 0 waits for 90, 1 waits for 270, and 2 waits for the angle to
    /// wrap below 90 before starting over.
    /// </summary>
    private int AngleResetState = 0;

    private const float ScaleBase       = 1f;
    private const float DistanceTargetBase = 1.3f;

    private float DistanceTarget     { get; set; }
    /// <summary>
    /// Runs from 0 (collapsed) to 1 (fully out) and starts at 0, so the first expansion grows from
    /// nothing.
    /// </summary>
    private float DistanceMultiplier { get; set; }

    public float CollisionRadius = 0.5f;

    public float AngleOffset { get; set; }

    private bool HasBeenInitiated { get; set; }
    private Player Player         { get; set; }
    private int FacingDir         { get; set; }
    private int EnergyGain        { get; set; }

    private float[] AngleResetArray { get; set; }

    private Vector3 DamageDir { get; set; }

    private bool IsAlive { get; set; }
    private Vector3 Scale { get; set; }
    private float Angle { get; set; }

    /// <summary>
    /// Only the first call uses player and expand; later calls ignore them and ease to the new
    /// offset over ChangeDuration, restarting from the current offset if a change is already
    /// running.
    /// </summary>
    public void SetId(float angleOffsetTarget, Player player, bool expand) {
        if( HasBeenInitiated == false ) {
            IsAlive             = true;
            HasBeenInitiated    = true;
            Scale               = transform.localScale;

            DamageCollider.ActivateEntityList();

            AngleResetArray = new float[] { AngleColliderReset1, AngleColliderReset2 };

            AngleOffset = angleOffsetTarget;
            Player      = player;

            // Also replaces the Scale just read from localScale with a unit vector.
            UpdateDamageFromLevel( player.WeaponManager.OverallWeaponLevel );

            TrailColourDefault = TrailMeshRenderer.material.GetColor( "_TintColor" );

            if(expand) Expand( true );
            else {
                gameObject.layer    = Constants.Layers.Default;
                // A collapsed orbiter sits at zero scale on the default layer until Expand is
                // called.
                transform.localScale = Vector3.zero;
            }

            // Once detached, the trail animator's object no longer inherits this transform's
            // movement or scale.
            TrailAnimator.transform.SetParent( null );

            return;
        }
        StopCoroutine( ROUTINE_CHANGE_ANGLE );
        StartCoroutine( ROUTINE_CHANGE_ANGLE, angleOffsetTarget );
    }

    private IEnumerator RoutineChangeAngle( float angleOffsetTarget ) {
        var timer = 0f;
        var angleOffsetStart = AngleOffset;

        // Stops early if the orbiter dies; time only advances while the stage allows updates, so a
        // pause freezes the ease.
        while( timer < 1f && IsAlive ) {
            if( Stage.CanUpdate ) {
                timer = Mathf.MoveTowards( timer, 1f, Time.deltaTime / ChangeDuration );
                var value = Calculations.GetEaseValue( timer, EaseType.EaseInOutSine );
                AngleOffset = Mathf.Lerp( angleOffsetStart, angleOffsetTarget, value );
            }
            yield return null;
        }
    }

    public void Expand( bool expand ) {
        StopCoroutine( ROUTINE_EXPAND );
        StartCoroutine( ROUTINE_EXPAND, expand );
    }

    private IEnumerator RoutineExpand( bool expand ) {
        // Starting from the current multiplier lets a reversal partway through continue smoothly
        // instead of jumping.
        var startMultiplier = DistanceMultiplier;
        var targetMultiplier = 1f;

        if( expand ) {
            TrailMeshRenderer.enabled = true;

            FacingDir = Player.FacingDir;
            TrailAnimator.AnimationOn = true;
        } else targetMultiplier = 0f;

        var timer = 0f;

        while( timer < 1f && IsAlive ) {
            if( Stage.CanUpdate ) {
                timer = Mathf.MoveTowards( timer, 1f, Time.deltaTime / ChangeDuration );
                var value = Calculations.GetEaseValue( timer, EaseType.EaseOutSine );
                DistanceMultiplier = Mathf.Lerp( startMultiplier, targetMultiplier, value );
                UpdateScale();
            }
            yield return null;
        }

        // Layer and trail switch only after the ease finishes, so a contracting orbiter keeps the
        // attack layer until it is fully collapsed.
        if( IsAlive ) {
            if( expand ) {
                gameObject.layer = Constants.Layers.PlayerAttack;
            } else {
                TrailMeshRenderer.enabled = false;

                TrailAnimator.AnimationOn = false;
                gameObject.layer          = Constants.Layers.Default;
            }
        }
    }

    private void UpdateScale() {
        transform.localScale = Scale * DistanceMultiplier;
    }

    public void UpdateNonFixed() {

    }

    public void UpdateOrbit( float baseAngle, Vector3 centralPoint ) {
        // The base angle stays in [0,360) and offsets are below 360, so one subtraction is enough;
        // for example 300 + 120 = 420 becomes 60.
        Angle = baseAngle + AngleOffset;
        if( Angle >= 360f ) Angle -= 360f;


        // Passing 90 points damage along minus MainRouteUp and passing 270 points it along
        // MainRouteUp; each flip also calls ActivateEntityList, and wrapping below 90 rearms the
        // cycle.
        if( AngleResetState < 2 ) {
            if(Angle > AngleResetArray[ AngleResetState ] ) {
                DamageCollider.ActivateEntityList();

                switch( AngleResetState ) {
                    case 0:
                        DamageDir = -Player.MainRouteUp;
                        break;
                    case 1:
                        DamageDir = Player.MainRouteUp;
                        break;
                }

                AngleResetState++;
            }
        } else if( Angle< AngleColliderReset1) AngleResetState = 0;


        // Rotates MainRouteUp by minus Angle around MainRouteForward, then scales by 1.3 times the
        // multiplier, so a fully expanded orbiter sits 1.3 units from the centre.
        var rotation = Quaternion.AngleAxis( -Angle, Player.MainRouteForward ) * Player.MainRouteUp;

        var distance = DistanceTarget * DistanceMultiplier;
        var position = centralPoint + rotation * distance;

        RB.MovePosition( position );
        RB.MoveRotation( Player.Rotation );

        TrailRB.transform.localScale = transform.localScale;

        TrailRB.MovePosition( Player.Position3D );

        var angle = 0f;
        // The trail sits at the player, so it is turned by 90 or 270 degrees minus Angle, about an
        // axis mirrored by FacingDir.
        if( FacingDir == 1 ) angle = -Angle+AngleColliderReset1;
        else angle = -Angle+AngleColliderReset2;

        TrailRB.MoveRotation( Player.Rotation * Quaternion.AngleAxis( angle, Vector3.left * FacingDir ) );
    }

    public void UpdateDamageFromLevel( int overallWeaponLevel ) {
        // For example, weapon level 3 gives 25 + 24 = 49 damage.
        DamageCollider.Damage = 25 + (overallWeaponLevel * 8);
        EnergyGain            = 50;
        Scale                 = new Vector3( 1f, 1f, 1f );
        DistanceTarget        = DistanceTargetBase;
    }

    private void OnTriggerEnter( Collider col ) {
        var hc = col.GetComponent<HitCollider>();

        // Only HitColliders whose parent is a projectile are handled; any other contact is
        // ignored.
        if( hc && hc.Parent && hc.Parent.IsProjectile ) {
            // Energy, effects and sound only happen when the collider reports Success.
            if( DamageCollider.Collision( hc, hc.Parent.GorePoint, DamageDir ) == HitResultType.Success ) {
                Player.RunnerStage.CreatePooledPTFX( PooledPTFXType.OrbiterImpact, transform.position, Quaternion.LookRotation( DamageDir ) );
                Player.SoundPlayer.PlaySound( ImpactSound );
                Player.Energy += EnergyGain;
            }
        }
    }

    /// <summary>
    /// Returns to the default layer first, then explodes outward from the given centre with empty
    /// damage data.
    /// </summary>
    public void Kill( Vector3 centralPoint ) {
        gameObject.layer = Constants.Layers.Default;
        ExplodingPart.Explode( Player.RunnerStage, centralPoint, new DamageData() );
    }

    public void UpdateTurnAngle( float turnAngle ) {
        var alphaMultiplier = 0f;
        // Alpha is zero between 50 and 130 degrees and grows toward either end: 25 gives 0.5, 155
        // gives 0.5, 180 gives 1.
        if( turnAngle > 130 ) alphaMultiplier = (turnAngle-130) * 0.02f;
        else if( turnAngle < 50 ) alphaMultiplier = 1f - (turnAngle * 0.02f);
        var c = TrailColourDefault;
        c.a *= alphaMultiplier;
        TrailMeshRenderer.material.SetColor( "_TintColor", c );

        // UpdateOrbit reads this for the trail; RoutineExpand overwrites it from the player when
        // expanding.
        if( turnAngle < AngleColliderReset1 ) FacingDir = 1;
        else FacingDir = -1;
    }
}
