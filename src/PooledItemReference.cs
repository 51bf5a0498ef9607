/*
 * Tags a pooled object with its pool type and item ID.
 */
using UnityEngine;



public class PooledItemReference : MonoBehaviour
{
    public PooledItemType ItemType;
    public int ItemID;
}
