/*
 * Shows or hides a tutorial highlight by setting its CanvasGroup alpha and starting or stopping
 * its pulse; it begins hidden.
 */
using UnityEngine;

public class TutorialHighlight : MonoBehaviour {
	public UIPulse	pulse;
	public CanvasGroup group;
	
	void Start()
	{
		if (group != null)
		{
			group.alpha = 0;
		}
	}
	
	public void Show() 
	{
		if (group != null)
		{
			group.alpha = 1;
		}
		if (pulse != null)
		{
			pulse.StartPulse();
		}
	}
	
	public void Hide()
	{
		if (group != null)
		{
			group.alpha = 0;
		}
		if (pulse != null)
		{
			pulse.StopPulse(true);
		}
	}
}
