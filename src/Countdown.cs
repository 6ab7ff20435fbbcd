/*
 * Counts down from countdownTime while showing the whole seconds left, then invokes OnComplete and
 * destroys its own object.
 */
using System;
using UnityEngine;

public class Countdown : MonoBehaviour
{
    public BriteviaText countdownText;
    public Action OnComplete;
    public float countdownTime = 3f;

    private int currentSeconds;
    private float timer;

    public void Awake()
    {
        timer = countdownTime;
        UpdateNumber();
    }

    public void OnGUI()
    {
        // Counts down by elapsed time only on the repaint event, since OnGUI can run several times per
        // frame.
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }
        timer -= Time.deltaTime;
        UpdateNumber();
        if (timer <= 0f)
        {
            OnComplete?.Invoke();
            Destroy(gameObject);
        }
    }

    private void UpdateNumber()
    {
        // Rounds up by truncating and adding one: 2.4 shows 3 and 0.2 shows 1. On the last frame,
        // -0.1 also shows 1, because the cast truncates toward zero.
        int seconds = (int)timer + 1;
        if (currentSeconds != seconds)
        {
            currentSeconds = seconds;
            MenuUtil.PopulateText(countdownText, currentSeconds.ToString());
        }
    }
}
