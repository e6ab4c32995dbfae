using Fusion;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FMODUnity;
using TMPro;

public class PlateManager : NetworkBehaviour
{
    [Networked]
    public bool CanValidateRecipe { get; set; }
    public GameObject finalDishPrefab;
    private GameObject placedPlate;
    public List<IngredientType> currentIngredients = new List<IngredientType>();
    public Transform plateSpawnPosition;
    private Control input;
    private FusionUIManager FusionUI;
    public SimpleVFXHandler vfxPlateReady;
    [SerializeField]
    private StudioEventEmitter putPlate;
    [SerializeField]
    private StudioEventEmitter putIngredient;



    private void Start()
    {
        input = FindAnyObjectByType<Control>();
        FusionUI = GetComponent<FusionUIManager>();
        currentIngredients.Clear();
    }

    private void Update()
    {
        // F valide la recette complète posée sur le poste et lance l'effet du plat prêt.
        if (CanValidateRecipe && input.KeyDown(Actions.INTERACT))
        {
            vfxPlateReady.StartVFX();
            StartCoroutine(StopVFXAfterDelay(2f));
            RpcValidateRecipe(Object.Id, Runner.LocalPlayer);
        }
    }

    public void AddIngredient(IngredientsManager ingredient)
    {
        // Without a placed plate nothing is accepted, and the ingredient object stays in the
        // world.
        if (placedPlate == null) return;
        // Duplicates are refused, so the list holds each type at most once and the set comparison
        // in CheckRecipe is not thrown off by repeats.
        if (ingredient == null || currentIngredients.Contains(ingredient.ingredientType)) return;

        // Vérifier si l'ingrédient appartient à une recette existante
        List<IngredientType> tempIngredients = new List<IngredientType>(currentIngredients);
        tempIngredients.Add(ingredient.ingredientType);

        bool isValidIngredient = false;
        foreach (var recipe in RecipeData.Recipes.Keys)
        {
            // An ingredient is accepted while every ingredient so far belongs to at least one
            // recipe. Example: with a recipe {A, B, C}, adding A then B passes, but a D that no
            // recipe contains is refused.
            if (tempIngredients.All(i => recipe.Contains(i)))
            {
                isValidIngredient = true;
                break;
            }
        }

        if (!isValidIngredient) return; // Si l'ingrédient n'appartient à aucune recette, on ne l'ajoute pas

        // Ajouter l'ingrédient à la liste
        currentIngredients.Add(ingredient.ingredientType);

        // Détruire l'objet ingrédient s'il est networké
        if (HasStateAuthority)
        {
            NetworkObject ingredientNetObj = ingredient.GetComponent<NetworkObject>();
            if (ingredientNetObj != null)
            {
                Runner.Despawn(ingredientNetObj);
            }
        }

        // Mettre à jour l'UI pour TOUS les joueurs
        RpcUpdateIngredientUI(ingredient.ingredientType);
        if (putIngredient != null)
        {
            putIngredient.Play();
        }



        // The check runs before the list is sent out, so on the state authority CanValidateRecipe
        // reflects the new ingredient at once; each client then rechecks on its own copy inside
        // RpcSyncIngredients.
        CheckRecipe();

        // Synchroniser la liste des ingrédients avec tous les clients
        RpcSyncIngredients(currentIngredients.ToArray());
    }

    // RPC pour demander au State Authority d'ajouter un ingrédient
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RpcAddIngredient(NetworkId ingredientId, PlayerRef player)
    {
        NetworkObject ingredientNetObj = Runner.FindObject(ingredientId);
        if (ingredientNetObj == null) return;

        IngredientsManager ingredient = ingredientNetObj.GetComponent<IngredientsManager>();
        if (ingredient == null) return;

        // Le State Authority appelle AddIngredient
        AddIngredient(ingredient);
    }

