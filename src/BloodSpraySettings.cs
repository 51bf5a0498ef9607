/*
 * Holds inspector-set colour pairs for four fluid types and two lists of globule objects, next to
 * static fields with matching names. The statics are separate fields: they start as clear black
 * and null lists and do not follow the inspector values unless they are assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodSpraySettings : MonoBehaviour
{
    public List<GameObject> GlobuleAlphaObjs;
    public List<GameObject> GlobuleAdditiveObjs;

    /// <summary>
    /// Instance colours default to white until set in the inspector.
    /// </summary>
    public Color BloodColour1 = Color.white;
    public Color BloodColour2 = Color.white;
    public Color YellowBloodColour1 = Color.white;
    public Color YellowBloodColour2 = Color.white;
    public Color BlueBloodColour1 = Color.white;
    public Color BlueBloodColour2 = Color.white;
    public Color JellyColour1 = Color.white;
    public Color JellyColour2 = Color.white;

    public static Color BloodColourStatic1;
    public static Color BloodColourStatic2;
    public static Color YellowBloodColourStatic1;
    public static Color YellowBloodColourStatic2;
    public static Color BlueBloodColourStatic1;
    public static Color BlueBloodColourStatic2;
    public static Color JellyColourStatic1;
    public static Color JellyColourStatic2;

    public static List<GameObject> GlobuleAlphaStaticObjs;
    public static List<GameObject> GlobuleAdditiveStaticObjs;
}
