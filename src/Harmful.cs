/*
 * Makes an object a weapon. While it is not equipped, a player entering its trigger is offered it
 * through the Fist in that player's children. Once Equip has run, touching a player pushes that
 * player along reference.forward and calls GetHit with the min and max range.
 */
using UnityEngine;

public class Harmful : MonoBehaviour
{
    [SerializeField]
    private Transform reference;
    [SerializeField]
    private int min, max;
    [SerializeField]
    private bool equipped;
    private SphereCollider grabZone;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    private void Start()
    {
        grabZone = GetComponent<SphereCollider>();
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            if (equipped)
            {
                // reference is copied from the holder's Harmful in Equip, so the push follows the
                // holder's facing rather than the weapon's own.
                other.gameObject.GetComponent<Rigidbody>().AddForce(reference.forward * 10f, ForceMode.Impulse);
                other.gameObject.GetComponent<Harmable>().GetHit(min, max);
            }
            else
            {
                other.gameObject.GetComponentInChildren<Fist>().toGrab = this;
            }
        }     
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            if (!equipped)
            {
                // Leaving the trigger withdraws the offer, but only for a weapon that is not held.
                other.gameObject.GetComponentInChildren<Fist>().toGrab = null;
            }
        }        
    }
    public void Equip(Harmful _ref)
    {
        // grabZone is this object's SphereCollider; turning it off while held keeps the weapon
        // from being offered again.
        grabZone.enabled = false;
        equipped = true;
        reference = _ref.reference;
    }
    public void Unequip(bool _destroyed)
    {
        if (_destroyed)
        {
            // A destroyed weapon is removed outright, so its grab zone and reference are left
            // unchanged.
            Destroy(gameObject);
        }
        else
        {
            grabZone.enabled = true;
            equipped = false;
            reference = null;
        }
    }
}
