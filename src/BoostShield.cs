using UnityEngine;

/// <summary>
/// The ram shield in front of the boosting player. While active, each enemy it touches is struck
/// once through the boost action, until ClearEntityList lets the same enemies be hit again.
/// </summary>
public class BoostShield : MonoBehaviour
{
    [SerializeField] private DamageCollider DamageCollider;

    private WA_Boost BoostAction { get; set; }

    public void Initiate(Player player, WA_Boost boostAction)
    {
        BoostAction = boostAction;
        DamageCollider.Parent = player;
        DamageCollider.ActivateEntityList();
        Activate(false);
    }

    /// <summary>
    /// The shield object is only active, and so only collides and shows, while the boost is on.
    /// </summary>
    public void Activate(bool com)
    {
        gameObject.SetActive(com);
    }

    public void ClearEntityList()
    {
        DamageCollider.EntityList.Clear();
    }

    private void OnTriggerEnter(Collider col)
    {
        Hit(col);
    }

    private void OnTriggerStay(Collider col)
    {
        Hit(col);
    }

    private void Hit(Collider col)
    {
        HitCollider hitCollider = col.GetComponent<HitCollider>();
        if (hitCollider && hitCollider.Parent.InHitView)
        {
            BoostAction.Collision(hitCollider, DamageCollider);
        }
    }
}
