/*
 * Knocks a frozen entity loose as a physics body thrown along the hit direction, then freezes it
 * again with a frost explosion once it touches terrain or after 5 seconds. IsFalling makes Go run
 * once per fall and is cleared only in HitSurface, which both the fall coroutine and outside
 * callers can trigger.
 */
using System.Collections;
using UnityEngine;

public class FrozenFallModule : MonoBehaviour
{
    [SerializeField] private Entity Parent = null;

    [SerializeField] private float CollisionRadius = 0;
    [SerializeField] private float VelMin = 2;
    [SerializeField] private float VelMax = 3;

    private Rigidbody RB
    {
        get
        {
            return Parent.RB;
        }
    }

    private bool IsFalling
    {
        get; set;
    }


    public void Go(DamageData damageData)
    {
        if (!IsFalling)
        {
            damageData = Parent.SetDamageDirections(damageData);
            Parent.SoundPlayer.PlaySound(Parent.SoundPlayer.CommonSounds.EnemyFrozen, transform.position);
            RB.useGravity = true;
            RB.interpolation = RigidbodyInterpolation.Interpolate;
            RB.isKinematic = false;
            // Speed along the hit direction is random in VelMin..VelMax, plus 2 upward; the spin
            // about the route's forward axis follows the horizontal hit direction, scaled by -3.
            RB.velocity = damageData.HitDir3D * Random.Range(VelMin, VelMax) + Vector3.up * 2;
            RB.angularVelocity = Parent.MainRouteForward * damageData.HitDir2D.x * -3f;
            IsFalling = true;
            StartCoroutine(RoutineFall());
        }
    }

    private IEnumerator RoutineFall()
    {
        float timer = 0;
        float duration = 5f;
        int layerMask = Parent.ReferenceHolder.LayerMaskTerrain;

        while (timer < duration && IsFalling)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                // Checks for terrain within CollisionRadius on every updating frame.
                Collider[] terrainCollider = Physics.OverlapSphere(transform.position, CollisionRadius, layerMask);

                if (terrainCollider != null && terrainCollider.Length > 0)
                {
                    HitSurface();
                }
            }

            yield return null;
        }

        // Also runs when the loop ends after landing; the IsFalling guard then makes it do
        // nothing.
        HitSurface();
    }

    public void HitSurface()
    {
        if (IsFalling)
        {
            RB.useGravity = false;
            RB.interpolation = RigidbodyInterpolation.None;
            RB.isKinematic = true;
            IsFalling = false;
            Parent.RunnerStage.CreatePooledPTFX(PooledPTFXType.FrostExplosionMedium, transform.position, transform.rotation);
            Parent.FrozenExplosion();
        }
    }
}
