/*
 * Keeps a single menu background alive across scene loads and destroys any extra copy. It removes
 * itself once the active scene becomes anything but Options Menu or Commands.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuBackground : MonoBehaviour
{
    private void Start()
    {
        if (FindObjectsByType<MenuBackground>(FindObjectsSortMode.None).Length > 1)
        {
            Destroy(this.gameObject);
            return;
        }
        SceneManager.activeSceneChanged += Check;
        DontDestroyOnLoad(this.gameObject);
    }
    private void Check(Scene current, Scene next)
    {
        if (next.name != "Options Menu" && next.name != "Commands")
        {
            // Unsubscribing first keeps the static event from calling into a destroyed object.
            SceneManager.activeSceneChanged -= Check;
            Destroy(this.gameObject);
        }
    }
}
