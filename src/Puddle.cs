/*
 * Grows a puddle from zero to its authored scale with a random spin, and shrinks and destroys it
 * once a mop touches it or Clean is called. It also throws down bodies that move through it fast
 * enough.
 */
using UnityEngine;

public class Puddle : MonoBehaviour
{
    private bool cleaned = false;
    private float finalScale;
    private void Start()
    {
        // The authored X scale is kept as the target size for every axis before the puddle is
        // zeroed.
        finalScale = transform.localScale.x;
        transform.localScale = Vector3.zero;
        transform.rotation = Quaternion.Euler(90f, 0f, Random.Range(0, 360));
    }
    private void Update()
    {
        if (transform.localScale.x < finalScale && !cleaned)
        {
            // Adding finalScale per second reaches full size in about one second, whatever the
            // authored size.
            transform.localScale += Vector3.one * finalScale * Time.deltaTime;
        }
        else
        {
            if (!cleaned)
            {
                transform.localScale = Vector3.one * finalScale;
            }
            else
            {
                if (transform.localScale.x > 0)
                {
                    // Shrinking runs at the same rate, so a cleaned puddle takes about a second to
                    // vanish.
                    transform.localScale -= Vector3.one * finalScale * Time.deltaTime;
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }
    public void Detected()
    {
        GetComponent<Animator>().SetTrigger("Detected");
    }
    public void Clean()
    {
        cleaned = true;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Mop"))
        {
            cleaned = true;
        }
        else if (other.attachedRigidbody != null)
        {
            PlayerController player = other.GetComponentInParent<PlayerController>();
            // Only bodies moving at 2.5 units per second or faster are pushed forward and up. A
            // PlayerController found on a parent is also set falling and plays its fall sound.
            if (other.attachedRigidbody.linearVelocity.magnitude >= 2.5f)
            {
                other.attachedRigidbody.AddForce(5000f * other.transform.forward + 11000f * other.transform.up);
                if (player != null)
                {
                    player.IsInFall = true;
                    player.FallSound();
                }
            }
        }
    }
}
