using UnityEngine;

public class RaycastManager : MonoBehaviour
{
    public float rayDistance = 1.5f;
    public GameObject detectedObject;

    /// <summary>
    /// Garde l'objet solide le plus proche devant le joueur, en ignorant ses propres colliders.
    /// </summary>
    private void Update()
    {
        detectedObject = null;
        float nearest = float.MaxValue;
        foreach (RaycastHit hit in Physics.RaycastAll(new Ray(transform.position, transform.forward), rayDistance))
        {
            if (hit.collider.isTrigger || hit.collider.transform.IsChildOf(transform)) continue;
            if (hit.distance < nearest)
            {
                nearest = hit.distance;
                detectedObject = hit.collider.gameObject;
            }
        }
    }
}
