/*
 * Bundles two objects, a magnitude, a time, a quantity and a flag into one value-type message, all
 * set by the constructor.
 */
using UnityEngine;

public struct EventMessage {
    public GameObject Object1;
    public GameObject Object2;
    public float Magnitude;
    public float Time;
    public int Quantity;
    public bool BoolParam;

    public EventMessage(GameObject object1, GameObject object2, float magnitude, float time, int quantity, bool boolParam) {
        Object1 = object1;
        Object2 = object2;
        Magnitude = magnitude;
        Time = time;
        Quantity = quantity;
        BoolParam = boolParam;
    }
}
