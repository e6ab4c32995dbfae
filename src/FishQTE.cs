/*
 * Runs a timing mini-game. The bar grows in, and its slider bounces between 0 and 100. Pressing
 * interact while the value is inside a random zone of width difficulty fires winEvent. Any press
 * ends play, and then the bar shrinks and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using UnityEngine.Events;

public class FishQTE : MonoBehaviour
{
    public UnityEvent winEvent;
    [SerializeField]
    private Slider slider;
    [SerializeField]
    private Image zone;
    public int difficulty;
    public int speed;

    private bool forward = true;
    private bool inPlay = true;
    private Control input;

    private int min, max;
    private void Start()
    {
        transform.localScale = new Vector3(0f, 1f, 1f);
        // The zone is 7 pixels wide per point of difficulty, which matches the 700-pixel span from
        // -345 to 355 over slider values 0 to 100.
        zone.rectTransform.sizeDelta = new Vector3(7 * difficulty, 25f, 1f);
        // The integer upper bound is exclusive, so min runs from 0 to 100 minus difficulty and max
        // never passes 100; difficulty 20 gives min in 0..80.
        min = UnityEngine.Random.Range(0, 101 - difficulty);
        max = min + difficulty;
        // Maps min linearly: 0 becomes -345, 50 becomes 5, and 100 becomes 355.
        float posX = math.remap(0, 100, -345, 355, min);
        zone.rectTransform.localPosition = new Vector3(posX, 0f, 0f);
        slider = GetComponent<Slider>();
        input = FindAnyObjectByType<Control>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (inPlay)
        {
            if (transform.localScale.x < 1f)
            {
                transform.localScale += new Vector3(1 * Time.deltaTime, 0f, 0f);
                if (transform.localScale.x >= 1f)
                {
                    transform.localScale = Vector3.one;
                }
            }
            if (forward)
            {
                // speed is added once per frame, not scaled by deltaTime, so the sweep rate
                // follows the frame rate.
                slider.value += speed;
                if (slider.value >= 100)
                {
                    slider.value = 100;
                    forward = false;
                }
            }
            else
            {
                slider.value -= speed;
                if (slider.value <= 0)
                {
                    slider.value = 0;
                    forward = true;
                }
            }
            if (input.KeyDown(Actions.INTERACT))
            {
                // Both bounds are exclusive, so a value exactly at min or max does not win.
                if (slider.value > min && slider.value < max)
                {
                    winEvent.Invoke();
                }
                // A miss also ends play, so each bar gives one try.
                inPlay = false;
            }
        }
        else
        {
            if (transform.localScale.x > 0f)
            {
                transform.localScale -= new Vector3(1 * Time.deltaTime, 0f, 0f);
                if (transform.localScale.x < 0f)
                {
                    transform.localScale = Vector3.zero;
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
