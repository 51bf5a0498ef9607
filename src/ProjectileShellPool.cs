/*
 * Keeps projectile shells in an available list and an in-use list. PullShell moves each shell from
 * the front of the first list to the second, and ReturnShell moves it back. Initiate must create
 * the lists first.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ProjectileShellPool {
    
    public GameObject ProjectileShellObj;
    public int ProjectileShellTotal;

    // properties
    public List<ProjectileShell> AvailableList { get; set; }

    List<ProjectileShell> InUseList { get; set; }

    public void Initiate() {
        AvailableList = new List<ProjectileShell>();
        InUseList = new List<ProjectileShell>();
    }

    public void ReturnShell(ProjectileShell shell) {
        AvailableList.Add(shell);
        InUseList.Remove(shell);
    }

    public ProjectileShell PullShell() {
        if (AvailableList.Count > 0) {
            ProjectileShell shell = AvailableList[0];
            AvailableList.RemoveAt(0);
            InUseList.Add(shell);
            return shell;
        }
        return null;
    }

	/// <summary>
	/// Destroys the game objects of shells in both lists, whether idle or lent out.
	/// </summary>
	public void DestroyAllShells() {
		for (int i = 0; i < AvailableList.Count; i++) {
			GameObject.Destroy(AvailableList[i].gameObject);
		}
		for (int i = 0; i < InUseList.Count; i++) {
			GameObject.Destroy(InUseList[i].gameObject);
		}
	}
}
