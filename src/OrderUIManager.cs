/*
 * Keeps one order ticket per table, grouping every client that targets the same table.
 * RegisterOrder creates the ticket for a table's first client and adds later clients to that
 * group. UnregisterOrder removes a client and destroys the ticket once its group is empty. Each
 * frame, Update drops unavailable clients, picks the ticket sprite from the lowest remaining
 * patience in the group, and refreshes the "xN" count. ClearAll destroys every ticket and empties
 * the map.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OrderUIManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; any later copy destroys its own GameObject.
    /// </summary>
    public static OrderUIManager Instance;

    [System.Serializable]
    public class GroupedOrder
    {
        public Table table;
        public string dishName;
        public GameObject uiInstance;
        public List<ClientRequestManager> clients = new List<ClientRequestManager>();
    }

    /// <summary>
    /// The group's dishName comes from the first client registered for that table, so later clients
    /// share it whatever dish they pass.
    /// </summary>
    private Dictionary<Table, GroupedOrder> groupedOrders = new();
    public Transform orderListContainer;
    public GameObject orderUIPrefab;
    public Dictionary<string, Sprite> customDishSprites = new Dictionary<string, Sprite>();
    public Font counterFont;

    void Awake()
    {
        if (Instance == null) {
            Instance = this;
        } else {
            Destroy(gameObject);
        }


        customDishSprites.Add("Salade", Resources.Load<Sprite>("Sprites/Plats/TicketSalade"));
        customDishSprites.Add("SteakFrite", Resources.Load<Sprite>("Sprites/Plats/TicketBeef"));
        customDishSprites.Add("FishnChips", Resources.Load<Sprite>("Sprites/Plats/TicketFnC"));
        customDishSprites.Add("SaladeTomate", Resources.Load<Sprite>("Sprites/Plats/TicketSalade_tomato"));
    }

    void Update()
    {
        foreach (var group in groupedOrders.Values)
        {
            // Nettoyer les clients invalides
            group.clients.RemoveAll(c => c == null || !c.IsAvailable());

            // An empty group falls back to a ratio of 1, the top band.
            float minPatience = group.clients.Count > 0
                ? group.clients.Min(c => c.GetComponent<CreatureController>().RemainingTimeRatio())
                : 1f;

            string suffix = "TV";
            // The ratio is scaled to 180 seconds, and the bounds are inclusive: 0.1 gives 18 and
            // "TR", 0.4 gives 72 and "TJ", and 0.6 gives 108 and keeps "TV".
            float time = minPatience * 180f;

            if (time <= 20f) suffix = "TR";
            else if (time <= 90f) suffix = "TJ";

            // The sprite is loaded every frame from the dish name and the band suffix. If no asset
            // matches, the ticket keeps its current sprite.
            Sprite sprite = Resources.Load<Sprite>($"Sprites/Plats/Ticket_{group.dishName}_{suffix}");

            // Application du sprite
            Image img = group.uiInstance.GetComponentInChildren<Image>();
            if (img != null && sprite != null)
            {
                img.sprite = sprite;
            }

            UpdateUICount(group);
        }
    }

    public void RegisterOrder(ClientRequestManager client, string dishName, Sprite icon)
    {
        // A client with no CreatureController, no target table or no Table component is ignored.
        Table table = client.GetComponent<CreatureController>()?.targetTable?.GetComponent<Table>();
        if (table == null) return;

        if (!groupedOrders.ContainsKey(table))
        {
            var group = new GroupedOrder
            {
                table = table,
                dishName = dishName,
                uiInstance = Instantiate(orderUIPrefab, orderListContainer),
                clients = new List<ClientRequestManager> { client }
            };
            groupedOrders[table] = group;
        }
        else
        {
            var group = groupedOrders[table];
            // Registering the same client twice leaves the count unchanged.
            if (!group.clients.Contains(client))
            {
                group.clients.Add(client);
            }
        }

        UpdateUICount(groupedOrders[table]);
    }

    public void UnregisterOrder(ClientRequestManager client, string dishName)
    {
        Table table = client.GetComponent<CreatureController>()?.targetTable?.GetComponent<Table>();
        if (table == null || !groupedOrders.ContainsKey(table)) return;

        var group = groupedOrders[table];
        group.clients.Remove(client);

        // Clients that became null or unavailable are also pruned here, so the count shown is
        // accurate.
        group.clients.RemoveAll(c => c == null || !c.IsAvailable());

        if (group.clients.Count == 0)
        {
            Destroy(group.uiInstance);
            groupedOrders.Remove(table);
        }
        else
        {
            UpdateUICount(group);
        }
    }

    private void UpdateUICount(GroupedOrder group)
    {
        // The count goes into the first Text in the ticket's hierarchy; for example, three clients
        // show "x3".
        Text countText = group.uiInstance.GetComponentInChildren<Text>();
        if (countText != null)
        {
            countText.text = $"x{group.clients.Count}";

            if (counterFont != null)
            {
                countText.font = counterFont;
            }
        }
    }

    public void ClearAll()
    {
        foreach (var group in groupedOrders.Values)
        {
            Destroy(group.uiInstance);
        }
        // The map is cleared only after the loop, because changing a dictionary while enumerating
        // it throws.
        groupedOrders.Clear();
    }

    /// <summary>
    /// Counts the distinct tables targeted by the clients, skipping those with no table.
    /// </summary>
    private int CountUniqueTables(List<ClientRequestManager> clients)
    {
        HashSet<Table> tables = new HashSet<Table>();
        foreach (var client in clients)
        {
            Table t = client.GetComponent<CreatureController>()?.targetTable?.GetComponent<Table>();
            if (t != null)
                tables.Add(t);
        }
        return tables.Count;
    }
}
