/*
 * Tracks pickups in an available list and an in-use list. PullItem moves one from the front of the
 * first list to the second, and ReturnItem moves it back. Initiate must run first to create both
 * lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ItemPool {
    
    public GameObject ItemObj;
    public int ItemTotal;
    
    // properties
    public List<ItemPickup> AvailableList { get; set; }
    List<ItemPickup> InUseList { get; set; }

    public void Initiate() {
        AvailableList = new List<ItemPickup>();
        InUseList = new List<ItemPickup>();
    }

    public void ReturnItem(ItemPickup item) {
        if (InUseList.Contains(item)) {
            InUseList.Remove(item);
        }
        AvailableList.Add(item);
    }

    public ItemPickup PullItem() {
        if (AvailableList.Count > 0) {
            ItemPickup item = AvailableList[0];
            AvailableList.RemoveAt(0);
            InUseList.Add(item);
            return item;
        }
        return null;
    }

    public void ClearAllItems() {
        if (InUseList.Count > 0) {
            // Iterates over a copy, so any change made to InUseList while items are removed cannot
            // invalidate the enumeration.
            List<ItemPickup> removeList = new List<ItemPickup>(InUseList);
            foreach (ItemPickup item in removeList) {
                item.Remove();
            }
        }
    }
}
