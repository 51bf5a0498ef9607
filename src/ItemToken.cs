using System.Collections.Generic;

public class ItemToken : EntityToken
{
    public ItemPickup ItemPickup { get; set; }
    public WeaponBaseData WeaponBaseData;
    public ModuleBaseData ModuleBaseData;

    public bool RecordItem;
    public string Id;

    // Used to remove any pending ItemPickup's from the stage if the player gets rid of the connected route
    public override void ChangedRouteRemoval()
    {
        // Removes the pickup only while the token is active and a pickup exists. Clearing the
        // reference makes a second call a no-op.
        if(IsActive)
        {
            if(ItemPickup != null)
            {
                ItemPickup.Remove();
                ItemPickup = null;
            }
        }
    }
}
