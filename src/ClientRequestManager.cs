using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClientRequestManager : MonoBehaviour
{
    // Variables pour stocker les informations de l'order
    private string requestedDishName = "";  // Nom du plat demander

    // Plat demande
    [Header("Plat demandé")]
    public List<GameObject> possibleDishes;
    public GameObject requestedDishPrefab;
    bool lastDishWasCorrect = false;
    public bool hasBeenServed = false;

    // References a des objets
    [Header("Références")]
    public Transform dishSpawnPoint;
    public GameObject dishIconUI;
    public Image dishIconImage;

    GameObject currentDishInstance;

    CreatureController client;
    GameObject globalUIEntry;
    Slider globalSlider;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        client = GetComponent<CreatureController>();
    }

    // Update is called once per frame
    void Update()
    {
        // Update en continu le bar d'impatience si il y a une assiette
        if (!hasBeenServed && client != null && client.targetTable != null)
        {
            Table table = client.targetTable.GetComponent<Table>();
            if (table != null)
            {
                table.UpdatePatienceBar(client.currentPatience, client.patienceMaxTime);
            }
        }
    }

    public void GenerateDishRequest()
    {
        // With no dishes configured the client never places an order.
        if (possibleDishes.Count == 0) return;

        // 1) On regarde si la table du client a déjà un plat fixé
        Table tableScript = client?.targetTable?.GetComponent<Table>();

        Sprite chosenSprite;

        if (tableScript != null)
        {
            // Génère le plat uniquement pour la premier client de la table
            if (tableScript.chosenDishPrefab == null)
            {
                int idx = Random.Range(0, possibleDishes.Count);
                // On met à jour la Prefab choisi sur la table
                tableScript.chosenDishPrefab = possibleDishes[idx];
            }

            // On utilise ce Prefab comme Prefab choisi pour ce client aussi
            requestedDishPrefab = tableScript.chosenDishPrefab;
        }
        else
        {
            // Pas de Table trouvée : on choisit au hasard pour ce client
            int idx = Random.Range(0, possibleDishes.Count);
            requestedDishPrefab = possibleDishes[idx];
        }

        // On prépare le sprite pour l’UI (soit on reprend celui de la table, soit on le charge)
        requestedDishName = requestedDishPrefab.name.Replace("(Clone)", "");
        chosenSprite = Resources.Load<Sprite>("Sprites/Plats/" + requestedDishName);

        // 3) On affiche l’UI de commande + on enregistre dans l'OrderUIManager
        ShowDishRequestUI(chosenSprite);
        // ShowDishRequestUI registers this order too, so it is registered twice here.
        if (OrderUIManager.Instance != null)
        {
            OrderUIManager.Instance.RegisterOrder(this, requestedDishName, chosenSprite);
        }

        // 4) Log pour debug
        Debug.Log(gameObject.name + " demande : " + requestedDishName);
    }

    void ShowDishRequestUI(Sprite sprite)
    {
        if (client != null && client.targetTable != null)
        {
            Table tableScript = client.targetTable.GetComponent<Table>();
            if (tableScript != null)
            {
                tableScript.SetupOrderUI(sprite);
            }
        }

        if (OrderUIManager.Instance != null)
        {
            OrderUIManager.Instance.RegisterOrder(this, requestedDishName, sprite);
        }
    }

    void HideDishRequestUI()
    {
        if (client != null && client.targetTable != null)
        {
            Table tableScript = client.targetTable.GetComponent<Table>();
            if (tableScript != null)
            {
                tableScript.HideOrderUI();
            }
        }

        if (OrderUIManager.Instance != null)
        {
            OrderUIManager.Instance.UnregisterOrder(this, requestedDishName);
        }
    }

    public void TryServeDish(GameObject dish)
    {
        if (hasBeenServed || requestedDishPrefab == null || dish == null)
            return;

        string dishName = dish.name.Replace("(Clone)", "");
        // Correctness is decided by name, so any instance of the requested prefab counts.
        lastDishWasCorrect = (dishName == requestedDishName);

        Table tableScript = client?.targetTable?.GetComponent<Table>();

        if (tableScript != null)
        {
            tableScript.ServedSound();

            // One plate serves every waiting client at the table, each scoring separately.
            foreach (var clientScript in tableScript.clients)
            {
                if (clientScript == null) continue;
                ClientRequestManager manager = clientScript.GetComponent<ClientRequestManager>();
                if (manager == null || manager.HasBeenServed()) continue;

                manager.MarkAsServed(lastDishWasCorrect);
                clientScript.MarkAsServed(lastDishWasCorrect);
                // appeler FinishEating plus loin
                clientScript.Invoke("FinishEating", 10f);

                if (lastDishWasCorrect)
                {
                    // Critics score 300 or lose 100 and are left out of the good and bad plate
                    // counts; others score 100 or lose 10.
                    if (clientScript.isCritic == true) ServiceManager.Instance.AddPoints(300); else ServiceManager.Instance.AddPoints(100);
                    if (clientScript.isCritic == false)
                    {
                        ServiceManager.Instance.goodPlate++;
                        Debug.Log($"Bons plats servis : {ServiceManager.Instance.goodPlate}");
                    }
                    tableScript.GoodDish();
                }
                else
                {
                    if (clientScript.isCritic == true) ServiceManager.Instance.RemovePoints(100); else ServiceManager.Instance.RemovePoints(10);
                    if (clientScript.isCritic == false)
                    {
                        ServiceManager.Instance.badPlate++;
                        Debug.Log($"Mauvais plats servis : {ServiceManager.Instance.badPlate}");
                    }
                    // Every wrong serve also costs 15 seconds per client.
                    ServiceManager.Instance.RemoveTime(15f);
                    tableScript.BadDish();
                }

                // Visual dynamique
                if (clientScript.SpawnPositionPlat != null && dish != null)
                {
                    // Each client gets a frozen, ungrabbable copy of the plate at their seat for
                    // eating.
                    GameObject visual = Instantiate(dish, clientScript.SpawnPositionPlat.position, clientScript.SpawnPositionPlat.rotation);
                    visual.transform.SetParent(clientScript.SpawnPositionPlat);

                    Rigidbody rb = visual.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        rb.isKinematic = true;
                        rb.useGravity = false;
                    }

                    visual.tag = "Untagged";
                    Destroy(visual.GetComponent<FixedJoint>());

                    clientScript.visualPlateInstance = visual;
                }
            }
        }
        else MarkAsServed(lastDishWasCorrect);

        // Détacher de la main
        FixedJoint joint = dish.GetComponent<FixedJoint>();
        if (joint)
            Destroy(joint);

        // Placer le plat sur la table
        dish.transform.SetParent(null); // Le détacher de la main
        dish.transform.position = dishSpawnPoint.position;
        dish.transform.rotation = dishSpawnPoint.rotation;

        // Désactiver la physique (au cas où)
        Rigidbody rigid = dish.GetComponent<Rigidbody>();
        if (rigid)
            rigid.isKinematic = true;

        // Empêche un second grab
        dish.tag = "PlacedItem";

        // Sauvegarde pour le destroy plus tard
        currentDishInstance = dish;

        // planifie la destruction après 10s
        Invoke(nameof(ConsumeDish), 10f);
    }

    public void ForceServe(bool isCorrect)
    {
        if (hasBeenServed)
            return;

        // Marks the order as served without a plate and makes the client finish straight away.
        hasBeenServed = true;
        lastDishWasCorrect = isCorrect;

        // MAJ de l’UI
        HideDishRequestUI();
        if (client != null)
        {
            client.MarkAsServed(isCorrect);
            client.FinishEating();
        }
        if (OrderUIManager.Instance != null)
        {
            OrderUIManager.Instance.UnregisterOrder(this, requestedDishName);
        }


        Debug.Log(" Client a ete servi !");
    }

    void ConsumeDish()
    {
        // --- 1) Supprime le VRAI plat posé sur la table ---
        if (currentDishInstance != null)
        {
            Destroy(currentDishInstance);
            currentDishInstance = null;
        }

        // --- 2) Pour tous les AUTRES clients de la même table : lance leur départ ---
        Table tableScript = client?.targetTable?.GetComponent<Table>();
        if (tableScript != null)
        {
            foreach (var otherClientScript in tableScript.clients)
            {
                if (otherClientScript == null) continue;
                // On saute le client dont aucun plat n'a encore été servi
                if (otherClientScript.hasAte() == false)
                {
                    otherClientScript.GetComponent<CreatureController>().ForceLeaveSoon();
                }
            }
        }
        else
        {
            // Table inconnue : on appelle FinishEating sur nous-même
            if (client != null)
            {
                client.FinishEating();
            }
        }
    }

    public bool IsAvailable()
    {
        return !hasBeenServed;
    }

    public void CancelRequest()
    {
        if (dishIconUI != null)
            dishIconUI.SetActive(false);
        Debug.Log("Commande annuler (client parti).");
    }

    public bool HasBeenServed()
    {
        return hasBeenServed;
    }

    public void RegisterGlobalUI(Slider slider)
    {
        globalSlider = slider;
    }

    public string GetRequestedDishName()
    {
        return requestedDishName;
    }

    public void MarkAsServed(bool correctDish)
    {
        if (hasBeenServed)
            return; // Déjà servi, on ignore

        hasBeenServed = true;
        lastDishWasCorrect = correctDish;

        // On cache l’UI, met à jour sprite, etc...
        HideDishRequestUI();

        // Génère le nouveau visuel SUR la table
        if (client != null)
        {
            client.MarkAsServed(correctDish); // Laisse la table gérer le spawn du visuel
        }
    }
}
