using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each frame, casts a 10-unit ray along world -X from rayOrigin. "Wall"-tagged objects it crosses
/// get the transparent material and get their own back once the ray no longer crosses them.
/// </summary>
public class WallTransparencyRayCast : MonoBehaviour
{
    public Transform rayOrigin;
    public Material transparentMaterial;
    private float rayDistance = 10f;
    
    // Dictionnaire pour mémoriser le matériel original du mur
    private Dictionary<GameObject, Material> originalMaterials = new Dictionary<GameObject, Material>();
    
    // Liste pour suivre les murs actuellement transparents
    private List<GameObject> currentlyTransparent = new List<GameObject>();

    void Update()
    {
        // Crée un Ray vers la gauche depuis l'origine
        Ray ray = new Ray(rayOrigin.position, Vector3.left);
        // RaycastAll returns every collider on the ray, not only the nearest, so several walls can
        // be faded at once.
        RaycastHit[] hits = Physics.RaycastAll(ray, rayDistance);
        
        HashSet<GameObject> currentHits = new HashSet<GameObject>();
        
        // Traite chaque élément touché
        foreach (RaycastHit hit in hits)
        {
            GameObject hitObj = hit.collider.gameObject;
            if (hitObj.CompareTag("Wall"))
            {
                currentHits.Add(hitObj);
                
                Renderer renderer = hitObj.GetComponent<Renderer>();
                // Walls without a Renderer count as hit but are never tracked.
                if (renderer != null)
                {
                    // Mémorise le matériel original s'il n'a pas déjà été stocké
                    if (!originalMaterials.ContainsKey(hitObj))
                    {
                        // Only the first material seen is kept, so a wall that stays hit is never
                        // overwritten with the transparent one.
                        originalMaterials[hitObj] = renderer.sharedMaterial;
                    }
                    // Si le mur n'est pas déjà transparent, applique le matériel transparent
                    if (!currentlyTransparent.Contains(hitObj))
                    {
                        renderer.material = transparentMaterial;
                        currentlyTransparent.Add(hitObj);
                    }
                }
            }
        }
        
        // Pour chaque mur actuellement transparent qui n'est plus touché,
        // restaure le matériel original
        for (int i = currentlyTransparent.Count - 1; i >= 0; i--)
        {
            GameObject obj = currentlyTransparent[i];
            if (!currentHits.Contains(obj))
            {
                Renderer renderer = obj.GetComponent<Renderer>();
                if (renderer != null && originalMaterials.ContainsKey(obj))
                {
                    renderer.material = originalMaterials[obj];
                }
                currentlyTransparent.RemoveAt(i);
                // The entry is dropped, so the wall's material is read afresh on its next hit.
                originalMaterials.Remove(obj);
            }
        }
        
        // (Optionnel) Visualisation du ray dans la Scene View
        Debug.DrawRay(ray.origin, ray.direction * rayDistance, Color.cyan);
    }
}
