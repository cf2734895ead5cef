/*
 * Animates a competency roll as a run of random "blips" between a minimum and a maximum, ending on
 * the actual value, then flies the value away and adds its share to a shared slider. Show arms the
 * run and displays the first blip, and Update paces the rest on a countdown. A blipIndex above
 * numberOfBlips means no roll is running. The final value tween's end animates the slider and
 * calls the completion callback, while Skip jumps straight to that end. The rollParticle flag
 * pairs each start of the rolling particle with one stop.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class ConflictChallengeRoll : MonoBehaviour
{
    public delegate void CompletionHandler();

    public CanvasGroup              group;
    public GameObject               arrows;
    public float                    minArrowY;
    public float                    maxArrowY;
    public TextMeshProUGUI          topRangeText;
    public TextMeshProUGUI          bottomRangeText;

    public CanvasGroup              finalValueGroup;
    public Transform                finalValueTargetPosition;
    public float                    finalValueDelayDuration;
    public float                    finalValueDisappearDuration;
    public TextMeshProUGUI          value;

    public AudioClip                rollTickSound;
    
    private int                     minValue;
    private int                     maxValue;
    private int                     actualValue;
    private float                   startingArrowY;
    /// <summary>
    /// Counts shown blips; Start sets it past numberOfBlips so Update stays idle until Show runs.
    /// </summary>
    private int                     blipIndex;
    private float                   nextBlipTime;
    /// <summary>
    /// Last displayed value, used to avoid showing the same number twice in a row.
    /// </summary>
    private float                   previousBlip;
    
    private AnimatedSlider          slider;
    private float                   sliderValueToAdd;

    private Vector3                 finalValueStartPosition;
    private Vector3                 finalValueStartScale;
    private Sequence                finalValueSequence;
    private CompletionHandler       onComplete;

    [Header("Roll Particles")]

    public ParticleSystem rollingParticle;
    public ParticleSystem resultParticle;
    private bool rollParticle;

    public float blipTime = 0.2f;
    public int numberOfBlips = 10;

    public float endDelayTime = 1f;

    #region Unity Methods
    private void Start()
    {
        startingArrowY = arrows.transform.localPosition.y;
        blipIndex = numberOfBlips + 1;
        finalValueStartPosition = finalValueGroup.transform.localPosition;
        finalValueStartScale = finalValueGroup.transform.localScale;
    }


    #endregion

    /// <summary>
    /// Each time the countdown runs out, blipIndex goes up. Indices below numberOfBlips show random
    /// values and wait blipTime, and index numberOfBlips shows the actual value and waits
    /// endDelayTime. The next expiry starts the final value sequence. With the defaults, ten random
    /// blips come first, the last shows the actual value, and the exit begins 1 s later.
    /// </summary>
    private void Update()
    {
        if (blipIndex > numberOfBlips)
        {
            return;
        }

        nextBlipTime -= Time.deltaTime;
        if (nextBlipTime <= 0f)
        {
            if (++blipIndex > numberOfBlips)
            {
                ShowFinalValue();
            }
            else
            {
                ShowNextBlip();
                if (blipIndex < numberOfBlips)
                {
                    nextBlipTime = blipTime;
                }
                else
                {
                    nextBlipTime = endDelayTime;
                }
            }
        }
    }

    #region Public Methods
    /// <summary>
    /// Resets the final value badge left from a previous roll, makes the roll group non-interactive
    /// and lets raycasts through, and shows the range and the first blip.
    /// </summary>
    public void Show(int minValue, int maxValue, int actualValue, AnimatedSlider slider, float sliderValueToAdd, CompletionHandler callback)
    {
        this.minValue = minValue;
        this.maxValue = maxValue;
        this.actualValue = actualValue;
        this.slider = slider;
        this.sliderValueToAdd = sliderValueToAdd;
        this.onComplete = callback;

        finalValueGroup.transform.localPosition = finalValueStartPosition;
        finalValueGroup.transform.localScale = finalValueStartScale;
        finalValueGroup.alpha = 1f;

        blipIndex = 0;
        group.alpha = 1f;
        group.blocksRaycasts = group.interactable = false;
        bottomRangeText.text = minValue.ToString();
        topRangeText.text = maxValue.ToString();
        ShowNextBlip();
    }

    /// <summary>
    /// Ends the roll at once. Update goes idle, the pending exit tween is killed without its
    /// completion, and the slider is set directly to the value the animated path would reach before
    /// the callback runs.
    /// </summary>
    public void Skip()
    {
        blipIndex = numberOfBlips + 1;
        if (finalValueSequence != null)
        {
            finalValueSequence.Kill();
            finalValueSequence = null;
        }
        slider.SkipAnimation();
        slider.SetValue(slider.value + sliderValueToAdd);
        group.SetVisible(false);
        onComplete();

        StartCoroutine(StopRollingParticle(0));
    }

 
    public IEnumerator StopRollingParticle(float delay =0 )
    {
        yield return new WaitForSeconds(delay);
        if (rollParticle && rollingParticle != null)
        {
            rollingParticle.Stop();
        }
        rollParticle = false;
    }

    public IEnumerator PlayResultParticle(float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        if (resultParticle != null)
        {
            resultParticle.Play();
        }
    }

    #endregion Public Methods
    #region Private Methods
    private void ShowNextBlip()
    {
        if (!rollParticle)
        {
            rollParticle = true;
            if(rollingParticle != null)
                rollingParticle.Play();
        }

        // Up to five draws try to differ from the previous blip, so with a narrow range a repeat
        // can still appear; UnityEngine's integer Random.Range excludes its maximum, hence
        // maxValue + 1.
        float value = previousBlip;
        if (blipIndex < numberOfBlips && minValue != maxValue)
        {
            for (int i = 0; i < 5 && value == previousBlip; ++i)
            {
                value = Random.Range(minValue, maxValue + 1);
            }
        }
        else
        {
            value = (float) actualValue;
        }
        previousBlip = value;

        // Example: range 2..8 with value 5 gives progress 0.5, placing the arrows halfway between
        // minArrowY and maxArrowY above their start; a zero-width range centers them.
        float progress = minValue != maxValue ? (value - minValue) / (maxValue - minValue) : 0.5f;
        arrows.transform.localPosition = new Vector3(arrows.transform.localPosition.x, startingArrowY + minArrowY + (maxArrowY - minArrowY) * progress, arrows.transform.localPosition.z);
        this.value.text = ((int) value).ToString();

        UISoundMgr.PlayClip(rollTickSound);
    }

    /// <summary>
    /// After finalValueDelayDuration the value rises to the target's y while shrinking, and it
    /// fades out over the second half of that move. The rolling particle stops at 30% of the delay
    /// and the result particle plays at 20%.
    /// </summary>
    private void ShowFinalValue()
    {
        finalValueSequence = DOTween.Sequence();
        finalValueSequence.AppendInterval(finalValueDelayDuration);
        StartCoroutine(StopRollingParticle(finalValueDelayDuration * 0.3f));
        StartCoroutine(PlayResultParticle(finalValueDelayDuration * 0.2f));
        finalValueSequence.Append(finalValueGroup.transform.DOMoveY(finalValueTargetPosition.position.y, finalValueDisappearDuration));
        finalValueSequence.Join(finalValueGroup.transform.DOScale(Vector3.zero, finalValueDisappearDuration));
        finalValueSequence.Insert(finalValueDelayDuration + finalValueDisappearDuration / 2f, finalValueGroup.DOFade(0, finalValueDisappearDuration / 2f));
        finalValueSequence.OnComplete(() =>
        {
            OnFinalValueSequenceComplete();
        });
    }

    /// <summary>
    /// The slider animates by the roll's share only after the badge is gone, and the roll's
    /// callback runs when that animation completes.
    /// </summary>
    private void OnFinalValueSequenceComplete()
    {
        finalValueSequence = null;
        group.SetVisible(false);
        slider.AnimateToValue(slider.value + sliderValueToAdd, () =>
        {
            onComplete();
        }, null);
    }
    #endregion
}
