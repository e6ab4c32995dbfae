/*
 * Shows the ingredients gathered for a fusion in two ways: as 2D icons in a UI container and as 3D
 * copies with their physics removed in a separate visual container. Start builds three lookup
 * tables from the inspector lists, so the Add methods find nothing and return early if called
 * before Start has run. Unknown names or types are ignored without error. Icons are cleared by
 * walking the container's children, while 3D copies are tracked in their own list so each kind can
 * be cleared on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FusionUIManager : MonoBehaviour
{
    [Header("UI Affichage")]
    public Transform iconContainer;
    public GameObject ingredientIconPrefab;
    public Transform targetSprite;

    [Header("Sprites disponibles")]
    public List<Sprite> ingredientSprites;

    [Header("Visuel 3D")]
    public Transform visualContainer;
    public List<IngredientVisualMap> ingredientVisualMappings;

    public List<IngredientVisualOffset> visualOffsets;

    /// <summary>
    /// Keyed by the sprite asset's name, so a later sprite with the same name replaces an earlier
    /// one.
    /// </summary>
    private Dictionary<string, Sprite> spriteMap = new();
    private Dictionary<IngredientType, GameObject> typeToPrefab = new();
    private Dictionary<IngredientType, IngredientVisualOffset> offsetMap = new();
    private List<GameObject> currentVisuals = new();

    void Start()
    {
        foreach (var sprite in ingredientSprites)
        {
            spriteMap[sprite.name] = sprite;
        }

        foreach (var mapping in ingredientVisualMappings)
        {
            // The first mapping with a prefab wins for each type, and entries without a prefab are
            // skipped so a later entry can still supply one.
            if (mapping.prefab != null && !typeToPrefab.ContainsKey(mapping.type))
            {
                typeToPrefab[mapping.type] = mapping.prefab;
            }
        }

        foreach (var offsetEntry in visualOffsets)
        {
            // Unlike the prefab table, a repeated type here overwrites the earlier entry, so the
            // last offset listed counts.
            offsetMap[offsetEntry.type] = offsetEntry;
        }
    }


    public void AddIngredientIcon(string ingredientName)
    {
        if (!spriteMap.ContainsKey(ingredientName))
            return;

        // The icon prefab needs an Image component, or GetComponent returns null and the sprite
        // assignment throws.
        GameObject iconGO = Instantiate(ingredientIconPrefab, iconContainer);
        Image icon = iconGO.GetComponent<Image>();
        icon.sprite = spriteMap[ingredientName];
    }

    public void ClearAllIcons()
    {
        // Destroy takes effect at the end of the frame, so the loop still visits every child.
        foreach (Transform child in iconContainer)
        {
            Destroy(child.gameObject);
        }
    }

    public void AddIngredientVisual(IngredientType type)
    {
        if (!typeToPrefab.ContainsKey(type))
            return;

        // Instantiating under a parent keeps the prefab's own local pose, which the branch below
        // then overwrites.
        GameObject visual = Instantiate(typeToPrefab[type], visualContainer);

        // Appliquer le décalage personnalisé
        if (offsetMap.TryGetValue(type, out IngredientVisualOffset offset))
        {
            // The offset is local to visualContainer, and the rotation is given as Euler angles in
            // degrees.
            visual.transform.localPosition = offset.offset;
            visual.transform.localRotation = Quaternion.Euler(offset.rotation);
        }
        else
        {
            // Without a custom offset, the copy sits exactly at the container's origin whatever
            // the prefab's own transform was.
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
        }

        // Supprimer les composants physiques
        if (visual.TryGetComponent<Rigidbody>(out var rb)) Destroy(rb);
        if (visual.TryGetComponent<Collider>(out var col)) Destroy(col);
        // With its tag cleared, tag lookups no longer match the copy as the ingredient it was made
        // from.
        visual.tag = "Untagged";

        currentVisuals.Add(visual);
    }


    public void ClearIngredientVisuals()
    {
        foreach (var visual in currentVisuals)
        {
            // Unity's boolean check skips entries that were already destroyed elsewhere.
            if (visual) Destroy(visual);
        }
        currentVisuals.Clear();
    }
}
