/*
 * Serializable rotation style: default, worm, or spider.
 */
using UnityEngine;

[System.Serializable]
public enum RotationStyleType
{
    Default,
    Worm,
    Spider
}
