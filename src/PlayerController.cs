/*
 * Moves a networked body from each tick's input: it first runs down a fall in progress, then turns
 * the four direction flags into a horizontal velocity and a facing. While IsInFall or IsCutting is
 * set, input still arrives but movement is skipped and NetworkedForce is zeroed. The Rigidbody is
 * looked up in Spawned, so FixedUpdateNetwork depends on Spawned having run first.
 */
using Fusion;
using FMODUnity;
using UnityEngine;

public class PlayerController : NetworkBehaviour
{
    public float speed = 5f;
    public float fallDuration = 2f;
    public bool isHoldPlate;
    [SerializeField]
    private StudioEventEmitter fallSound;

    /// <summary>
    /// This tick's movement (direction * speed); Grab uses it to throw the held object.
    /// </summary>
    [Networked] public Vector3 NetworkedForce { get; set; }
    [Networked] public bool IsInFall { get; set; }
    [Networked] public bool IsCutting { get; set; }

    private Rigidbody rb;
    private float fallTimer;

    public override void Spawned()
    {
        rb = GetComponent<Rigidbody>();
    }

    public override void FixedUpdateNetwork()
    {
        // La chute se termine d'elle-même après fallDuration secondes.
        if (IsInFall)
        {
            // fallTimer is a plain field, not networked; it grows by one tick's length while
            // IsInFall holds, so with fallDuration 2 the fall ends on the first tick that brings
            // the total to 2 seconds, and the timer resets for the next fall.
            fallTimer += Runner.DeltaTime;
            if (fallTimer >= fallDuration)
            {
                IsInFall = false;
                fallTimer = 0f;
            }
        }

        // On a tick with no input, nothing below runs: the velocity and NetworkedForce keep their
        // last values.
        if (GetInput(out NetworkInputData data))
        {
            Vector3 direction = Vector3.zero;
            if (data.moveUp) direction.z += 1f;
            if (data.moveDown) direction.z -= 1f;
            if (data.moveLeft) direction.x -= 1f;
            if (data.moveRight) direction.x += 1f;

            // Pas de déplacement pendant une chute ou une découpe.
            if (IsInFall || IsCutting)
            {
                NetworkedForce = Vector3.zero;
                return;
            }

            // NetworkedForce uses the raw direction, so a diagonal has length speed·√2 (about 7.07
            // at speed 5), while the velocity below is normalized to exactly speed.
            NetworkedForce = direction * speed;
            Vector3 move = direction.normalized * speed;
            // The vertical velocity is kept so gravity and falls still act.
            rb.linearVelocity = new Vector3(move.x, rb.linearVelocity.y, move.z);
            // Turning only while a key is held keeps the last facing once input stops; a zero
            // vector gives LookRotation no direction.
            if (direction != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(direction);
            }
        }
    }

    public void FallSound()
    {
        if (fallSound != null)
        {
            fallSound.Play();
        }
    }
}
