/*
 * Throws a ragdoll punch on each interact press, alternating arms. The clavicle, shoulder, elbow
 * and fist bodies of one side get forward impulses that grow along the arm.
 */
using UnityEngine;

public class PunchAct : MonoBehaviour
{
    [SerializeField]
    private Rigidbody clavL, clavR, shouldL, shouldR, elbL, elbR, fistL, fistR;
    private bool side = false;
    private Control input;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    private void Start()
    {
        input = FindAnyObjectByType<Control>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (input.KeyDown(Actions.INTERACT))
        {
            Punch();
        }
    }
    public void Punch()
    {
        if (side)
        {
            // Impulses of 5, 10, 20 and 30 mean the fist gets six times the clavicle's push.
            clavR.AddForce(transform.forward * 5f, ForceMode.Impulse);
            shouldR.AddForce(transform.forward * 10f, ForceMode.Impulse);
            elbR.AddForce(transform.forward * 20f, ForceMode.Impulse);
            fistR.AddForce(transform.forward * 30f, ForceMode.Impulse);
        }
        else
        {
            clavL.AddForce(transform.forward * 5f, ForceMode.Impulse);
            shouldL.AddForce(transform.forward * 10f, ForceMode.Impulse);
            elbL.AddForce(transform.forward * 20f, ForceMode.Impulse);
            fistL.AddForce(transform.forward * 30f, ForceMode.Impulse);
        }
        // The flag flips after each punch, so the first punch uses the left arm and the next uses
        // the right.
        side = !side;
    }
}
