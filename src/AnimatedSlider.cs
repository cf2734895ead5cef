/*
 * Animates a UI Slider toward a target value with DOTween, filling at a constant rate so that a
 * full sweep from 0 to maxValue takes secondsToFill. A value set before Start is kept in
 * targetValue, and Start pushes it into the slider. Each animation can carry one callback and an
 * optional looping sound whose pitch follows the fill.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;

public class AnimatedSlider : MonoBehaviour 
{
	Slider slider;

	public float secondsToFill = 2.0f;
	float targetValue;
	bool initSliderFromTarget;
	Tween currentTween;
	Action callback;	// Called after this slider animation

	public float value
	{
		get { return targetValue; }
		set { AnimateToValue(value); }
	}

	public float maxValue
	{
		get { return slider.maxValue; }
	}

	// Use this for initialization
	void Start()
	{
		slider = gameObject.GetComponent<Slider>();
		if (initSliderFromTarget)
		{
			slider.value = targetValue;
		}
		else
		{
			targetValue = slider.value;
		}
	}

	public void SetValue(float value)
	{
		if (slider != null)
		{
			slider.value = value;
		}
		else
		{
			initSliderFromTarget = true;
		}

		targetValue = value;
	}

	// Set a target value for the slider to animate to.  The slider will fill at a constant rate.
	public void AnimateToValue(float value)
	{
		AnimateToValue(value, null);
	}

	public void AnimateToValue(float value, Action callback, AudioClip audioClip = null)
	{
		if (slider != null)
		{
			targetValue = Mathf.Clamp(value, 0, maxValue);
			if (currentTween != null)
			{
				// Killing the old tween fires its OnKill, which runs and clears the old callback
				// before the new one is stored below.
				currentTween.Kill();
			}
			this.callback = callback;
			// Duration grows with distance: with secondsToFill 2 and maxValue 10, going from 2 to
			// 7 takes 2 * 5 / 10 = 1 second.
			float secondsToRun = secondsToFill * ( Mathf.Abs(targetValue - slider.value) / slider.maxValue );
			currentTween = DOTween.To(() => slider.value, x => slider.value = x, targetValue, secondsToRun);
			currentTween.OnComplete(OnTweenComplete);
			currentTween.OnKill(OnTweenComplete);
			if (audioClip != null)
			{
				UISoundMgr.PlayClipPitchedLooped(audioClip, slider.value * 2.5f, targetValue * 2.5f, secondsToRun);
			}
		}
		else
		{
			targetValue = value;
			initSliderFromTarget = true;
			if (callback != null)
			{
				callback();
			}
		}
	}

	void OnTweenComplete()
	{
		if (callback != null)
		{
			// The callback is cleared before it is invoked, so it runs once even though both
			// OnComplete and OnKill lead here.
			Action thisCallback = callback;
			callback = null;
			thisCallback();
		}

		UISoundMgr.StopPitchedLoop();
	}

	public void SkipAnimation()
	{
		if (currentTween != null)
		{
			currentTween.Kill(true);
		}
	}
}
