/*
 * Turns this object every frame to face the camera found at start.
 */
using UnityEngine;

public class CamFacer : MonoBehaviour
{
    private Camera cam;
    void Start()
    {
        cam = FindAnyObjectByType<Camera>();    
    }
    void Update()
    {
        transform.LookAt(cam.transform.position);
    }
}
