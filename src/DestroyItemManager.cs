/*
 * Destroys its object once it has stayed at or below heightTarget for destroyDelay seconds in a
 * row. Rising above the height resets the count, so an item that dips briefly and comes back up
 * survives.
 */
using UnityEngine;

public class DestroyItemManager : MonoBehaviour
{
    public float destroyDelay = 10f;
    public float heightTarget;

    bool isUnderHeight = false;
    float timer = 0f;

    void Update()
    {
        if (transform.position.y <= heightTarget)
        {
            if (!isUnderHeight)
            {
                isUnderHeight = true;
            }

            timer += Time.deltaTime;

            if (timer >= destroyDelay)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            if (isUnderHeight)
            {
                isUnderHeight = false;
                timer = 0f;
            }
        }
    }
}
