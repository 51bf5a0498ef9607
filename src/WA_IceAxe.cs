/// <summary>
/// A melee strike that, on top of the base setup, adds pooled Frost and FrostExplosionMedium
/// particle effects, and removes those same two pools after the base removal.
/// </summary>
public class WA_IceAxe : WA_MeleeStrike
{
    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.Frost);

        RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.FrostExplosionMedium);
    }

    public override void Remove()
    {
        base.Remove();

        RunnerStage.ObjectPool.RemovePTFXPool(PooledPTFXType.Frost);

        RunnerStage.ObjectPool.RemovePTFXPool(PooledPTFXType.FrostExplosionMedium);
    }
}
