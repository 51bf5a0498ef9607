using UnityEngine;

// -------------------------------------------------------------------------------------
// DemoScreenSwitcher.cs
// -------------------------------------------------------------------------------------

public class DemoScreenSwitcher : MonoBehaviour
{
	#region Exposed Variables
	/// <summary>
	/// Both fields are serialized but not read, since Update is empty.
	/// </summary>
	[SerializeField] private Stage Stage = null;
	[SerializeField] private bool RequiresDemoSettings = true;
	#endregion

	#region Frame Update
	///<summary>
	///Called every frame, if the MonoBehaviour is enabled.
	///</summary>
	private void Update()
	{
	}

	#endregion
}
