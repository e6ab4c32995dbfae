/*
 * Shows the average frame rate over windows of about three seconds, counting frames and elapsed
 * time each frame before updating the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    public Text FPSText;
    private float pollingTime = 3f;
    private float time;
    private int frameCount;

    void Update()
    {
        time += Time.deltaTime;
        frameCount++;
        if (time > pollingTime)
        {
            int frameRate = Mathf.RoundToInt(frameCount / (time));
            FPSText.text = frameRate + " FPS ";

            // Subtracting keeps the overshoot past 3 s in the next window.
            time -= pollingTime;
            frameCount = 0;
        }
    }


}
