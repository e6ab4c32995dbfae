/*
 * Drops a water prefab near this point, first after 30 to 79 seconds and then every 20 to 49. Each
 * drop is snapped to the nearest NavMesh point within 15 units, at a fixed height of 0.16.
 */
using UnityEngine;
using UnityEngine.AI;

public class WaterLeak : MonoBehaviour
{
    [SerializeField]
    private GameObject waterPrefab;
    private float timer;
    private void Start()
    {
        timer = Random.Range(30, 80);
    }
    private void Update()
    {
        if (timer <= 0f)
        {
            GameObject go = Instantiate(waterPrefab);
            go.transform.position = transform.position;
            NavMeshHit hit;
            // The offset reaches 2 units either way on X but only forward on Z; area mask 1
            // samples only the first NavMesh area.
            NavMesh.SamplePosition(transform.position + new Vector3(Random.Range(-2f, 2f), 0, Random.Range(0f, 2f)), out hit, 15, 1);
            go.transform.position = new Vector3(hit.position.x, 0.16f, hit.position.z);
            timer = Random.Range(20, 50);
            return;
        }
        timer -= Time.deltaTime;
    }
}
