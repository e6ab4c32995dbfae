using UnityEngine;

public class RaycastManager : MonoBehaviour
{
    public float rayDistance = 1.5f;
    public GameObject detectedObject;

    /// <summary>
    /// Keeps the nearest solid object in front of the player, ignoring the player's own colliders.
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
