using UnityEngine;

/// <summary>
/// Closed is 0, so doors are locked unless set to Open.
/// </summary>
public enum OpenStatus
{
    Closed, //Door cannot be opened
    Open //Door can be opened
}
