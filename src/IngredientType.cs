using TMPro;
using UnityEngine;

public enum IngredientType
{
    /// <summary>
    /// Ingredient names stand as given; Plate is listed alongside them as one more handleable kind.
    /// </summary>
    Steak, Salade, Tomate, Patate, Poisson, Plate
}
