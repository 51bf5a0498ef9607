/*
 * Three difficulty levels from Easy to Hard, numbered zero to two in ascending order.
 */
using UnityEngine;

public enum SwordLockerChallenge 
{ 
    Easy, 
    Medium, 
    Hard 
}
