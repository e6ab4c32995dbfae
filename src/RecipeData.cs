using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Recipes: set of ingredients -> prefab of the finished dish, loaded from Resources/Plats.
/// Salade {Salade}, SaladeTomate {Salade, Tomate}, SteakFrite {Steak, Patate}, FishnChips {Poisson, Patate}.
/// </summary>
public static class RecipeData
{
    public static Dictionary<List<IngredientType>, GameObject> Recipes => new()
    {
        { new List<IngredientType> { IngredientType.Salade }, Resources.Load<GameObject>("Plats/Salade") },
        { new List<IngredientType> { IngredientType.Salade, IngredientType.Tomate }, Resources.Load<GameObject>("Plats/SaladeTomate") },
        { new List<IngredientType> { IngredientType.Steak, IngredientType.Patate }, Resources.Load<GameObject>("Plats/SteakFrite") },
        { new List<IngredientType> { IngredientType.Poisson, IngredientType.Patate }, Resources.Load<GameObject>("Plats/FishnChips") },
    };
}
