/*
 * Extends the flying enemy with an optional terrain collider that is switched on and off along
 * with the base colliders. It can also rewrite the last activity in the spawn data's list so that
 * its screen X sign agrees with the enemy's current FacingDir.
 */
using UnityEngine;

public class FlyingEnemyAdvanced : FlyingEnemy
{
    [SerializeField]
    protected Collider TerrainCollider;

    /// <summary>
    /// The collider's whole GameObject is toggled, not just the component. The Unity null check
    /// lets a prefab leave the field empty.
    /// </summary>
    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);
        if (TerrainCollider)
        {
            TerrainCollider.gameObject.SetActive(com);
        }
    }

    protected void UpdateFlyAwayActivityFromFacingDir()
    {
        // The list must not be empty, because Count - 1 is used directly as the index. Only the
        // final activity is adjusted.
        int index = SpawnData.ActivityList.Count - 1;
        FlyingEnemyActivityData item = SpawnData.ActivityList[index];
        switch (item.ActivityType)
        {
            case FlyingEnemyActivityType.Move:
                {
                    // Move keeps the screen X sign equal to FacingDir, so the enemy keeps going
                    // the way it faces; e.g. facing 1 with -0.8 becomes 0.8.
                    if (FacingDir == 1)
                    {
                        if (item.ScreenPointX < 0f)
                        {
                            item.ScreenPointX *= -1f;
                        }
                    }
                    else if (item.ScreenPointX > 0f)
                    {
                        item.ScreenPointX *= -1f;
                    }
                    break;
                }
            // TurnOutOf uses the opposite rule to Move: the sign is made to oppose FacingDir. For
            // example, facing 1 with 0.5 becomes -0.5.
            case FlyingEnemyActivityType.TurnOutOf:
                {
                    if (FacingDir == 1)
                    {
                        if (item.ScreenPointX > 0f)
                        {
                            item.ScreenPointX *= -1f;
                        }
                    }
                    else if (item.ScreenPointX < 0f)
                    {
                        item.ScreenPointX *= -1f;
                    }
                    break;
                }
        }
        // The possibly adjusted item is stored back at the same index. Activity types other than
        // Move and TurnOutOf are written back unchanged.
        SpawnData.ActivityList[index] = item;
    }
}
