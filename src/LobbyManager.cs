/*
 * On the server, spawns one networked player object per connected player and despawns it when that
 * player leaves. Each player is placed at the next configured spawn point in turn. Spawned covers
 * players already present and the join callback covers later ones, and both go through
 * SpawnPlayerIfNeeded, while a local dictionary records what this instance spawned. An RPC lets
 * any peer make every peer load the "Build" scene after a short delay, and spawned players are
 * kept alive across that load.
 */
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class LobbyManager : NetworkBehaviour, INetworkRunnerCallbacks
{
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private Transform[] spawnPositions;

    /// <summary>
    /// Replicated count of spawns so far; it is taken modulo the spawn point count, so with 4
    /// points the sixth player (index 5) gets point 1.
    /// </summary>
    [Networked] private int NetworkedSpawnIndex { get; set; }

    private Dictionary<PlayerRef, NetworkObject> localSpawnedPlayers = new Dictionary<PlayerRef, NetworkObject>();

    public override void Spawned()
    {
        // With fewer than 4 spawn points the method returns before registering callbacks, so no
        // player is spawned now or on later joins.
        if (spawnPositions == null || spawnPositions.Length < 4)
        {
            return;
        }

        if (Runner.IsServer)
        {
            Runner.AddCallbacks(this);

            // Spawner les joueurs à la volée
            foreach (var player in Runner.ActivePlayers)
            {
                SpawnPlayerIfNeeded(player);
            }
        }
    }

    private void SpawnPlayerIfNeeded(PlayerRef player)
    {
        // A stored entry whose object was destroyed compares equal to null in Unity, so that
        // player can be spawned again.
        if (localSpawnedPlayers.ContainsKey(player) && localSpawnedPlayers[player] != null)
        {
            return;
        }

        // Also skips a player who already has a player object set on the runner, even if this
        // instance did not spawn it.
        if (Runner.GetPlayerObject(player) == null)
        {
            int spawnIndex = NetworkedSpawnIndex % spawnPositions.Length;
            Vector3 spawnPosition = spawnPositions[spawnIndex].position;
            
            // The player is passed as input authority; the check below reassigns it only if the
            // spawned object reports another.
            var playerNetworkObject = Runner.Spawn(playerPrefab, spawnPosition, Quaternion.identity, player);
            
            if (playerNetworkObject != null)
            {
                Runner.SetPlayerObject(player, playerNetworkObject);
                
                // Assigner l'autorité d'entrée au joueur
                if (playerNetworkObject.InputAuthority != player)
                {
                    playerNetworkObject.AssignInputAuthority(player);
                }

                // Protéger contre la destruction lors des changements de scène
                DontDestroyOnLoad(playerNetworkObject.gameObject);
                
                // Only entries in this dictionary are despawned by OnPlayerLeft.
                localSpawnedPlayers[player] = playerNetworkObject;
                
                // Changer le point de spawn pour le prochain joueur
                NetworkedSpawnIndex = NetworkedSpawnIndex + 1;
            }
        }
    }

    public void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
    {
        if (Runner.IsServer)
        {
            SpawnPlayerIfNeeded(player);
        }
    }

    /// <summary>
    /// Any peer may call it, and every peer, the caller included, runs the coroutine and loads the
    /// scene itself with Unity's SceneManager rather than through the runner.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_LaunchGame(RpcInfo info = default)
    {
        StartCoroutine(LoadGameSceneWithDelay());
    }

    private System.Collections.IEnumerator LoadGameSceneWithDelay()
    {
        yield return new WaitForSeconds(0.5f); // Délai pour stabiliser
        SceneManager.LoadScene("Build");
    }

    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
    {
        if (localSpawnedPlayers.ContainsKey(player))
        {
            if (localSpawnedPlayers[player] != null)
            {
                Runner.Despawn(localSpawnedPlayers[player]);
            }
            localSpawnedPlayers.Remove(player);
        }
    }

    // Implémentation minimale des autres méthodes INetworkRunnerCallbacks (vide)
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
    public void OnSceneLoadDone(NetworkRunner runner) { }
    public void OnSceneLoadStart(NetworkRunner runner) { }
}
