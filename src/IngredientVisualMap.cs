/*
 * Serializable pairs tie an ingredient type to a prefab, or to a position offset and rotation.
 */
using UnityEngine;

[System.Serializable]
public class IngredientVisualMap
{
    public IngredientType type;
    public GameObject prefab;
}

[System.Serializable]
public class IngredientVisualOffset
{
    public IngredientType type;
    public Vector3 offset;
    public Vector3 rotation;
}
