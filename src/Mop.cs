/*
 * Returns the mop to its start position and upright rotation when it falls below y = -10 or has
 * stayed nearly still for 30 seconds. Use frees all rotation; Release stands it upright and allows
 * only Y rotation.
 */
using UnityEngine;

public class Mop : MonoBehaviour
{
    private Rigidbody rb;
    private Vector3 origin;
    private float timer = 0f;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        origin = transform.position;
    }

    // Update is called once per frame
    private void Update()
    {
        if (transform.position.y <= -10f)
        {
            rb.linearVelocity = Vector3.zero;
            transform.position = origin;
            transform.rotation = Quaternion.identity;
        }
        // The idle count grows only while speed is at most 0.1 and resets on any faster move, so a
        // mop left lying returns to origin after 30 seconds.
        if (rb.linearVelocity.magnitude <= 0.1f)
        {
            timer += Time.deltaTime;
        }
        else
        {
            timer = 0f;
        }
        if (timer >= 30f)
        {
            timer = 0f;
            rb.linearVelocity = Vector3.zero;
            transform.position = origin;
            transform.rotation = Quaternion.identity;
        }
    }
    public void Use()
    {
        rb.constraints = RigidbodyConstraints.None;
    }
    public void Release()
    {
        transform.rotation = Quaternion.identity;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
    }
}
