using UnityEngine;

/// <summary>
/// Time left in the service, score, and count of right and wrong dishes.
/// </summary>
public class ServiceManager : MonoBehaviour
{
    public static ServiceManager Instance;

    public float totalTime = 300f;
    public int points;
    public int goodPlate, badPlate;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        totalTime = Mathf.Max(0f, totalTime - Time.deltaTime);
    }

    public void AddPoints(int p)
    {
        points += p;
    }

    public void RemovePoints(int p)
    {
        points -= p;
    }

    public void RemoveTime(float t)
    {
        totalTime = Mathf.Max(0f, totalTime - t);
    }
}
