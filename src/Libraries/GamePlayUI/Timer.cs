/*
 * A countdown shown on a slider, with its whole seconds in a text field. StartTimer sets the range
 * and shows the timer, and Update lowers the value by the frame time. When the value reaches zero,
 * the timer hides and raises onTimeIsUp.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Timer : MonoBehaviour
{
    public delegate void OnTimeIsUp();

    public Slider slider;
    public TextMeshProUGUI counter;

    public event OnTimeIsUp onTimeIsUp;

    private float seconds;
    private int displaySeconds;
    private bool active;
    private float showY;
    private float hideY;

    private void Awake()
    {
        slider.minValue = 0;
    }

    private void Update()
    {
        if (active)
        {
            slider.value -= Time.deltaTime;
            // The cast truncates, so 4.7 seconds left shows as "4".
            counter.text = ((int)slider.value).ToString();
            if(slider.value <= 0)
            {
                // Hide clears active before the event is raised, so the event fires once per
                // countdown.
                Hide();
                if (onTimeIsUp != null)
                    onTimeIsUp();
            }
        }
    }

    public void StartTimer(float seconds)
    {
        // A zero length hides the timer without raising onTimeIsUp.
        if(seconds == 0)
        {
            Hide();
            return;
        }

        slider.maxValue = seconds;
        slider.value = seconds;
        Show();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        active = false;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        active = true;
    }

    /// <summary>
    /// Uses activeInHierarchy, so this is false whenever a parent is inactive, whatever the active
    /// flag says.
    /// </summary>
    public bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }
}
