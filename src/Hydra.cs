/*
 * Declares a character type that adds nothing to its base Character.
 */
using UnityEngine;

public class Hydra : Character
{
}
