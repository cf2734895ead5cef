/*
 * Toggles game speed from a button, switching between normal time and a faster time scale with a
 * pulsing highlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FastForwardButton : MonoBehaviour
{
    public TextMeshProUGUI displayTxt;
    public Button button;
    public UIPulse pulser;

	void Start ()
    {
        button.onClick.AddListener(delegate 
        {
            // Any scale at or below 1.1 counts as normal speed and switches to fast mode. A higher
            // scale goes back to 1.
            if (Time.timeScale <= 1.1f)
            {
                displayTxt.text = "4x";
                Time.timeScale = 5f;
                pulser.StartPulse();
            }
            else
            {
                StopPulse();
            }
        });
	}

    /// <summary>
    /// Public so other code can return the game to normal speed and stop the pulse.
    /// </summary>
    public void StopPulse()
    {
        displayTxt.text = "1x";
        Time.timeScale = 1f;
        pulser.StopPulse(true);
    }
}
