/*
 * Plays the mech's death. DeathGo chooses between a one-second wind-down coroutine and an
 * immediate explosion, and Explode fires the effects and sounds, tells RunnerStage the player is
 * defeated, and hides the mech. RunnerStage, SoundPlayer, MeshFX and RB are all read through
 * Player, so that field must be assigned.
 */
using UnityEngine;

public class PlayerDeath : MonoBehaviour
{
    [SerializeField]
    private Player Player;
    [SerializeField]
    private ParticleSystem PreExplodePTFX;
    [SerializeField]
    private SoundData PreExplodeSound;
    [SerializeField]
    private SoundData ScreamSound;
    [SerializeField]
    private PooledPTFX ExplodePTFX;

    private RunnerStage RunnerStage
    {
        get
        {
            return Player.RunnerStage;
        }
    }
    private SoundPlayer SoundPlayer
    {
        get
        {
            return Player.SoundPlayer;
        }
    }
    private MeshFX MeshFX
    {
        get
        {
            return Player.MeshFX;
        }
    }
    private Rigidbody RB
    {
        get
        {
            return Player.RB;
        }
    }
    public bool IsVisible
    {
        get;
        set;
    }
    public void Initiate()
    {
        IsVisible = true;
    }
    /// <summary>
    /// Only in Standard flight does the route slow to 0 over 1.25, and only there do light
    /// non-explosion hits get the wind-down. Example: FinalDamage 2 from a non-explosion attack
    /// starts the coroutine, while 5 explodes at once.
    /// </summary>
    public void DeathGo(DamageData damageData)
    {
        if (Player.PlayerControl.FlightMode == FlightMode.Standard)
        {
            RunnerStage.ChangeRouteMovementSpeed(0f, 1.25f);

            if (damageData.FinalDamage < 3 && damageData.AttackType != AttackType.Explosion)
            {
                StartCoroutine(RoutineExplode(damageData));
            }
            else
            {
                Explode(damageData);
            }
        }
        else
        {
            Explode(damageData);
        }
    }
    private System.Collections.IEnumerator RoutineExplode(DamageData damageData)
    {
        float timer = 0f;
        float duration = 1f;

        Player.PlayAnim(Constants.AnimationStates.Mech.SwordLockLose, 0.3f);

        Player.PlayerFX.DamagePTFX.Go(RunnerStage, true);

        SoundPlayer.PlaySound(PreExplodeSound);

        PreExplodePTFX.Play();

        MeshFX.DamageFlash(0);

        MeshFX.Shaker.Shake(0.15f, 0f, null);

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                // Lerp clamps its input, so SpeedMultiplier reaches 0 when the timer hits about
                // 0.667. The mech then stays still for the last third of the second.
                Player.SpeedMultiplier = Mathf.Lerp(1f, 0f, timer * 1.5f);
            }
            yield return null;
        }

        PreExplodePTFX.Stop();

        Explode(damageData);
    }
    /// <summary>
    /// After Player.IsVisible is cleared, weapon and MeshFX visibility are set back on, and then
    /// only the last entry of MeshFX.MeshList has its renderer turned off. MeshList must hold at
    /// least one entry.
    /// </summary>
    public void Explode(DamageData damageData)
    {
        MeshFX.StopDamageFlash();

        ExplodePTFX.Initiate(null, RunnerStage);
        ExplodePTFX.Go(RunnerStage, true);

        SoundPlayer.PlaySound(Player.ExplodeSound);

        SoundPlayer.PlaySound(ScreamSound);

        RunnerStage.PlayerDefeated(1.1f, 0.6f, true);

        IsVisible = false;

        Player.Explode();
        Player.IsVisible = false;
        Player.WeaponManager.PlayerExploded(damageData);

        Player.SetWeaponVisibility(true);

        MeshFX.IsVisible = true;

        MeshFX.MeshList[MeshFX.MeshList.Count - 1].Renderer.enabled = false;
    }
}
