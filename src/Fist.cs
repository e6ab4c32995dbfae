using UnityEngine;

public class Fist : MonoBehaviour
{
    private Harmful equippedWeapon;
    private Harmful fist;
    private Control input;
    public Harmful toGrab;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    private void Start()
    {
        input = FindAnyObjectByType<Control>();
        fist = GetComponent<Harmful>();
        // The bare fist counts as the equipped weapon until another is taken.
        equippedWeapon = fist;
    }

    private void Update()
    {
        // CONFIRM takes the weapon in reach, and drops the held one.
        if (input.KeyDown(Actions.CONFIRM))
        {
            if (equippedWeapon != fist) DropWeapon();
            else if (toGrab != null) GrabWeapon();
        }
    }

    private void GrabWeapon()
    {
        // Disables the current weapon while a new one is held and re-enables it on drop.
        equippedWeapon.enabled = false;
        equippedWeapon = toGrab;
        toGrab.Equip(fist);
        toGrab.transform.SetParent(transform);
        toGrab.transform.localPosition = Vector3.zero;
        toGrab = null;
    }

    private void DropWeapon()
    {
        equippedWeapon.Unequip(false);
        equippedWeapon.transform.SetParent(null);
        equippedWeapon = fist;
        equippedWeapon.enabled = true;
    }
}
