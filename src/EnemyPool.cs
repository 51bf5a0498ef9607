/*
 * Keeps a list of idle enemies for one enemy prefab, filled by ReturnEnemy and taken from the
 * front by PullEnemy. Initiate runs only while the pool is inactive, so ResetForStartOfStage,
 * which clears the flag and the list, must come before the pool is initiated again. Remove also
 * destroys the holder object.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class EnemyPool {
    
    public GameObject EnemyObj;
    public int EnemyTotal;
    
    // properties
    [HideInInspector] public List<EnemyControl> AvailableList;
	GameObject Holder { get; set; }

	public bool IsActive { get; set; }

    public void Initiate(GameObject holder) {
		if (!IsActive) {
			IsActive = true;
			Holder = holder;
			AvailableList = new List<EnemyControl>();
        }
    }

	public void ReturnEnemy(EnemyControl enemy) {
        AvailableList.Add(enemy);
    }

	/// <summary>
	/// Without a token the enemy spawns instantly and active; a token overrides both values and is
	/// stored on the enemy. When the list is empty the call logs the prefab name and returns null.
	/// </summary>
	public EnemyControl PullEnemy(bool canBeChampion = false, EnemyToken enemyToken = null) {
        if (AvailableList.Count > 0) {
            EnemyControl enemy = AvailableList[0];
            AvailableList.RemoveAt(0);

			SpawnType spawnType = SpawnType.Instant;
			bool isActive = true;
			enemy.gameObject.SetActive(true);
			if (enemyToken != null) {
				enemy.EnemyToken = enemyToken;
				isActive = enemyToken.IsActive;
				spawnType = enemyToken.SpawnType;
			}
            enemy.RestoreFromPool(spawnType, isActive);
            return enemy;
        } else {
            Debug.Log("not enough enemies in pool: " + EnemyObj.gameObject.name);
		}
        return null;
    }

	public void ResetForStartOfStage() {
		if (IsActive) {
			IsActive = false;
			AvailableList.Clear();
		}
	}

	public void Remove() {
		IsActive = false;
		AvailableList.Clear();
		GameObject.Destroy(Holder);
	}

}
