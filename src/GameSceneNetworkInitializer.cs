/*
 * On the server, spawns one networked cuisine prefab at a set position and rotation once the
 * active scene is named "Build". Three entry points try the spawn. Start also finds the scene's
 * NetworkRunner and registers this object for its callbacks. Spawned runs when Fusion attaches the
 * object. OnSceneLoadDone reaches this object only through Start's registration. hasSpawnedCuisine
 * makes whichever succeeds first the only spawn in this instance, and clients take none of these
 * spawn paths and only log.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Fusion;

public class GameSceneNetworkInitializer : NetworkBehaviour, INetworkRunnerCallbacks
{
    /// <summary>
    /// The NetworkObject is read from the prefab's root with GetComponent, so a prefab whose
    /// NetworkObject sits only on a child fails with an error and no spawn.
    /// </summary>
    public GameObject cuisinePrefab;
    public Vector3 spawnPosition = Vector3.zero;
    public Quaternion spawnRotation = Quaternion.identity;
    /// <summary>
    /// Set only after a successful Spawn, so a missing prefab or NetworkObject leaves it false and
    /// each later entry point tries again and logs the same error. It is a plain field, not
    /// networked, so a new instance of this component starts from false.
    /// </summary>
    private bool hasSpawnedCuisine = false;

    void Awake()
    {
        Debug.Log($"[GameSceneNetworkInitializer] Awake appelé, scène active: {SceneManager.GetActiveScene().name}, gameObject actif: {gameObject.activeInHierarchy}");
        // Only logs; a missing NetworkObject does not stop Start from running.
        if (GetComponent<NetworkObject>() == null)
        {
            Debug.LogError("[GameSceneNetworkInitializer] NetworkObject manquant sur cet objet !");
        }
    }

    void Start()
    {
        Debug.Log($"[GameSceneNetworkInitializer] Start appelé, scène active: {SceneManager.GetActiveScene().name}, gameObject actif: {gameObject.activeInHierarchy}");
        // Picks the first active runner found in the loaded scenes; with none, nothing is
        // registered and OnSceneLoadDone will not reach this object.
        NetworkRunner runner = FindObjectOfType<NetworkRunner>();
        if (runner != null)
        {
            Debug.Log($"[GameSceneNetworkInitializer] NetworkRunner trouvé, IsServer: {runner.IsServer}, State: {runner.State}");
            runner.AddCallbacks(this);
            Debug.Log($"[GameSceneNetworkInitializer] Callbacks réseau enregistrés pour {runner.LocalPlayer}.");

            if (runner.IsServer)
            {
                // The scene is matched by exact name, so any other active scene skips the spawn
                // here.
                if (SceneManager.GetActiveScene().name == "Build" && !hasSpawnedCuisine)
                {
                    SpawnCuisine(runner);
                }
            }
        }
        else
        {
            Debug.LogError("[GameSceneNetworkInitializer] NetworkRunner introuvable dans la scène !");
        }
    }

    public override void Spawned()
    {
        Debug.Log($"[GameSceneNetworkInitializer] Spawned appelé pour {Runner.LocalPlayer}, IsServer: {Runner.IsServer}, scène active: {SceneManager.GetActiveScene().name}");
        // Runner is available here because Spawned runs after Fusion attaches the object, unlike
        // Start, which must look the runner up.
        if (Runner.IsServer)
        {
            if (SceneManager.GetActiveScene().name == "Build" && !hasSpawnedCuisine)
            {
                SpawnCuisine(Runner);
            }
        }
    }

    public void OnSceneLoadDone(NetworkRunner runner)
    {
        Debug.Log($"[GameSceneNetworkInitializer] OnSceneLoadDone appelé, scène active: {SceneManager.GetActiveScene().name}, IsServer: {runner.IsServer}");
        if (runner.IsServer)
        {
            if (SceneManager.GetActiveScene().name == "Build" && !hasSpawnedCuisine)
            {
                SpawnCuisine(runner);
            }
        }
    }

    private void SpawnCuisine(NetworkRunner runner)
    {
        Debug.Log("[GameSceneNetworkInitializer] Tentative de spawn de la cuisine.");
        if (cuisinePrefab != null)
        {
            var cuisineNetworkObject = cuisinePrefab.GetComponent<NetworkObject>();
            if (cuisineNetworkObject != null)
            {
                // No input authority is given, so the cuisine belongs to the server, and Fusion
                // replicates it to clients.
                var spawnedObject = runner.Spawn(cuisineNetworkObject, spawnPosition, spawnRotation);
                Debug.Log($"[GameSceneNetworkInitializer] Cuisine spawnée comme objet réseau avec NetworkId {spawnedObject.Id} à la position {spawnPosition}.");

                // Log NetworkObject IDs of all child NetworkObjects
                NetworkObject[] childNetworkObjects = spawnedObject.GetComponentsInChildren<NetworkObject>(true);
                // GetComponentsInChildren includes the root and, with true, inactive children, so
                // the root's id is logged again here alongside each child's.
                foreach (var childNetworkObject in childNetworkObjects)
                {
                    Debug.Log($"[GameSceneNetworkInitializer] Caisse enfant {childNetworkObject.gameObject.name} a NetworkId {childNetworkObject.Id}.");
                }

                hasSpawnedCuisine = true;
            }
            else
            {
                Debug.LogError("[GameSceneNetworkInitializer] CuisinePrefab n'a pas de NetworkObject !");
            }
        }
        else
        {
            Debug.LogError("[GameSceneNetworkInitializer] CuisinePrefab n'est pas assigné dans l'Inspector !");
        }
    }

    /// <summary>
    /// Unregisters the callbacks that Start registered, so the runner keeps no destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        // Looks the runner up again instead of keeping the one from Start; with no runner left,
        // the null-conditional skips the call.
        FindObjectOfType<NetworkRunner>()?.RemoveCallbacks(this);
    }

    // Implémentation minimale des méthodes INetworkRunnerCallbacks (vide)
    public void OnPlayerJoined(NetworkRunner runner, PlayerRef player) { }
    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player) { }
    public void OnInput(NetworkRunner runner, NetworkInput input) { }
    public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { }
    public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) { }
    public void OnConnectedToServer(NetworkRunner runner) { }
    public void OnDisconnectedFromServer(NetworkRunner runner, Fusion.Sockets.NetDisconnectReason reason) { }
    public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
    public void OnConnectFailed(NetworkRunner runner, Fusion.Sockets.NetAddress remoteAddress, Fusion.Sockets.NetConnectFailedReason reason) { }
    public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }
    public void OnSessionListUpdated(NetworkRunner runner, System.Collections.Generic.List<SessionInfo> sessionList) { }
    public void OnCustomAuthenticationResponse(NetworkRunner runner, System.Collections.Generic.Dictionary<string, object> data) { }
    public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) { }
    public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, System.ArraySegment<byte> data) { }
    public void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, float progress) { }
    public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    public void OnSceneLoadStart(NetworkRunner runner) { }
}
