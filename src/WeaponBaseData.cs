/*
 * Serializable component holding one weapon's display and effect data: type enums for base,
 * destroyer, melee and auxiliary categories, icon and glow colours, whiff sound and object, pooled
 * effects, sounds and three upgrade effect string lists.
 */
using UnityEngine;

[System.Serializable]
public class WeaponBaseData : MonoBehaviour
{
	public BaseWeaponType BaseWeaponType;
	public DestroyerType DestroyerType;
	public MeleeType MeleeType;
	public AuxiliaryType AuxiliaryType;
	public GameObject WeaponObj;
	public Sprite SmallIconSprite;
	public Color BackgroundGlowColour = Color.white;

	public Color DestroyerPowerUpColour = Color.clear;

	public SoundData WhiffSound;

	public GameObject WhiffObj;
	public GameObject DisplayObj;
	public GameObject ItemPickupObj;
	public GameObject[] ObjArray;
	public PTFXPool[] PTFXPoolArray;
	public SoundData[] SoundArray;
	public string[] UpgradeEffectArray1;
	public string[] UpgradeEffectArray2;
	public string[] UpgradeEffectArray3;
	public GameObject BoostShieldObj;
	public GameObject BoostStreamObj;

}
