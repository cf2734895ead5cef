/*
 * Plays the pop-in and fly-off animation for one conflict bonus, then moves a shared slider by the
 * bonus amount and calls the caller's callback. Show picks the icon and particle effect from the
 * bonus type and builds a DOTween sequence. When that sequence completes, OnSequenceComplete
 * animates the slider to a target value computed up front. Skip jumps both the sequence and the
 * slider to that target.
 */
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ConflictChallengeBonus : MonoBehaviour {
    public CanvasGroup group;
    public TextMeshProUGUI description;
    public Image icon;
    public TextMeshProUGUI value;
    public Sprite traitBonusSprite;
    public Sprite shipBonusSprite;

    [Header("Bonus Particles")]
    public ParticleSystem skillParticle;
    public ParticleSystem bonusParticle;

    public Transform targetPosition;
    public float appearDuration;
    public float delayDuration;
    public float disappearDuration;

    private Vector3 startPosition;
    private Vector3 startScale;
    private Sequence sequence;

    private AnimatedSlider slider;
    private float targetSliderValue;

    /// <summary>
    /// The captured position and scale are restored at the start of every Show, so the bonus can
    /// replay after flying off and shrinking to zero.
    /// </summary>
    private void Start() {
        startPosition = transform.localPosition;
        startScale = transform.localScale;
    }

    public void Show(Conflict.Challenge challenge, Conflict.Bonus bonus, AnimatedSlider slider, float sliderValueToAdd, System.Action callback, AudioClip lineClip) {
        transform.localPosition = startPosition;
        transform.localScale = startScale;
        description.text = bonus.name;
        value.text = bonus.value.ToString();

        Sprite bonusSprite = null;
        ParticleSystem fx = null;
        // Skill bonuses use the challenge's skill icon and the skill particle. Trait and ship
        // bonuses use their own sprites and the shared bonus particle; any other type leaves the
        // icon hidden and plays no effect.
        switch (bonus.type) {
            case BonusType.Skill:
                var conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
                bonusSprite = conflictPanel.FindSkillIcon(challenge.skill.ToString());
                fx = skillParticle;
                break;
            case BonusType.Trait:
                bonusSprite = traitBonusSprite;
                fx = bonusParticle;
                break;
            case BonusType.Ship:
                bonusSprite = shipBonusSprite;
                fx = bonusParticle;
                break;
        }

        icon.gameObject.SetActive(bonusSprite != null);
        icon.sprite = bonusSprite;
        sequence = DOTween.Sequence();

        group.interactable = false;
        group.blocksRaycasts = false;

        this.slider = slider;
        // The target is clamped to the slider maximum; for example, a value of 90 plus 20 with a
        // maximum of 100 targets 100.
        this.targetSliderValue = Mathf.Min(slider.maxValue, slider.value + sliderValueToAdd);

        // The timeline shrinks the bonus, fades and scales it in, holds for delayDuration, then
        // moves it to the target's Y while shrinking, with the fade-out inserted at an absolute
        // time for the last half of disappearDuration.
        sequence.Append(transform.DOScale(0, 0.1f));
        sequence.Append(group.DOFade(1, appearDuration));
        sequence.Join(transform.DOScale(startScale, appearDuration));
        // This runs as a coroutine rather than in the sequence, so the particle starts after
        // appearDuration seconds of real scene time.
        StartCoroutine(PlayFXParticle(fx, appearDuration));
        sequence.AppendInterval(delayDuration);

        sequence.Append(transform.DOMoveY(targetPosition.position.y, disappearDuration));
        sequence.Join(transform.DOScale(Vector3.zero, disappearDuration));
        sequence.Insert(appearDuration + delayDuration + disappearDuration/2, group.DOFade(0, disappearDuration/2));

        sequence.OnComplete(() => {
            OnSequenceComplete(callback, lineClip);
        });
    }

    private void OnSequenceComplete(System.Action callback, AudioClip clip = null) {
        sequence = null;
        slider.AnimateToValue(targetSliderValue, () => {
            callback();
        }, clip);
    }

    public IEnumerator PlayFXParticle(ParticleSystem fx, float delay = 0) {
        yield return new WaitForSeconds(delay);
        if (fx != null)
            fx.Play();
    }

    /// <summary>
    /// Complete(false) jumps to the end without firing OnComplete, so the slider animation and the
    /// callback in OnSequenceComplete are not started from here; the slider is set straight to the
    /// target instead.
    /// </summary>
    public void Skip() {
        if (sequence != null) {
            sequence.Complete(false);
        }
        this.slider.SkipAnimation();
        this.slider.SetValue(targetSliderValue);
    }
}