    // RPC pour mettre à jour l'UI de TOUS les joueurs quand un ingrédient est ajouté
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcUpdateIngredientUI(IngredientType ingredientType)
    {
        if (FusionUI != null)
        {
            FusionUI.AddIngredientIcon(ingredientType.ToString());
            FusionUI.AddIngredientVisual(ingredientType);
        }
    }

    // RPC pour synchroniser la liste des ingrédients avec tous les clients
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncIngredients(IngredientType[] ingredients)
    {
        // The list is replaced as a whole rather than merged, so every peer ends up with exactly
        // the state authority's order and contents.
        currentIngredients.Clear();
        currentIngredients.AddRange(ingredients);
        CheckRecipe();
    }

    private void CheckRecipe()
    {
        foreach (var recipe in RecipeData.Recipes)
        {
            // The match is order-independent and needs the exact same set, so a partial set such
            // as {A, B} of {A, B, C} leaves CanValidateRecipe false.
            if (new HashSet<IngredientType>(recipe.Key).SetEquals(currentIngredients))
            {
                CanValidateRecipe = true;
                return;
            }
        }
        CanValidateRecipe = false;
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RpcValidateRecipe(NetworkId caisseId, PlayerRef player)
    {
        NetworkObject caisseNetObj = Runner.FindObject(caisseId);
        if (caisseNetObj == null) return;

        PlateManager netPlateManager = caisseNetObj.GetComponent<PlateManager>();
        if (netPlateManager == null) return;

        // The flag is read from the station named by caisseId, which may be a different
        // PlateManager from the one receiving this RPC.
        if (netPlateManager.CanValidateRecipe)
        {
            netPlateManager.ValidateRecipe(caisseNetObj.gameObject);
        }
    }

    public void ValidateRecipe(GameObject _parent)
    {
        // With no plate nothing is spawned and the flag is left as it was.
        if (placedPlate == null) return;

        foreach (var recipe in RecipeData.Recipes)
        {
            if (new HashSet<IngredientType>(recipe.Key).SetEquals(currentIngredients))
            {
                CreateDish(recipe.Value,_parent);

                // Réinitialiser l'UI pour TOUS les joueurs
                RpcClearUI();

                // Cleared after the dish is created so the same set cannot validate twice;
                // CreateDish has already emptied the list.
                CanValidateRecipe = false;
                return;
            }
        }
    }

    // RPC pour nettoyer l'UI de TOUS les joueurs
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcClearUI()
    {
        if (FusionUI != null)
        {
            FusionUI.ClearAllIcons();
            FusionUI.ClearIngredientVisuals();
        }
    }

    // RPC pour demander au State Authority de re-grab le plat finalisé
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RpcRequestRegrabPlate(NetworkId plateId, PlayerRef player)
    {
        // Any exception is logged and dropped, so a failed regrab leaves the plate where it is.
        try
        {
            if (!HasStateAuthority) return;

            // Vérifier que le Runner est valide AVANT tout
            if (Runner == null || !Runner.IsRunning) return;

            // Trouver le plat NetworkObject
            NetworkObject plateNetObj = Runner.FindObject(plateId);
            if (plateNetObj == null) return;

            // Récupérer l'IngredientsManager du plat
            IngredientsManager plateIngredientsManager = plateNetObj.GetComponent<IngredientsManager>();
            if (plateIngredientsManager == null) return;

            // Vérifier qu'il n'est pas déjà tenu par quelqu'un
            if (plateIngredientsManager.HeldByPlayer != PlayerRef.None) return;

            // Sauvegarder les infos AVANT de despawn
            IngredientType savedType = plateIngredientsManager.ingredientType;
            string savedTag = plateIngredientsManager.CurrentTag;
            
            // On utilise le GameObject du plat comme modèle pour le nouveau spawn
            GameObject platePrefab = plateNetObj.gameObject;
            if (platePrefab == null) return;
            
            // Vérifier que le modèle a bien un NetworkObject (sinon spawn impossible)
            if (platePrefab.GetComponent<NetworkObject>() == null) return;

            // Récupérer la position du joueur qui re-grab
            NetworkObject playerNetObj = Runner.GetPlayerObject(player);
            if (playerNetObj == null) return;
            
            Grab playerGrab = playerNetObj.GetComponent<Grab>();
            if (playerGrab == null) return;

            Vector3 spawnPosition;
            if (playerGrab.grabObjPos != null)
            {
                spawnPosition = playerGrab.grabObjPos.position;
            }
            else
            {
                // Falls back to one unit above the player when the grab point is not set.
                spawnPosition = playerNetObj.transform.position + Vector3.up; // Position par défaut
            }

            // Spawner un nouveau plat prêt à l'emploi
            NetworkObject newPlateNetObj = Runner.Spawn(platePrefab, spawnPosition, Quaternion.identity, player);
            
            if (newPlateNetObj == null) return;
            
            GameObject newPlateObj = newPlateNetObj.gameObject;

            // Configurer le nouveau plat
            IngredientsManager newPlateIngredientsManager = newPlateObj.GetComponent<IngredientsManager>();
            if (newPlateIngredientsManager == null)
            {
                newPlateIngredientsManager = newPlateObj.AddComponent<IngredientsManager>();
            }
            
            newPlateIngredientsManager.ingredientType = savedType;
            newPlateIngredientsManager.CurrentTag = savedTag;
            newPlateIngredientsManager.HeldByPlayer = player;
            newPlateIngredientsManager.NetworkedPosition = spawnPosition;
            newPlateIngredientsManager.NetworkedRotation = Quaternion.identity;

            // Configurer le tag
            newPlateObj.tag = savedTag;

            // Synchroniser avec tous les clients
            RpcSyncTag(newPlateNetObj.Id, savedTag);
            RpcSyncHeldByPlayer(newPlateNetObj.Id, player);
            RpcSyncPositionForAll(newPlateNetObj.Id, spawnPosition, Quaternion.identity);

            // Despawner l'ancien plat
            Runner.Despawn(plateNetObj);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void CreateDish(GameObject dishPrefab, GameObject _parent)
    {
        if (placedPlate == null) return; 
        // Lifts the dish 0.035 units above the plate so the two do not overlap.
        Vector3 offsetY = new Vector3(0,0.035f,0);
        // The position is read before the plate is despawned further down.
        Vector3 spawnPosition = placedPlate.transform.position + offsetY;

        if (dishPrefab == null) return;

        // Spawner le prefab du plat final
        NetworkObject dishNetObj = Runner.Spawn(dishPrefab, spawnPosition, Quaternion.identity);
        if (dishNetObj == null) 
        {
            return;
        }

        GameObject dish = dishNetObj.gameObject;
        Rigidbody rb = dish.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Kinematic with no gravity so the dish stays on the station instead of falling or
            // being pushed.
            rb.isKinematic = true;
            rb.useGravity = false;
        }
        

        // Parented to the station object passed in, which in RpcValidateRecipe is the station's
        // own GameObject.
        dish.transform.SetParent(_parent.transform);

        IngredientsManager ingredient = dish.GetComponent<IngredientsManager>();   
        if (ingredient == null)
        {
            ingredient = dish.AddComponent<IngredientsManager>();
        }
        // A finished dish is marked as a Plate with tag FinalPlate and no holder;
        // RpcRequestRegrabPlate copies these values onto the plate it spawns.
        ingredient.ingredientType = IngredientType.Plate;
        ingredient.CurrentTag = "FinalPlate";
        ingredient.HeldByPlayer = PlayerRef.None; // S'assurer que HeldByPlayer est réinitialisé
        dish.tag = "FinalPlate";
        
        // Synchroniser les propriétés avec tous les clients
        RpcSyncTag(dishNetObj.Id, "FinalPlate");
        RpcSyncHeldByPlayer(dishNetObj.Id, PlayerRef.None);
        
        // Synchroniser la position avec tous les clients (comme dans PlacePlateOnTable)
        RpcSyncPositionForAll(dishNetObj.Id, spawnPosition, Quaternion.identity);


        // Détruire le plat posé
        if (placedPlate != null)
        {
            NetworkObject plateNetObj = placedPlate.GetComponent<NetworkObject>();
            if (plateNetObj != null)
            {
                Runner.Despawn(plateNetObj);
            }
            else
            {
                Destroy(placedPlate);
            }
            // placedPlate is cleared so the next PlacePlateOnTable is accepted.
            placedPlate = null;
        }

        

        currentIngredients.Clear();
        // Synchroniser la liste vide avec tous les clients
        RpcSyncIngredients(new IngredientType[0]);
    }

    public void PlacePlateOnTable(GameObject plate)
    {
        // Only one plate at a time; a second plate is ignored and keeps its physics and parent.
        if (placedPlate == null)
        {
            Rigidbody rb = plate.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                rb.useGravity = false;
            }

            plate.tag = "PlacedItem";
            
            IngredientsManager ingredient = plate.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                // The networked fields are set before the transform so peers that read them get
                // the station position, not where the plate was dropped.
                ingredient.NetworkedPosition = plateSpawnPosition.position;
                ingredient.NetworkedRotation = Quaternion.identity;
                
                ingredient.CurrentTag = "PlacedItem";
                
                // S'assurer que HeldByPlayer est réinitialisé
                ingredient.HeldByPlayer = PlayerRef.None;
                
                // Forcer la synchronisation immédiate du tag
                RpcSyncTag(ingredient.Object.Id, "PlacedItem");
                
                // Synchroniser la position avec tous les clients
                RpcSyncPositionForAll(ingredient.Object.Id, plateSpawnPosition.position, Quaternion.identity);
            }

            plate.transform.position = plateSpawnPosition.position;
            plate.transform.rotation = Quaternion.identity;

            // Parented to the station so it moves with it.
            plate.transform.SetParent(this.transform);
            if (putPlate != null)
            {
                putPlate.Play();
            }


            placedPlate = plate;
        }
    }

