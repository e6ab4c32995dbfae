using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// Keeps one VFX instance, created on first start under spawnPoint. It is reused by toggling its
/// GameObject, never destroyed.
/// </summary>
[System.Serializable]
public class SimpleVFXHandler
{
    public VisualEffect vfxPrefab;
    public Transform spawnPoint;
    
    private VisualEffect activeInstance;

    public void StartVFX()
    {
    // With no prefab or spawn point, every start does nothing.
    if (vfxPrefab == null || spawnPoint == null)
        return;

        // Si l'instance n'existe pas, on la crée.
        if (activeInstance == null)
        {
            activeInstance = Object.Instantiate(vfxPrefab, spawnPoint.position, spawnPoint.rotation);
            activeInstance.transform.SetParent(spawnPoint);
        }
        else
        {
            // Si l'instance existe et est inactive, on la réactive.
            if (!activeInstance.gameObject.activeSelf)
            {
                // Reactivates only; unlike StartStunVFX, no Play call.
                activeInstance.gameObject.SetActive(true);
            }
        }
    }
    
    public void StartStunVFX()
    {
        if (vfxPrefab == null || spawnPoint == null)
            return;

        // Si pas d'instance, on crée.
        if (activeInstance == null)
        {
            activeInstance = Object.Instantiate(vfxPrefab, spawnPoint.position, spawnPoint.rotation);
            activeInstance.transform.SetParent(spawnPoint);
        }
        else
        {
            // Si déjà existant, on désactive puis on réactive pour forcer le reset du VFX
            activeInstance.gameObject.SetActive(false);
            activeInstance.gameObject.SetActive(true);
        }

        // Also runs for a freshly created instance.
        activeInstance.Play();
    }

    /// <summary>
    /// Does nothing when no instance exists yet.
    /// </summary>
    public void StopVFX()
    {
        // Au lieu de détruire, on simplement désactiver le GameObject
        if (activeInstance != null && activeInstance.gameObject.activeSelf)
        {
            activeInstance.gameObject.SetActive(false);
        }
    }
}
