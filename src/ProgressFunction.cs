/*
 * Delegate type for a void callback that takes one ProgressBar.
 */
using UnityEngine;

public delegate void ProgressFunction(ProgressBar bar);
