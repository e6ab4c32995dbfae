/*
 * Loads the scene named Menu; the Commands scene's Back button calls it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OptionsMenu : MonoBehaviour
{
    public void QuitToMenu()
    {
        SceneManager.LoadScene("Menu");
    }
}
