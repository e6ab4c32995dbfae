/*
 * Each frame, places this object at the FMOD StudioListener's position clamped per axis into the
 * box between min and max. If no listener is known, it searches again and skips that frame.
 */
using UnityEngine;

public class MoveLimit : MonoBehaviour
{
    private Transform target;
    [SerializeField] private Vector3 min;
    [SerializeField] private Vector3 max;

    void Start()
    {
        target = FindAnyObjectByType<FMODUnity.StudioListener>().transform;
    }

    void Update()
    {   
        if(target == null)
        {
            target = FindAnyObjectByType<FMODUnity.StudioListener>()?.transform;
            return;
        }
        transform.position = target.position;
        // Example: target at (12, 0, -3) with min (-5, 0, -5) and max (5, 2, 5) ends at (5, 0,
        // -3).
        Vector3 newPos = transform.position;
        if (transform.position.x > max.x)
        {
            newPos.x = max.x;
        }
        else if(transform.position.x < min.x)
        {
            newPos.x = min.x;
        }
        if (transform.position.y > max.y)
        {
            newPos.y = max.y;
        }
        else if(transform.position.y < min.y)
        {
            newPos.y = min.y;
        }
        if (transform.position.z > max.z)
        {
            newPos.z = max.z;
        }
        else if(transform.position.z < min.z)
        {
            newPos.z = min.z;
        }
        transform.position = newPos;
    }
}
