using TMPro;
using UnityEngine;

/// <summary>
/// The ingredients, and Plate as one more kind of item a player handles.
/// </summary>
public enum IngredientType
{
    Steak, Salade, Tomate, Patate, Poisson, Plate
}
