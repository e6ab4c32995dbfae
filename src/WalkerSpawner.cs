using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Spawns a walker at this position at random intervals and sends its NavMeshAgent to a randomly
/// chosen destination.
/// </summary>
public class WalkerSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject walker;
    [SerializeField]
    private Transform[] destination;
    private float timer = 0f;

    private void Update()
    {
        if (timer <= 0f)
        {
            // The integer overload gives whole seconds from 2 to 9. The timer starts at zero, so
            // the first walker appears on the first frame.
            timer = Random.Range(2, 10);
            GameObject go = Instantiate(walker, transform.position, Quaternion.identity);
            go.GetComponent<NavMeshAgent>().SetDestination(destination[Random.Range(0, destination.Length)].position);
        }
        timer -= Time.deltaTime;
    }
}
