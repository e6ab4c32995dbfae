/*
 * Writes a value to the patience slider, or does nothing when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrderUISlider : MonoBehaviour
{
    public Slider patienceSlider;

    public void SetSliderValue(float value)
    {
        if (patienceSlider != null)
        {
            patienceSlider.value = value;
        }
    }
}
