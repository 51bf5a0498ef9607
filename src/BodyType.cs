/*
 * Material a body is made of, from metal and flesh to plasma and biomech.
 */
using UnityEngine;

public enum BodyType
{
    Metal,
    Flesh,
    Jelly,
    Stone,
    Acid,
    Plasma,
    BioMech,
    FleshTiny
}
