/*
 * Stage ids: None is zero, Space to Finished run one to eleven, Tutorial is 100 and BattleRoom is
 * 999.
 */
using System;
using UnityEngine;

[System.Serializable]
public enum StageType 
{ 
    None, 
    BattleRoom = 999,
    Tutorial = 100,
    Space = 1, 
    Ruins = 2, 
    Plains = 3, 
    Ocean = 4, 
    OuterCity = 5, 
    Wall = 6, 
    Fortress = 7, 
    Cathedral = 8, 
    ThroneRoom = 9, 
    BossRush = 10, 
    Finished = 11  
}
