/*
 * Once the object is at height zero or below, spawns a puddle at the nearest NavMesh point within
 * 15 units, placed at height 0.15, then destroys itself.
 */
using UnityEngine;
using UnityEngine.AI;

public class WineBottle : MonoBehaviour
{
    [SerializeField] private GameObject puddle;
    // Update is called once per frame
    void Update()
    {
        if (transform.position.y <= 0)
        {
            GameObject oil = Instantiate(puddle);
            NavMeshHit hit;
            NavMesh.SamplePosition(transform.position, out hit, 15, 1);
            oil.transform.position = new Vector3(hit.position.x, 0.15f, hit.position.z);
            Destroy(gameObject);
        }
    }
}
