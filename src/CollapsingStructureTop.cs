/*
 * Detects the first impact of a collapsing structure's falling top that counts as a landing. It
 * tells the owning CollapsingStructure and disables the damage collider. Contacts with the
 * structure's own pieces, the terrain collider reference, or children of an Entity are ignored.
 */
using UnityEngine;

public class CollapsingStructureTop : MonoBehaviour
{
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private Transform TerrainColliderTrans;

    [SerializeField]
    private CollapsingStructure CollapsingStructure;
    [SerializeField]
    private DamageCollider DamageCollider;


    #region Properties

    /// <summary>
    /// Latches on the first qualifying impact, so the smash effects run at most once.
    /// </summary>
    private bool HasHitGround { get; set; }

    #endregion

    private void OnCollisionEnter(Collision collision)
    {
        if (!this.HasHitGround)
        {
            bool hitSomething = false;
            foreach (var contact in collision.contacts)
            {
                GameObject go = contact.otherCollider.gameObject;

                // A contact whose object has a parent carrying an Entity component disqualifies
                // this collision.
                if (go.transform.parent && go.transform.parent.GetComponent<Entity>())
                {
                    hitSomething = true;
                }

                if(go == this.CollapsingStructure.CollapsedStructureBottom || go.transform == this.TerrainColliderTrans || go == this.CollapsingStructure.BaseStructure)
                {
                    hitSomething = true;
                }
            }
            
            // The impact counts only when none of the collision's contacts matched an excluded
            // object.
            if (!hitSomething)
            {
                this.HasHitGround = true;
                this.CollapsingStructure.TopSmashedIntoGround();
                // After landing, the top no longer deals damage.
                this.DamageCollider.gameObject.SetActive(false);
            }
        }
    }
}
