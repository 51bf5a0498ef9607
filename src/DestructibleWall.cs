/*
 * Wall whose death, after the base destructible handling, shakes the camera, detaches and plays a
 * smash effect that is destroyed four seconds later, and removes the wall at once.
 */
using UnityEngine;

public class DestructibleWall : Destructible
{
    [SerializeField] private ParticleSystem SmashPTFX = null;

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        RunnerStage.ShakeCamera(0.25f, 0.4f);

        SmashPTFX.transform.SetParent(null);
        SmashPTFX.Play();
        Destroy(SmashPTFX.gameObject, 4.0f);
        Destroy(gameObject);
    }
}
