/*
 * Runs one player's networked lobby presence and skin display on every peer. On spawn, the client
 * with input authority registers itself as a runner callback, creates a child Control that reads
 * keys, fills the networked skin-name array and sends RPC_SetSkin with the default skin. Every
 * peer then runs Initialize, which waits for the local player's network object and branches on the
 * active scene name: "Lobby" binds the LobbyManager, skin UI and cursor, while "Build" resets the
 * Rigidbody and reapplies the stored skin. A skin is shown by toggling child objects under one
 * named child transform. OnInput packs four movement keys into NetworkInputData, and Despawned
 * removes what Spawned and Initialize created.
 */
using UnityEngine;
using Fusion;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class PlayerLobby : NetworkBehaviour, INetworkRunnerCallbacks
{
    /// <summary>
    /// Looked up only when the active scene is "Lobby"; elsewhere it stays null and
    /// OnReadyButtonClicked only logs a warning.
    /// </summary>
    private LobbyManager lobbyManager;
    private PlayerController playerController;
    /// <summary>
    /// Holds up to 16 characters; written by RPC_SetSkin and read to reapply the skin in the
    /// "Build" scene and on peers without input authority.
    /// </summary>
    [Networked, Capacity(16)] private string SelectedSkin { get; set; }
    /// <summary>
    /// Five slots of 16-character strings. Unset slots read as empty and are skipped whenever a
    /// name list is rebuilt from this array.
    /// </summary>
    [Networked, Capacity(5)] public NetworkArray<NetworkString<_16>> AllSkinNames { get; } = new NetworkArray<NetworkString<_16>>(5);
    private Control control;
    private SkinSelectionUI skinSelectionUI;
    /// <summary>
    /// These strings must equal the child object names under skinsParentName, or SetActiveSkin
    /// cannot match them; index 0 is the skin applied at spawn.
    /// </summary>
    private readonly string[] defaultSkinNames = { "Base", "Red Panda", "Raccon", "Platipus", "Axolot" };
    /// <summary>
    /// Passed to transform.Find, where a plain name matches only direct children and a
    /// '/'-separated path reaches deeper.
    /// </summary>
    public string skinsParentName = "Skins";

    public override void Spawned()
    {
        if (Object != null && Runner != null)
        {
            Debug.Log($"[PlayerLobby] Spawned pour {Runner.LocalPlayer}, Scene: {SceneManager.GetActiveScene().name}, HasInputAuthority: {Object.HasInputAuthority}, ObjectId: {Object.Id}, Current SelectedSkin: {SelectedSkin}");
            // Only the owning client registers callbacks, so OnInput runs for the player whose
            // keys this machine reads.
            if (Object.HasInputAuthority)
            {
                Runner.AddCallbacks(this);
                Debug.Log($"[PlayerLobby] Callbacks enregistrés pour {Runner.LocalPlayer} (client avec InputAuthority).");
                // Control lives on its own GameObject under this player; Despawned destroys it
                // explicitly.
                GameObject controlObj = new GameObject($"Control_{Runner.LocalPlayer}");
                control = controlObj.AddComponent<Control>();
                controlObj.transform.SetParent(transform);
                Debug.Log($"[PlayerLobby] Control instancié pour joueur {Runner.LocalPlayer}: {controlObj.name}");
                if (HasInputAuthority)
                {
                    InitializeSkinNames();
                    // The RPC targets all peers, so each one stores "Base" with the full name list
                    // and shows that child.
                    RPC_SetSkin(defaultSkinNames[0], skinsParentName, defaultSkinNames);
                }
            }
            // Starts on every peer, with or without input authority.
            StartCoroutine(Initialize());
        }
        else
        {
            Debug.LogError($"[PlayerLobby] Object ou Runner null dans Spawned() pour {Runner.LocalPlayer}");
        }
    }

    private void InitializeSkinNames()
    {
        // Bounded by both lengths: five names into five slots fills all of them, and a longer list
        // would be cut at the array capacity.
        for (int i = 0; i < defaultSkinNames.Length && i < AllSkinNames.Length; i++)
        {
            AllSkinNames.Set(i, defaultSkinNames[i]);
        }
        Debug.Log($"[PlayerLobby] AllSkinNames initialisé pour {Runner.LocalPlayer}: {string.Join(", ", defaultSkinNames)}");
    }

    private IEnumerator Initialize()
    {
        // Runs to completion first, so playerController is set, or the timeout has passed, before
        // any scene-specific setup.
        yield return StartCoroutine(WaitForPlayerObject());

        if (SceneManager.GetActiveScene().name == "Lobby")
        {
            lobbyManager = FindFirstObjectByType<LobbyManager>();
            if (lobbyManager == null)
            {
                Debug.LogError("[PlayerLobby] LobbyManager non trouvé !");
            }
            // Only the owning client binds the dropdown, so its changes send RPC_SetSkin for this
            // client's own player.
            if (Object.HasInputAuthority)
            {
                skinSelectionUI = FindFirstObjectByType<SkinSelectionUI>();
                if (skinSelectionUI != null)
                {
                    skinSelectionUI.Initialize(this, defaultSkinNames);
                    Debug.Log($"[PlayerLobby] SkinSelectionUI initialisé pour {Runner.LocalPlayer}.");
                }
                else
                {
                    Debug.LogWarning("[PlayerLobby] SkinSelectionUI non trouvé dans la scène Lobby.");
                }
            }
            // Frees the cursor once at lobby start; FixedUpdateNetwork keeps forcing it back while
            // the scene stays "Lobby".
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Debug.Log($"[PlayerLobby] Souris activée au démarrage dans le lobby pour {Runner.LocalPlayer}.");
        }
        else if (SceneManager.GetActiveScene().name == "Build")
        {
            // Zeroes both velocities and turns gravity on for this object's body in the "Build"
            // scene, before the skin is applied.
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.useGravity = true;
                Debug.Log($"[PlayerLobby] Rigidbody réinitialisé pour {Runner.LocalPlayer}: Velocity: {rb.linearVelocity}, Angular Velocity: {rb.angularVelocity}, UseGravity: {rb.useGravity}");
            }
            // Rebuilds a plain list from the networked array, dropping empty slots, because
            // SetActiveSkin takes a List<string>.
            if (!string.IsNullOrEmpty(SelectedSkin))
            {
                List<string> allSkinNames = new List<string>();
                foreach (var ns in AllSkinNames)
                {
                    if (!string.IsNullOrEmpty(ns.ToString()))
                    {
                        allSkinNames.Add(ns.ToString());
                    }
                }
                SetActiveSkin(SelectedSkin, allSkinNames, skinsParentName);
                Debug.Log($"[PlayerLobby] Skin appliqué dans Build pour {Runner.LocalPlayer}: {SelectedSkin}");
            }
        }
    }

    private IEnumerator WaitForPlayerObject()
    {
        // Elapsed time adds Time.deltaTime once per frame, so the search gives up after about 20
        // seconds of frame time.
        float timeout = 20f;
        float elapsed = 0f;

        NetworkObject playerObject = null;

        while (playerObject == null && elapsed < timeout)
        {
            // Queries Runner.LocalPlayer, so this finds the local machine's player object even
            // when this PlayerLobby belongs to a remote player.
            playerObject = Runner.GetPlayerObject(Runner.LocalPlayer);
            if (playerObject != null)
            {
                Debug.Log($"[PlayerLobby] Objet réseau trouvé pour le joueur local {Runner.LocalPlayer}: {playerObject}");
                playerController = playerObject.GetComponent<PlayerController>();
                if (playerController != null)
                {
                    Debug.Log($"[PlayerLobby] PlayerController trouvé pour {Runner.LocalPlayer}");
                    break;
                }
                Debug.LogWarning($"[PlayerLobby] PlayerController non trouvé pour {Runner.LocalPlayer} !");
                // Ends the search as soon as an object exists, whether or not it carries a
                // PlayerController.
                break;
            }
            elapsed += Time.deltaTime;
            yield return null;
        }

        if (playerObject == null)
        {
            Debug.LogError($"[PlayerLobby] Timeout : Aucun objet réseau trouvé pour le joueur local {Runner.LocalPlayer} après {timeout} secondes !");
        }

        // On peers without input authority, the skin is read back from the networked SelectedSkin
        // and AllSkinNames rather than chosen here.
        if (!Object.HasInputAuthority)
        {
            Debug.Log($"[PlayerLobby] Joueur distant détecté : {Object.Id} pour {Runner.LocalPlayer}, SelectedSkin: {SelectedSkin}");
            if (!string.IsNullOrEmpty(SelectedSkin))
            {
                List<string> skinNames = new List<string>();
                foreach (var ns in AllSkinNames)
                {
                    if (!string.IsNullOrEmpty(ns.ToString()))
                    {
                        skinNames.Add(ns.ToString());
                    }
                }
                // With no non-empty names, SetActiveSkin would only warn, so the call is skipped
                // and a warning is logged here instead.
                if (skinNames.Count > 0)
                {
                    SetActiveSkin(SelectedSkin, skinNames, skinsParentName);
                    Debug.Log($"[PlayerLobby] Skin forcé pour joueur distant {Runner.LocalPlayer}: {SelectedSkin}");
                }
                else
                {
                    Debug.LogWarning($"[PlayerLobby] Impossible de forcer le skin pour joueur distant {Runner.LocalPlayer}: Liste des skins non disponible.");
                }
            }
        }
    }

    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
        // Object is checked first, so the HasInputAuthority test cannot touch a null reference.
        if (Object == null || !Object.HasInputAuthority)
        {
            Debug.LogWarning($"[PlayerLobby] OnInput ignoré pour joueur {Runner.LocalPlayer}: Object null ou pas d'InputAuthority.");
            return;
        }
        Debug.Log($"[PlayerLobby] OnInput appelé pour joueur {Runner.LocalPlayer}, Scene: {SceneManager.GetActiveScene().name}, HasInputAuthority: {Object.HasInputAuthority}");
        if (control == null)
        {
            Debug.LogWarning($"[PlayerLobby] Control est null pour joueur {Runner.LocalPlayer}, entrées ignorées.");
            return;
        }
        // Any exception is logged and input.Set is skipped, so no input is stored for this poll.
        try
        {
            var data = new NetworkInputData();
            Debug.Log($"[PlayerLobby] Collecte de moveUp pour joueur {Runner.LocalPlayer}...");
            data.moveUp = control.Key(Actions.MOVE_UP);
            Debug.Log($"[PlayerLobby] Collecte de moveLeft pour joueur {Runner.LocalPlayer}...");
            data.moveLeft = control.Key(Actions.MOVE_LEFT);
            Debug.Log($"[PlayerLobby] Collecte de moveDown pour joueur {Runner.LocalPlayer}...");
            data.moveDown = control.Key(Actions.MOVE_DOWN);
            Debug.Log($"[PlayerLobby] Collecte de moveRight pour joueur {Runner.LocalPlayer}...");
            data.moveRight = control.Key(Actions.MOVE_RIGHT);
            Debug.Log($"[PlayerLobby] Entrées collectées pour joueur {Runner.LocalPlayer}: moveUp={data.moveUp}, moveLeft={data.moveLeft}, moveDown={data.moveDown}, moveRight={data.moveRight}");
            input.Set(data);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[PlayerLobby] Erreur lors de la collecte des entrées pour joueur {Runner.LocalPlayer}: {e.Message}\nStackTrace: {e.StackTrace}");
        }
    }

    /// <summary>
    /// Undoes the setup from Spawned and Initialize, and nulls each reference so it is not reused.
    /// </summary>
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        if (control != null)
        {
            Debug.Log($"[PlayerLobby] Despawned pour joueur {Runner.LocalPlayer}, destruction de Control: {control.gameObject.name}");
            Destroy(control.gameObject);
            control = null;
        }
        // Mirrors the AddCallbacks call in Spawned, which only ran under input authority.
        if (Object.HasInputAuthority)
        {
            Runner.RemoveCallbacks(this);
            Debug.Log($"[PlayerLobby] Callbacks supprimés pour {Runner.LocalPlayer} lors du despawn.");
        }
        // Set only on the owning client in the "Lobby" scene; this destroys the scene's UI object,
        // not a copy.
        if (skinSelectionUI != null)
        {
            Destroy(skinSelectionUI.gameObject);
            skinSelectionUI = null;
        }
    }

    /// <summary>
    /// Runs every network tick, but writes the cursor state only when it differs from visible and
    /// unlocked.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        if (SceneManager.GetActiveScene().name == "Lobby")
        {
            if (Cursor.visible != true || Cursor.lockState != CursorLockMode.None)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                Debug.Log($"[PlayerLobby] Souris activée dans le lobby (FixedUpdate) pour {Runner.LocalPlayer}.");
            }
        }
    }

    /// <summary>
    /// Any client with a LobbyManager reference can trigger the launch RPC; the outcome depends on
    /// LobbyManager.RPC_LaunchGame.
    /// </summary>
    public void OnReadyButtonClicked()
    {
        if (Object != null && Runner != null && lobbyManager != null)
        {
            Debug.Log($"[PlayerLobby] Joueur ({Runner.LocalPlayer}) lance la partie !");
            lobbyManager.RPC_LaunchGame();
        }
        else
        {
            Debug.LogWarning($"[PlayerLobby] Object, Runner ou LobbyManager null lors du clic pour {Runner.LocalPlayer}.");
        }
    }

    public bool IsHost()
    {
        // Runner.IsServer is true on the host or server peer, and false on plain clients.
        return Runner != null && Runner.IsServer;
    }

    /// <summary>
    /// Works in two passes over the children of the named transform. First it hides every child
    /// whose name is in allSkinNames, then it shows the first child equal to selectedSkinName. For
    /// example, selecting "Red Panda" with children Base, Red Panda and Extra hides Base and Red
    /// Panda, leaves Extra untouched with a warning, then shows Red Panda.
    /// </summary>
    public void SetActiveSkin(string selectedSkinName, List<string> allSkinNames, string skinsParentName)
    {
        if (allSkinNames == null || allSkinNames.Count == 0)
        {
            Debug.LogWarning($"[PlayerLobby] Liste des noms de skins vide ou non définie pour {Runner.LocalPlayer} !");
            return;
        }

        Transform skinsParent = transform.Find(skinsParentName);
        if (skinsParent == null)
        {
            Debug.LogWarning($"[PlayerLobby] Sous-GameObject '{skinsParentName}' non trouvé dans la hiérarchie de {Runner.LocalPlayer} !");
            return;
        }

        Debug.Log($"[PlayerLobby] Recherche du skin '{selectedSkinName}' pour {Runner.LocalPlayer}. Skins disponibles : {string.Join(", ", allSkinNames)}");

        // Child names are collected only for the log line, which shows their hierarchy order.
        List<string> childNames = new List<string>();
        foreach (Transform child in skinsParent)
        {
            childNames.Add(child.name);
        }
        Debug.Log($"[PlayerLobby] Enfants sous '{skinsParentName}' pour {Runner.LocalPlayer} (ordre de la hiérarchie) : {string.Join(", ", childNames)}");

        foreach (Transform child in skinsParent)
        {
            // Children not in the list keep their current active state.
            if (allSkinNames.Contains(child.name))
            {
                child.gameObject.SetActive(false);
                Debug.Log($"[PlayerLobby] Skin '{child.name}' désactivé (étape 1) pour {Runner.LocalPlayer}.");
            }
            else
            {
                Debug.LogWarning($"[PlayerLobby] Skin '{child.name}' non trouvé dans allSkinNames ({string.Join(", ", allSkinNames)}) pour {Runner.LocalPlayer}.");
            }
        }

        bool skinFound = false;
        foreach (Transform child in skinsParent)
        {
            // The break stops at the first match. A selected name that is missing from
            // allSkinNames activates nothing and logs an error.
            if (allSkinNames.Contains(child.name) && child.name == selectedSkinName)
            {
                child.gameObject.SetActive(true);
                skinFound = true;
                Debug.Log($"[PlayerLobby] Skin '{child.name}' activé (étape 2) pour {Runner.LocalPlayer}.");
                break;
            }
        }

        if (!skinFound)
        {
            Debug.LogError($"[PlayerLobby] Skin '{selectedSkinName}' non trouvé dans la hiérarchie de '{skinsParentName}' pour {Runner.LocalPlayer}. Vérifiez le nom dans le prefab et defaultSkinNames.");
        }
    }

    /// <summary>
    /// Only the input-authority client can send this RPC. Reliable delivery runs it on every peer,
    /// including the sender, so each one updates its own visuals.
    /// </summary>
    [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.All, Channel = RpcChannel.Reliable)]
    public void RPC_SetSkin(string selectedSkinName, string skinsParentName, string[] skinNames)
    {
        Debug.Log($"[PlayerLobby] RPC_SetSkin appelé pour {Runner.LocalPlayer}, Skin: {selectedSkinName}, SkinNames: {string.Join(", ", skinNames)}");
        SelectedSkin = selectedSkinName;
        // Copies at most five names; a shorter array leaves the later slots holding their previous
        // values.
        for (int i = 0; i < AllSkinNames.Length && i < skinNames.Length; i++)
        {
            AllSkinNames.Set(i, skinNames[i]);
        }
        // The list is built from the array after the copy, so the names applied match what is
        // stored, minus empty slots.
        List<string> allSkinNames = new List<string>();
        foreach (var ns in AllSkinNames)
        {
            if (!string.IsNullOrEmpty(ns.ToString()))
            {
                allSkinNames.Add(ns.ToString());
            }
        }
        SetActiveSkin(selectedSkinName, allSkinNames, skinsParentName);
    }

    /// <summary>
    /// Reapplies the stored SelectedSkin from the networked array, skipping the call when no names
    /// are present.
    /// </summary>
    private void OnSkinChanged()
    {
        List<string> allSkinNames = new List<string>();
        foreach (var ns in AllSkinNames)
        {
            if (!string.IsNullOrEmpty(ns.ToString()))
            {
                allSkinNames.Add(ns.ToString());
            }
        }
        if (allSkinNames.Count > 0)
        {
            SetActiveSkin(SelectedSkin, allSkinNames, skinsParentName);
            Debug.Log($"[PlayerLobby] Skin mis à jour pour {Runner.LocalPlayer}: {SelectedSkin}");
        }
        else
        {
            Debug.LogWarning($"[PlayerLobby] Liste des skins non disponible pour mettre à jour le skin pour {Runner.LocalPlayer} !");
        }
    }

    /// <summary>
    /// These callbacks have empty bodies; besides OnInput, only OnUserSimulationMessage does any
    /// work, and it only logs.
    /// </summary>
    public void OnPlayerJoined(NetworkRunner runner, PlayerRef player) { }
    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player) { }
    public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { }
    public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) { }
    public void OnConnectedToServer(NetworkRunner runner) { }
    public void OnDisconnectedFromServer(NetworkRunner runner, Fusion.Sockets.NetDisconnectReason reason) { }
    public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
    public void OnConnectFailed(NetworkRunner runner, Fusion.Sockets.NetAddress remoteAddress, Fusion.Sockets.NetConnectFailedReason reason) { }
    public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message)
    {
        Debug.Log($"[PlayerLobby] Message de simulation reçu pour joueur {Runner.LocalPlayer}: {message}");
    }
    public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList) { }
    public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data) { }
    public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) { }
    public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, System.ArraySegment<byte> data) { }
    public void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, float progress) { }
    public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    public void OnSceneLoadDone(NetworkRunner runner) { }
    public void OnSceneLoadStart(NetworkRunner runner) { }
}
