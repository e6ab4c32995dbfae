/*
 * Moves a highlight image over an array of menu buttons, treating them as columns of height
 * entries, driven by the Control keyboard map, the stick axes and fixed confirm keys. Up and down
 * step the index by one, left and right by one column, and all results wrap around the array. The
 * stick repeats a move every 0.5 s while held and can move again at once after both axes return to
 * zero. The image is shown and placed on the selected button after any key press or stick
 * movement.
 */
using UnityEngine;
using UnityEngine.UI;

public class Selecter : MonoBehaviour
{
    private Control control;
    private int index = 0;
    private float timer = 0;
    [SerializeField] private Button[] buttons;
    [SerializeField] private int height;
    private RawImage image;
    void Start()
    {
        control = FindAnyObjectByType<Control>();
        image = GetComponent<RawImage>();
    }
    void Update()
    {   
        Input.GetAxis("Mouse X");
        if (Input.GetKeyDown(control.keyboard[Actions.MOVE_DOWN]))
        {
            index++;
        }
        if (Input.GetKeyDown(control.keyboard[Actions.MOVE_UP]))
        {
            index--;
        }
        if (Input.GetKeyDown(control.keyboard[Actions.MOVE_RIGHT]))
        {
            // Example with 7 buttons and height 3: index 5 becomes 8, walks back to 6 with c = 2
            // and stays 6; index 6 becomes 9, walks back three steps, and c = 3 resets it to 0.
            int c = 0;
            index += height;
            while (index >= buttons.Length)
            {
                c++;
                index--; 
            }
            if (c >= height)
            {
                index = 0;
            }
        }
        if (Input.GetKeyDown(control.keyboard[Actions.MOVE_LEFT]))
        {
            index -= height;
            if (index < 0)
            {
               // Example: 7 buttons, height 3, index 1 goes to -2 and then 5.
               index += buttons.Length;
            }
        }
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.E))
        {
            buttons[index].onClick.Invoke();
        }
        if (Input.GetAxis("Vertical") < 0 && timer <= 0f)
        {
            index++;
            timer = timer + 0.5f;
        }
        if (Input.GetAxis("Vertical") > 0 && timer <= 0f)
        {
            index--;
            timer = timer + 0.5f;
        }
        if (Input.GetAxis("Horizontal") > 0 && timer <= 0f)
        {
            int c = 0;
            timer += 0.5f;
            index += height;
            while (index >= buttons.Length)
            {
                c++;
                index--; 
            }
            if (c >= height)
            {
                index = 0;
            }
        }
        if (Input.GetAxis("Horizontal") < 0 && timer <= 0f)
        {
            timer += 0.5f;
            index -= height;
            if (index < 0)
            {
               index += buttons.Length;
            }
        }
        if (Input.GetKeyDown(KeyCode.JoystickButton1))
        {
            buttons[index].onClick.Invoke();
        }
        if (index >= buttons.Length)
        {
            index = 0;
        }
        else if (index < 0)
        {
            index = buttons.Length - 1;
        }
        if (Input.GetAxis("Horizontal") == 0 && Input.GetAxis("Vertical") == 0)
        {
            timer = 0;
        }
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        if (Input.anyKeyDown || Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)
        {
            image.enabled = true;
            this.transform.position = buttons[index].transform.position;
        }
    }
}
