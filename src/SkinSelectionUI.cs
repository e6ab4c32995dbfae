/*
 * Fills a TextMesh Pro dropdown with skin names supplied by PlayerLobby, and sends the chosen name
 * to that player through RPC_SetSkin whenever the selection changes. Choices have no effect until
 * Initialize has run with an assigned dropdown.
 */
using UnityEngine;
using TMPro;
using System.Linq;

public class SkinSelectionUI : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown skinDropdown;
    private PlayerLobby playerLobby;

    public void Initialize(PlayerLobby lobby, string[] skinNames)
    {
        playerLobby = lobby;

        // Vérifier que le Dropdown est assigné
        if (skinDropdown == null)
        {
            Debug.LogWarning("[SkinSelectionUI] TMP_Dropdown non assigné dans l'Inspector !");
            // Returns before adding options or a listener, so no selection is ever sent, although
            // playerLobby is already stored.
            return;
        }

        // Ajouter les options au TMP_Dropdown
        skinDropdown.ClearOptions();
        // Option indices follow skinNames order, so the listener maps index back with
        // skinNames[index]; with the default list, index 1 is "Red Panda".
        var options = skinNames.Select(name => new TMP_Dropdown.OptionData(name)).ToList();
        skinDropdown.AddOptions(options);

        Debug.Log($"[SkinSelectionUI] TMP_Dropdown initialisé avec {skinNames.Length} skins : {string.Join(", ", skinNames)}");

        // Ajouter un écouteur pour le changement de valeur
        skinDropdown.onValueChanged.AddListener(index => SelectSkin(skinNames[index]));
    }

    private void SelectSkin(string skinName)
    {
        if (playerLobby != null)
        {
            Debug.Log($"[SkinSelectionUI] Skin sélectionné : {skinName} pour joueur {playerLobby.Runner.LocalPlayer}");
            // Sends all five slots, including empty ones; the receiver drops the empty names when
            // it rebuilds its list.
            string[] allSkins = playerLobby.AllSkinNames.Select(ns => ns.ToString()).ToArray();
            playerLobby.RPC_SetSkin(skinName, playerLobby.skinsParentName, allSkins);
        }
        else
        {
            Debug.LogWarning("[SkinSelectionUI] PlayerLobby null, impossible de sélectionner le skin.");
        }
    }

    private void OnDestroy()
    {
        // Supprimer l'écouteur pour éviter les fuites de mémoire
        if (skinDropdown != null)
        {
            skinDropdown.onValueChanged.RemoveAllListeners();
        }
    }
}
