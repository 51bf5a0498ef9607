/*
 * Delegate type for a void callback that takes one SaveSlotData.
 */
using UnityEngine;

public delegate void FunctionSaveData(SaveSlotData saveSlotData);
