/*
 * Owns up to three orbiters around the player and drives them from the player's update calls.
 * Orbiters are added one at a time and respaced evenly, with the count mirrored in the game data.
 * Per-step updates and firing apply only while OrbitersActive is set, which only Hellwraith
 * expansion turns on. UpdateFixed feeds every orbiter the same advancing base angle, and
 * OrbiterFire cycles shots through them in order.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

public class PlayerOrbiterController : MonoBehaviour {
    [SerializeField] private Player      Player            = null;
    [SerializeField] private GameObject  OrbiterObj        = null;

    private List<PlayerOrbiter> Orbiters { get; set; }

    private float Angle  { get; set; }

    private RunnerStage RunnerStage { get; set; }

    private const string ROUTINE_CONTRACT = "RoutineContract";

    private const float Angle360 = 360f;

    private const float OrbitalShotSpeed = 35f;

    private bool OrbitersActive { get; set; }

    /// <summary>
    /// True once the list holds OrbiterLimit entries, which Initiate sets to three.
    /// </summary>
    public bool HasMaximumOrbiters    { get { return Orbiters.Count == OrbiterLimit; } }
    public int OrbiterTotal { get { return Orbiters.Count; } }

    private int OrbiterFireCurrent { get; set; }

    private Vector2 OrbiterElipse { get; set; }
    private int OrbiterLimit      { get; set; }

    public float OrbiterFireInterval { get; set; }

    private Vector3 GetCentralPoint { get { return Player.Position3D; } }

    private bool IsUsingHellwraith { get { return RunnerStage.CurrentGameData.EquippedDestroyer == DestroyerType.Hellwraith; } }

    /// <summary>
    /// Must run before the other calls, since it creates the list and caches RunnerStage. Startup
    /// orbiters arrive collapsed and do not raise the stored total, because they are already
    /// counted in it.
    /// </summary>
    public void Initiate() {
        OrbiterLimit = 3;

        RunnerStage = Player.RunnerStage;

        OrbiterElipse = 1f * Vector2.one;

        Orbiters = new List<PlayerOrbiter>();

        var startOrbiters = RunnerStage.CurrentGameData.OrbiterTotal;
        for( int i = 0; i < startOrbiters; i++ ) AddOrbiter( false, false );

        // A powered-up run with no stored orbiters gets one, and that one is counted.
        if( RunnerStage.CurrentGameData.IsPoweredUp ) EnsureAtLeastOneOribter( false );
    }

    public void EnsureAtLeastOneOribter( bool expand ) {
        // Checks the stored total, not the list.
        if( RunnerStage.CurrentGameData.OrbiterTotal == 0 ) AddOrbiter( true, expand );
    }

    public void ExpandAllOrbiters( bool expand ) {
        // Expanding cancels a pending contraction so it cannot switch the orbiters off later.
        // Contracting keeps them active for ChangeDuration plus 0.4, about 1.05 seconds, so they
        // keep orbiting while they shrink.
        if( IsUsingHellwraith ) {
            if( expand ) {
                OrbitersActive = true;
                StopCoroutine( ROUTINE_CONTRACT );
            } else StartCoroutine( ROUTINE_CONTRACT );

            foreach( var t in Orbiters ) t.Expand( expand );
        }
    }

    private IEnumerator RoutineContract() {
        yield return new WaitForSeconds( PlayerOrbiter.ChangeDuration + 0.4f );
        OrbitersActive = false;
    }

    public void AddOrbiter( bool addToCurrentGameData, bool expand ) {
        if( Orbiters.Count < OrbiterLimit ) {
            // Outside Hellwraith, orbiters are always added collapsed.
            if( IsUsingHellwraith == false ) expand = false;

            if( expand ) OrbitersActive = true;

            if( addToCurrentGameData ) RunnerStage.CurrentGameData.OrbiterTotal++;

            Orbiters.Add( Instantiate( OrbiterObj ).GetComponent<PlayerOrbiter>() );

            // All orbiters are respaced evenly; with three, the offsets become 0, 120 and 240. The
            // new one initialises in SetId, while existing ones ease to their new slot.
            var angleOffset = Angle360 / Orbiters.Count;

            for( int i = 0; i < Orbiters.Count; i++ )
                Orbiters[ i ].SetId( i * angleOffset, Player, expand );

            // The interval shortens by 0.04 per orbiter: one gives 0.21, three gives 0.13.
            OrbiterFireInterval = 0.25f - (Orbiters.Count * 0.04f);
        }
    }
    public PlayerOrbiter GetOrbiter( int slot ) { return Orbiters[ slot ]; }

    public void OverallWeaponLevelOrModuleUpdated() {
        if( Orbiters != null && Orbiters.Count > 0 ) {
            foreach( var orb in Orbiters ) orb.UpdateDamageFromLevel( Player.WeaponManager.OverallWeaponLevel );
        }
    }

    public void UpdateNonFixed() {
        if( OrbitersActive ) {
            foreach( var orb in Orbiters ) orb.UpdateNonFixed();
        }
    }

    public void UpdateFixed() {
        if( OrbitersActive ) {
            var centralPoint = GetCentralPoint;

            foreach( var orb in Orbiters ) orb.UpdateOrbit( Angle, centralPoint );

            // Advances after placing the orbiters, in the player's facing direction, and wraps
            // into [0,360) both ways, which UpdateOrbit's single subtraction relies on.
            Angle += Constants.Player.OrbiterRotationSpeed * Player.FacingDir * Time.deltaTime;
            if( Angle >= Angle360 ) Angle -= Angle360;
            else if( Angle < 0f ) Angle += Angle360;
        }
    }

    public void UpdateTurnAngle( float turnAngle ) {
        
        if( OrbitersActive ) {
            foreach( var orb in Orbiters ) orb.UpdateTurnAngle( turnAngle );
        }
    }

    public void OrbiterFire() {
        if( Orbiters.Count > 0 && OrbitersActive ) {
            // Resets the cursor if it points past the list, then steps round-robin through the
            // orbiters.
            if( Orbiters.Count < OrbiterFireCurrent + 1 ) OrbiterFireCurrent = 0;

            var orb = Orbiters[OrbiterFireCurrent];
            RunnerStage.FirePooledProjectile( PooledProjectileType.HellwraithWeak, orb.transform.position, Player.FacingDirFixedCamera, Player.MainRouteForward, orb.transform, AttackerType.Player, OrbitalShotSpeed, false, 1f );

            OrbiterFireCurrent++;
            if( OrbiterFireCurrent == Orbiters.Count ) OrbiterFireCurrent = 0;
        }
    }

    public void PlayerDied() {
        for( int i = 0; i < Orbiters.Count; i++ ) {
            Orbiters[ i ].Kill( GetCentralPoint );
        }

        OrbitersActive = false;
        // Zeroing the stored total means a later Initiate reading this game data creates no
        // orbiters.
        if( RunnerStage.CurrentGameData.OrbiterTotal > 0 ) RunnerStage.CurrentGameData.OrbiterTotal = 0;
    }
}
