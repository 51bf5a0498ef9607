using System;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's weapons on a stage: the destroyer's shot, the sword's combo and the boost shield,
/// with the hits that the engine's physics would report and the events that the player's
/// animations would send called as the engine calls them.
/// </summary>
[Collection("StandInEngine")]
public class WeaponTests : IDisposable {
    private readonly StageFixture S = new StageFixture();
    private readonly Rewired.Player Input = ReInput.players.GetPlayer(0);

    public void Dispose() {
        S.Dispose();
    }

    private void Press(int actionId) {
        Input.SetButton(actionId, true);
        StageFixture.RunFrames(1);
        Input.SetButton(actionId, false);
    }

    [Fact]
    public void TheDestroyerFiresFromItsTurretAndItsShotHurtsAnEnemyAndGoesBackToItsPool() {
        Player player = S.SpawnPlayer();
        Bat bat = S.SpawnBat();
        StageFixture.RunFrames(2);
        ProjectilePool pool = S.RunnerStage.ProjectilePoolDictionary[PooledProjectileType.Hellwraith1];
        Vector3 turretPoint = player.WeaponManager.DestroyerWeapon.TurretPoint;

        // Pressed in one frame's update, fired in the next physics step.
        Press(Constants.Input.ActionId.Destroyer);
        StageFixture.RunFrames(1);

        Projectile shot = Assert.Single(pool.AllProjectileList, projectile => projectile.IsAlive);
        // Fired from the turret point, ahead of the player, and one physics step along its way.
        Vector3 offset = shot.transform.position - turretPoint;
        Assert.InRange(offset.x, 0.1f, 1f);
        Assert.InRange(Mathf.Abs(offset.y) + Mathf.Abs(offset.z), 0f, 0.05f);

        object hit = typeof(Projectile).GetMethod("HitTarget", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(shot, new object[] { bat.HitColliders[0], bat.CentralPoint, Vector3.right, Vector3.zero });
        Assert.Equal(true, hit);
        Assert.Equal(90, bat.HP);

        Assert.False(shot.IsAlive);

        // Back in the pool after its return delay: both shots can be pulled again.
        StageFixture.RunFrames(30);
        Assert.Contains(shot, new[] { pool.PullProjectile(), pool.PullProjectile() });
    }

    [Fact]
    public void AMeleePressSlashesAnEnemyAndAPressDuringTheSlashChainsTheSecondSlash() {
        Player player = S.SpawnPlayer();
        Bat bat = S.SpawnBat();
        StageFixture.RunFrames(2);
        MeleeWeapon sword = player.WeaponManager.MeleeWeapon;
        // Seeded, as the stage's Awake seeds it, here so that the first press's cry plays.
        UnityEngine.Random.InitState(2);

        for (int slash = 0; slash < 2; slash++) {
            Press(Constants.Input.ActionId.Melee);
            StageFixture.RunFrames(1);
            if (slash == 1) {
                // The first slash's animation ends as the second one blends in.
                player.AE_AttackFinished(0);
            }
            player.AE_SlashStart(slash);
            Assert.True(sword.IsSwinging);
            sword.DamageCollider.Collision(bat.HitColliders[0], bat.CentralPoint, Vector3.right);
            player.AE_ReadyForNextAttack(slash);
        }
        Assert.Equal(80, bat.HP);

        player.AE_SlashFinish(1);
        player.AE_AttackFinished(1);
        StageFixture.RunFrames(2);
        Assert.False(sword.IsSwinging);
        Assert.Equal(WeaponActionState.Off, player.WeaponManager.MeleeAction.ActionState);
    }

    [Fact]
    public void TheBoostShieldStrikesAnEnemyOncePerTouch() {
        S.SpawnPlayer();
        Bat bat = S.SpawnBat();
        StageFixture.RunFrames(2);
        Press(Constants.Input.ActionId.Boost);
        BoostShield shield = Assert.Single(S.RunnerStage.Player.GetComponentsInChildren<BoostShield>());
        Assert.True(shield.gameObject.activeSelf);

        // The engine reports the touch, then the stay, of the enemy's collider.
        Collider body = bat.HitColliders[0].Collider;
        typeof(BoostShield).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shield, new object[] { body });
        Assert.Equal(60, bat.HP);
        typeof(BoostShield).GetMethod("OnTriggerStay", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shield, new object[] { body });
        Assert.Equal(60, bat.HP);
    }
}
