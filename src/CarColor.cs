/*
 * Gives the car's mesh a random colour from three channels, each 0, 0.5 or 1, and redraws until
 * one channel is 1 or all are 0. The channels go to the material's _Red, _Green and _Blue floats.
 */
using UnityEngine;

public class CarColor : MonoBehaviour
{
    private float red, green, blue;
    private MeshRenderer rend;
    private void Start()
    {
        rend = GetComponent<MeshRenderer>();
        NewColor();
    }
    public void NewColor()
    {
        do
        {
            red = Random.Range(0, 3) / 2f;
            green = Random.Range(0, 3) / 2f;
            blue = Random.Range(0, 3) / 2f;
        }
        while (!IsOk());
        rend.material.SetFloat("_Red", red);
        rend.material.SetFloat("_Green", green);
        rend.material.SetFloat("_Blue", blue);
    }
    private bool IsOk()
    {
        // Rejects a draw such as (0.5, 0, 0.5) but accepts (0.5, 1, 0) and (0, 0, 0).
        if (red < 1f && green < 1f && blue < 1f && red + green + blue > 0)
        {
            return false;
        }
        return true;
    }
}
