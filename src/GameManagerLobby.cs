/*
 * Runs the lobby screen as a single instance: it wires the ready button and a skin dropdown, then
 * finds the scene's PlayerLobby to forward clicks and skin choices to it. Start reads skin names
 * from the children of a named child of the player prefab, in hierarchy order, and fills the
 * dropdown with them, or with one placeholder entry when none are found. A coroutine polls for a
 * usable PlayerLobby and enables the ready button only for the host. Both handlers restart that
 * search when the PlayerLobby is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameManagerLobby : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own GameObject.
    /// </summary>
    public static GameManagerLobby Instance { get; private set; }

    public Button readyButton;
    public TMP_Dropdown skinDropdown;
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private string skinsParentName = "Skins";

    private PlayerLobby playerLobby;
    /// <summary>
    /// Dropdown option index equals the index here, which is why OnSkinDropdownChanged can look a
    /// name up by the value it receives.
    /// </summary>
    private List<string> skinNames;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroys the whole GameObject, so other components on it go as well.
            Destroy(gameObject);
            return;
        }
    }

    private void Start()
    {
        

        if (readyButton != null)
        {
            readyButton.onClick.AddListener(OnReadyButtonClicked);            
        }
        else
        {
            Debug.LogError("[GameManagerLobby] Bouton 'Prêt' non assigné dans l'Inspector !");
        }

        if (skinDropdown != null)
        {
            // Initialiser la liste des skins
            skinNames = new List<string>();
            if (playerPrefab != null)
            {
                // Transform.Find with a plain name matches a direct child; each child of that
                // object becomes one skin name.
                Transform skinsParent = playerPrefab.transform.Find(skinsParentName);
                if (skinsParent != null)
                {
                    foreach (Transform skinTransform in skinsParent)
                    {
                        skinNames.Add(skinTransform.name);
                    }
                }
                else
                {
                    Debug.LogWarning("[GameManagerLobby] Sous-GameObject '" + skinsParentName + "' non trouvé dans la hiérarchie du prefab playerPrefab !");
                }
            }
            skinDropdown.ClearOptions();
            if (skinNames != null && skinNames.Count > 0)
            {
                skinDropdown.AddOptions(skinNames);
            }
            else
            {
                Debug.LogWarning("[GameManagerLobby] Aucun skin trouvé dans la hiérarchie du sous-GameObject '" + skinsParentName + "' du prefab playerPrefab !");
                // The placeholder keeps the list non-empty so the dropdown has one option;
                // choosing it still sends that placeholder text as a skin name.
                skinNames = new List<string> { "Aucun skin" };
                skinDropdown.AddOptions(skinNames);
            }

            skinDropdown.onValueChanged.AddListener(OnSkinDropdownChanged);
            Debug.Log("[GameManagerLobby] Dropdown configuré pour gérer les skins du joueur local.");
        }
        else
        {
            Debug.LogError("[GameManagerLobby] Dropdown 'Skin' non assigné dans l'Inspector !");
        }

        StartCoroutine(InitializePlayerLobby());
    }

    /// <summary>
    /// Polls every 0.1 s after a 0.2 s wait. It takes the first PlayerLobby in the scene, with no
    /// check that it is the local one. The ready button is only set when Object and Runner are
    /// present, and polling goes on until they are.
    /// </summary>
    private System.Collections.IEnumerator InitializePlayerLobby()
    {
        yield return new WaitForSeconds(0.2f);

        while (playerLobby == null || playerLobby.Object == null || playerLobby.Runner == null)
        {
            playerLobby = FindFirstObjectByType<PlayerLobby>();
            if (playerLobby != null && playerLobby.Object != null && playerLobby.Runner != null)
            {
                Debug.Log($"[GameManagerLobby] PlayerLobby trouvé et assigné pour le joueur local : {playerLobby.Runner.LocalPlayer}, HasInputAuthority: {playerLobby.Object.HasInputAuthority}");
                // The host gets a clickable ready button and every other peer a disabled one.
                readyButton.interactable = playerLobby.IsHost();
                if (!playerLobby.IsHost())
                {
                    Debug.Log("[GameManagerLobby] Bouton 'Prêt' désactivé : ce joueur n'est pas l'hôte.");
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void OnReadyButtonClicked()
    {
        if (playerLobby != null && playerLobby.Object != null && playerLobby.Runner != null)
        {
            playerLobby.OnReadyButtonClicked();
            Debug.Log("[GameManagerLobby] Bouton Prêt cliqué avec succès.");
        }
        else
        {
            Debug.LogWarning("[GameManagerLobby] PlayerLobby non trouvé ou invalide. Réinitialisation...");
            // Each call starts another search alongside any still running; all of them end once
            // the field holds a PlayerLobby with Object and Runner set.
            StartCoroutine(InitializePlayerLobby());
        }
    }

    private void OnSkinDropdownChanged(int value)
    {
        if (playerLobby != null && playerLobby.Runner != null)
        {
            if (value >= 0 && value < skinNames.Count)
            {
                string selectedSkin = skinNames[value];
                Debug.Log($"[GameManagerLobby] Skin sélectionné : {selectedSkin} pour le joueur local : {playerLobby.Runner.LocalPlayer}");
                // Example: choosing option 2 sends skinNames[2] along with the parent name and an
                // array copy of the whole list.
                playerLobby.RPC_SetSkin(selectedSkin, skinsParentName, skinNames.ToArray());
            }
            else
            {
                Debug.LogWarning("[GameManagerLobby] Index de skin invalide !");
            }
        }
        else
        {
            Debug.LogWarning("[GameManagerLobby] PlayerLobby non trouvé lors du changement de dropdown des skins. Réinitialisation...");
            StartCoroutine(InitializePlayerLobby());
        }
    }

    public List<string> GetSkinNames()
    {
        return skinNames;
    }
    
}
