using UnityEngine;

/// <summary>
/// This class helps to control timing and animation variables
/// </summary>
public class JellyMotherTentacle : Character
{
    #region Serialized Variables

    [SerializeField] DamageCollider[] DamageColliderArray;

    #endregion

    #region Methods

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // parent ourself to our jelly mother
        transform.SetParent(EnemyToken.transform);
        transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
    }

    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);

        // change parent layer to colliding layer if enabled or disabled layer when disabled.
        foreach (DamageCollider collider in DamageColliderArray)
        {
            // Layer 12 is used when colliders are enabled and layer 0 when disabled, so damage
            // colliders switch between the two.
            if (com)
            {
                collider.Collider.gameObject.layer = Constants.Layers.EnemyAttack;
            }
            else
            {
                collider.Collider.gameObject.layer = Constants.Layers.Default;
            }
        }
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
        // The animator's Time parameter comes from a shared timer with this token's offset,
        // keeping tentacles in step with their owner.
        Animator.SetFloat("Time", EnemyToken.UniversalTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset));
    }
    #endregion
}