    // RPC pour synchroniser la position d'un objet avec tous les clients
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncPositionForAll(NetworkId objectId, Vector3 position, Quaternion rotation)
    {
        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            // Désactiver la physique pour éviter les problèmes
            Rigidbody rb = netObj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                rb.useGravity = false;
            }

            NetworkTransform netTransform = netObj.GetComponent<NetworkTransform>();
            if (netTransform != null)
            {
                // The NetworkTransform is turned off so it does not move the object back to its
                // last synced position after this placement.
                netTransform.enabled = false;
            }

            netObj.transform.position = position;
            netObj.transform.rotation = rotation;

            // Synchroniser aussi le IngredientsManager
            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                // Kept in step with the transform so later reads of the networked fields give the
                // same pose on every peer.
                ingredient.NetworkedPosition = position;
                ingredient.NetworkedRotation = rotation;
            }
        }
    }

    // RPC pour synchroniser le tag d'un objet avec tous les clients
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncTag(NetworkId objectId, string newTag)
    {
        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            netObj.gameObject.tag = newTag;
            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.CurrentTag = newTag;
            }
        }
    }

    /// <summary>
    /// Stops the ready effect after the given number of seconds; nothing happens if the effect
    /// handler is not set.
    /// </summary>
    private IEnumerator StopVFXAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (vfxPlateReady != null)
        {
            vfxPlateReady.StopVFX();
        }
    }

    // RPC pour synchroniser HeldByPlayer avec tous les clients
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncHeldByPlayer(NetworkId objectId, PlayerRef heldByPlayer)
    {
        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.HeldByPlayer = heldByPlayer;
            }
        }
    }

}
