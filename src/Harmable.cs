/*
 * Takes random damage off a hit-point pool and sets the parent PlayerController falling once the
 * pool drops below zero.
 */
using UnityEngine;

public class Harmable : MonoBehaviour
{
    public PlayerController pC;
    private void Start()
    {
        pC = GetComponentInParent<PlayerController>();
    }

    int HP = 100;
    public void GetHit(int min, int max)
    {
        // The integer Range overload never returns max, so GetHit(5, 10) removes 5 to 9.
        HP -= UnityEngine.Random.Range(min, max);
        // The check is strict, so HP landing exactly on 0 does not trigger a fall.
        if (HP < 0)
        {
            HP = 100;
            pC.IsInFall = true;
        }
    }
}
