/*
 * Drives an options screen from the Control actions: index 0 to 2 select one of the first three
 * sliders, and index 3 selects an entry marked by this object's image. Up and down move the index
 * with wrap-around and recolour the slider handles; holding left or right moves the selected
 * slider by 0.01 per frame, and INTERACT at index 3 loads the Commands scene. Escape or joystick
 * button 3 calls QuitToMenu on a parent OptionsMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SelecterOptions : MonoBehaviour
{
    private int index = 0;
    [SerializeField] private Slider[] slider;
    private Control control;
    private RawImage image;
    void Start()
    {
        control = FindAnyObjectByType<Control>();
        image = GetComponent<RawImage>();
    }
    private void checkIndex()
    {
        if (index < 0)
        {
            index = 3;
        }
        else if (index > 3)
        {
            index = 0;
        }
        for (int i = 0; i < 3; i++)
        {
            if (i == index)
            {
                slider[i].handleRect.GetComponentInChildren<Image>().color = Color.grey;
            }
            else
            {
                slider[i].handleRect.GetComponentInChildren<Image>().color = Color.white;
            }
        }
        if (index == 3)
        {
            image.enabled = true;
        }
        else
        {
            image.enabled = false;
        }
    }
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton3))
        {
            GetComponentInParent<OptionsMenu>().QuitToMenu();
        }
        if (control.KeyDown(Actions.MOVE_DOWN))
        {
            index++;
            checkIndex();
        }
        if (control.KeyDown(Actions.MOVE_UP))
        {
            index--;
            checkIndex();
        }
        if(index == 3)
        {
            if(control.KeyDown(Actions.INTERACT))
            {
                SceneManager.LoadScene("Commands"); 
            }            
        }
        else
        {
            if (control.Key(Actions.MOVE_LEFT))
            {
                // The step is per frame, so the rate follows frame rate: at 60 fps the value moves
                // 0.6 per second.
                slider[index].value -= 0.01f;
            }
            if (control.Key(Actions.MOVE_RIGHT))
            {
                slider[index].value += 0.01f;
            }
        }
    }
}
