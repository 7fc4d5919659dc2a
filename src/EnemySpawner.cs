/*
 * Spawn clones each non-null prefab of a serialized list once, with no parent and at the prefab's
 * own position; the logged count includes null entries.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instantiates the enemy prefabs into the scene.
/// </summary>
public class EnemySpawner : MonoBehaviour
{
    [SerializeField] private List<GameObject> _enemyPrefabs = new List<GameObject>();

    public void Spawn()
    {
        foreach (GameObject prefab in _enemyPrefabs)
        {
            if (prefab != null)
            {
                Instantiate(prefab);
            }
        }

        Debug.Log($"[EnemySpawner] Spawned {_enemyPrefabs.Count} enemies.");
    }
}
