using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instantiates the enemy prefabs into the scene, each at the spawn point of the same index if
/// there is one.
/// </summary>
public class EnemySpawner : MonoBehaviour
{
    [SerializeField] private List<GameObject> _enemyPrefabs = new List<GameObject>();
    [SerializeField] private List<Transform> _spawnPoints = new List<Transform>();

    public void Spawn()
    {
        int spawned = 0;

        for (int i = 0; i < _enemyPrefabs.Count; i++)
        {
            GameObject prefab = _enemyPrefabs[i];
            if (prefab == null)
                continue;

            GameObject enemy = Instantiate(prefab);

            if (_spawnPoints != null && i < _spawnPoints.Count && _spawnPoints[i] != null)
            {
                enemy.transform.position = _spawnPoints[i].position;
            }

            spawned++;
        }

        Debug.Log($"[EnemySpawner] Spawned {spawned} enemies.");
    }
}
