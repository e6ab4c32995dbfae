using Fusion;
using UnityEngine;

public class PlateSpawner : NetworkBehaviour
{
    public GameObject platePrefab;

    /// <summary>
    /// Spawns a network plate at the given position.
    /// </summary>
    public NetworkObject SpawnPlate(GameObject caisse, Vector3 position)
    {
        return Runner.Spawn(platePrefab, position, Quaternion.identity);
    }
}
