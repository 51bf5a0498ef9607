/*
 * Reuses JellyWarriorTentacleSpark's behaviour unchanged under its own type, adding no members.
 */
using UnityEngine;

public class DragonTailSpark : JellyWarriorTentacleSpark
{

}
