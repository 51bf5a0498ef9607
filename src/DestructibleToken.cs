/*
 * Token holding a Destructible plus weapon, module and trigger data; on a route change it removes
 * that Destructible at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestructibleToken : EntityToken
{
    public Destructible Destructible { get; set; }
    public EventTrigger DestroyedTrigger;
    public WeaponBaseData WeaponBaseData;
    public ModuleBaseData ModuleBaseData;
	public List<Transform> AttachedObjList;
	public bool CanPlaySounds = true;


    public override void ChangedRouteRemoval()
    {
        // Skips when inactive or when no Destructible is set.
        if(this.Destructible && this.IsActive)
        {
            this.Destructible.RemoveInstantly();
        }
    }
}
