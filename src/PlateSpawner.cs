using Fusion;
using UnityEngine;

public class PlateSpawner : NetworkBehaviour
{
    public GameObject platePrefab;

    /// <summary>
    /// Fait apparaître une assiette réseau à la position donnée ; null sans prefab.
    /// </summary>
    public NetworkObject SpawnPlate(GameObject caisse, Vector3 position)
    {
        if (platePrefab == null) return null;
        return Runner.Spawn(platePrefab, position, Quaternion.identity);
    }
}
