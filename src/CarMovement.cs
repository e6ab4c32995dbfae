/*
 * Drives a car along X from start toward end at a set speed. Once it passes end, it jumps back to
 * start, waits a random time and takes a new colour from the CarColor in its children.
 */
using UnityEngine;

public class CarMovement : MonoBehaviour
{
    [SerializeField]
    private Transform start, end;
    [SerializeField]
    private float speed;
    private float timer;
    private CarColor carColor;
    private void Start()
    {
        carColor = GetComponentInChildren<CarColor>();
    }
    // Update is called once per frame
    private void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            return;
        }
        // Comparing the two X positions picks the direction, so end may lie on either side of
        // start, and the passing test is mirrored to match.
        if (start.position.x < end.position.x)
        {
            transform.Translate(speed * Time.deltaTime * transform.right);
            if (transform.position.x > end.position.x)
            {
                ResetCar();
            }
            return;
        }
        transform.Translate(speed * Time.deltaTime * -transform.right);
        if (transform.position.x < end.position.x)
        {
            ResetCar();
        }
    }
    private void ResetCar()
    {
        transform.position = start.position;
        // The float overload of Random.Range includes both ends, so the wait is 0 to 8 seconds;
        // Update counts it down before moving again.
        timer = Random.Range(0f, 8f);
        carColor.NewColor();
    }
}
