/*
 * Delegate type for any void callback that receives a single Character.
 */
using UnityEngine;

public delegate void CharacterFunction(Character character);
