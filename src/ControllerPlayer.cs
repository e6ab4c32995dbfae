/*
 * Maps game actions to keyboard keys and two joystick buttons, and answers whether an action is
 * held or was just pressed. Movement actions combine the mapped key with the Vertical or
 * Horizontal input axis past a 0.2 dead zone, while the other actions check the keyboard and
 * joystick maps. Awake builds both maps and keeps the object across scene loads, so scripts that
 * look it up by type still find it in later scenes. KeyDown turns a held stick into repeated
 * presses through one shared cooldown that Update counts down.
 */
using System.Collections.Generic;
using UnityEngine;

public enum Actions
{
    MOVE_UP,
    MOVE_DOWN,
    MOVE_LEFT,
    MOVE_RIGHT,
    INTERACT,
    CONFIRM,
}

public class Control : MonoBehaviour
{
    public Dictionary<Actions, KeyCode> keyboard;
    public Dictionary<Actions, KeyCode> joystick;
    /// <summary>
    /// Cooldown in seconds shared by all four stick directions: a counted stick push in any
    /// direction blocks stick pushes in every direction until it drops to zero or below. Keyboard
    /// presses ignore it.
    /// </summary>
    float timer = 0; //for not running in menu
    void Awake()
    {
        keyboard = new Dictionary<Actions, KeyCode>();
        joystick = new Dictionary<Actions, KeyCode>();
        keyboard.Add(Actions.MOVE_UP, KeyCode.W);
        keyboard.Add(Actions.MOVE_DOWN, KeyCode.S);
        keyboard.Add(Actions.MOVE_LEFT, KeyCode.A);
        keyboard.Add(Actions.MOVE_RIGHT, KeyCode.D);
        keyboard.Add(Actions.INTERACT, KeyCode.F);
        keyboard.Add(Actions.CONFIRM, KeyCode.E);
        joystick.Add(Actions.INTERACT, KeyCode.JoystickButton2);
        joystick.Add(Actions.CONFIRM, KeyCode.JoystickButton3);
        DontDestroyOnLoad(this.gameObject);
    }

    public bool Key(Actions _act)
    {
        switch (_act)
        {
            case Actions.MOVE_UP :
                return (Input.GetKey(keyboard[Actions.MOVE_UP]) || Input.GetAxis("Vertical") > 0.2);
            case Actions.MOVE_DOWN :
                return (Input.GetKey(keyboard[Actions.MOVE_DOWN]) || Input.GetAxis("Vertical") < -0.2);
            case Actions.MOVE_LEFT :
                return (Input.GetKey(keyboard[Actions.MOVE_LEFT]) || Input.GetAxis("Horizontal") < -0.2);
            case Actions.MOVE_RIGHT :
                return (Input.GetKey(keyboard[Actions.MOVE_RIGHT]) || Input.GetAxis("Horizontal") > 0.2);
            default :
                // Reached only by INTERACT and CONFIRM, the two actions present in both maps.
                return (Input.GetKey(keyboard[_act]) || Input.GetKey(joystick[_act]));
        }
    }

    public bool KeyDown(Actions _act)
    {
        switch (_act)
        {
            case Actions.MOVE_UP :
                {
                    // Example: stick held at 0.5 upward with timer at 0 returns true and sets
                    // timer to 0.5, then returns false each frame until Update brings timer back
                    // to 0 or below.
                    bool res = Input.GetKeyDown(keyboard[Actions.MOVE_UP]) || (Input.GetAxis("Vertical") > 0.2 && timer <= 0);
                    // Reset only when the direction counts, so a held stick repeats every 0.5 s.
                    if (res) timer = 0.5f;
                    return res;
                }
            case Actions.MOVE_DOWN :
                {
                    bool res = Input.GetKeyDown(keyboard[Actions.MOVE_DOWN]) || (Input.GetAxis("Vertical") < -0.2 && timer <= 0);
                    if (res) timer = 0.5f;
                    return res;
                }
            case Actions.MOVE_LEFT :
                {
                    bool res = Input.GetKeyDown(keyboard[Actions.MOVE_LEFT]) || (Input.GetAxis("Horizontal") < -0.2 && timer <= 0);
                    if (res) timer = 0.5f;
                    return res;
                }
            case Actions.MOVE_RIGHT :
                {
                    bool res = Input.GetKeyDown(keyboard[Actions.MOVE_RIGHT]) || (Input.GetAxis("Horizontal") > 0.2 && timer <= 0);
                    if (res) timer = 0.5f;
                    return res;
                }
            default :
                return (Input.GetKeyDown(keyboard[_act]) || Input.GetKeyDown(joystick[_act]));
        }
    }

    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }



}
