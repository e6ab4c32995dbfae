/*
 * Destroys its GameObject once more than ten seconds of frame time pass.
 */
using UnityEngine;

public class TheFinalCountdown : MonoBehaviour
{
    private float timer = 0;
    void Update()
    {
        timer += Time.deltaTime;
        if (timer > 10)
        {
            Destroy(gameObject);
        }
    }
}
