using UnityEngine;

/// <summary>
/// Customer seated at a table: orders a dish, loses patience until served, then leaves.
/// </summary>
public class CreatureController : MonoBehaviour
{
    public Transform targetTable;
    public bool isCritic;
    public Transform SpawnPositionPlat;
    public GameObject visualPlateInstance;
    public float patienceMaxTime = 180f;
    public float currentPatience;

    private bool requested;
    private bool served;
    private bool ate;

    private void Start()
    {
        currentPatience = patienceMaxTime;
        Table table = targetTable != null ? targetTable.GetComponent<Table>() : null;
        if (table != null)
        {
            table.clients.Add(this);
        }
    }

    private void Update()
    {
        // La commande attend la première frame pour que ClientRequestManager.Start ait trouvé ce client.
        if (!requested)
        {
            requested = true;
            GetComponent<ClientRequestManager>().GenerateDishRequest();
        }
        if (served) return;

        currentPatience -= Time.deltaTime;
        if (currentPatience <= 0f)
        {
            currentPatience = 0f;
            LeaveUnserved();
        }
    }

    public float RemainingTimeRatio()
    {
        return currentPatience / patienceMaxTime;
    }

    public void MarkAsServed(bool correct)
    {
        served = true;
        ate = true;
    }

    public bool hasAte()
    {
        return ate;
    }

    public void FinishEating()
    {
        if (visualPlateInstance != null)
        {
            Destroy(visualPlateInstance);
        }
        Table table = targetTable != null ? targetTable.GetComponent<Table>() : null;
        if (table != null)
        {
            table.clients.Remove(this);
        }
        Destroy(gameObject);
    }

    public void ForceLeaveSoon()
    {
        Invoke(nameof(LeaveUnserved), 3f);
    }

    private void LeaveUnserved()
    {
        // ForceServe retire la commande puis appelle MarkAsServed et FinishEating sur ce client.
        GetComponent<ClientRequestManager>().ForceServe(false);
    }
}
