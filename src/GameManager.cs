/*
 * Wherever this network object spawns, moves the local player's networked object to a spawn point
 * chosen by its position in the active player list. Spawned checks that the spawn array is set and
 * has no null entry, then starts a coroutine. The coroutine waits 1.5 s, retries the player lookup
 * once after 1 s, picks a point by index modulo point count, sets the transform, teleports through
 * NetworkTransform when present, and writes the index plus one to a networked property.
 */
using System.Collections;
using System.Linq;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : NetworkBehaviour
{
    [SerializeField] private Transform[] spawnPositions;

    /// <summary>
    /// Set to the local player's list position plus one, so the first player in the list writes 1.
    /// </summary>
    [Networked] public int NetworkedSpawnIndex { get; set; }

    public override void Spawned()
    {
        Debug.Log($"[GameManager] Spawned appelé pour {Runner.LocalPlayer}, Is Server: {Runner.IsServer}, Active Players: {Runner.ActivePlayers.Count()}, Scene: {SceneManager.GetActiveScene().name}");

        if (spawnPositions == null || spawnPositions.Length == 0)
        {
            Debug.LogError("[GameManager] Les positions de spawn ne sont pas correctement configurées ! Assurez-vous d'avoir défini des GameObjects dans l'Inspector.");
            return;
        }

        for (int i = 0; i < spawnPositions.Length; i++)
        {
            if (spawnPositions[i] == null)
            {
                Debug.LogError($"[GameManager] La position de spawn à l'index {i} est null !");
                // A single null entry stops setup, so no repositioning runs at all.
                return;
            }
        }

        StartCoroutine(RepositionLocalPlayerWithDelay());
    }

    private IEnumerator RepositionLocalPlayerWithDelay()
    {
        yield return new WaitForSeconds(1.5f);

        Debug.Log($"[GameManager] Tentative de repositionnement pour le joueur local {Runner.LocalPlayer}...");

        // If absent, one retry follows after 1 s, then the coroutine ends without moving anything.
        NetworkObject playerObject = Runner.GetPlayerObject(Runner.LocalPlayer);
        if (playerObject == null)
        {
            Debug.LogError($"[GameManager] Aucun objet réseau trouvé pour le joueur local {Runner.LocalPlayer}. Retenter...");
            yield return new WaitForSeconds(1f);
            playerObject = Runner.GetPlayerObject(Runner.LocalPlayer);
            if (playerObject == null)
            {
                Debug.LogError($"[GameManager] Échec définitif : Aucun objet réseau trouvé pour le joueur local {Runner.LocalPlayer}.");
                yield break;
            }
        }

        // Position of the local player in ActivePlayers enumeration order; if it isn't found, the
        // loop ends at the player count.
        int playerIndex = 0;
        foreach (PlayerRef player in Runner.ActivePlayers)
        {
            if (player == Runner.LocalPlayer)
            {
                break;
            }
            playerIndex++;
        }

        // Example: four points and a player at index 5 gives point 1, so players share points once
        // they outnumber them.
        int spawnIndex = playerIndex % spawnPositions.Length;
        Transform spawnPoint = spawnPositions[spawnIndex];
        Vector3 spawnPosition = spawnPoint.position;
        Quaternion spawnRotation = spawnPoint.rotation;

        Debug.Log($"[GameManager] Repositionnement de {Runner.LocalPlayer} à {spawnPosition}, Rotation: {spawnRotation}, Player Index: {playerIndex}, Spawn Index: {spawnIndex}");

        playerObject.transform.position = spawnPosition;
        playerObject.transform.rotation = spawnRotation;

        NetworkTransform networkTransform = playerObject.GetComponent<NetworkTransform>();
        if (networkTransform != null)
        {
            networkTransform.Teleport(spawnPosition, spawnRotation);
            Debug.Log($"[GameManager] Téléportation forcée via NetworkTransform pour {Runner.LocalPlayer} à {spawnPosition}, Rotation: {spawnRotation}");
        }
        else
        {
            Debug.LogWarning($"[GameManager] Aucun NetworkTransform trouvé sur le joueur {Runner.LocalPlayer}. La synchronisation réseau pourrait échouer.");
        }

        NetworkedSpawnIndex = playerIndex + 1;
        Debug.Log($"[GameManager] Joueur local {Runner.LocalPlayer} repositionné à {spawnPosition}, Rotation: {spawnRotation}, Updated NetworkedSpawnIndex: {NetworkedSpawnIndex}");
    }
}
