/*
 * Drives the crew XP bar, the level and max-level labels, and the particle and level-up overlay
 * effects. The Level and MaxLevel setters write their labels only when the value changes. Set
 * jumps straight to a state. AnimateTo returns a DOTween sequence that fills the bar once per
 * level gained and adds a level-up flourish, while AnimateIncrease does the same work as a
 * coroutine with timed waits. AnimateMaxLevelTo counts the max-level label up to a new value.
 * Reset, run from Start, shows the slider, hides the level-up overlay and stops the particles.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CrewXpSlider : MonoBehaviour
{
    public Slider slider;
    public TextMeshProUGUI levelTxt;
    public TextMeshProUGUI xpTxt;
    public TextMeshProUGUI maxLevelTxt;
    public ParticleSystem levelUpParticles;
    public ParticleSystem barParticles;

    public CanvasGroup levelUpGroup;

    public CanvasGroup sliderGroup;

    /// <summary>
    /// -1 means no level has been shown yet, so the first assignment always writes the label.
    /// </summary>
    private int _level = -1;

    public int Level
    {
        get
        {
            return _level;
        }
        set
        {
            if (_level != value)
            {
                _level = value;
                if (levelTxt != null)
                {
                    levelTxt.text = _level.ToString ();
                }
            }
        }
    }

    private int _maxLevel = -1;
    public int MaxLevel
    {
        get
        {
            return _maxLevel;
        }
        set
        {
            if (_maxLevel != value)
            {
                _maxLevel = value;
                if (maxLevelTxt != null)
                {
                    maxLevelTxt.text = _maxLevel.ToString ();
                }
            }
        }
    }

    void Start ()
    {
        Reset ();
    }

    public void Reset ()
    {
        UIExtensions.SetVisible (sliderGroup, true);
        UIExtensions.SetVisible (levelUpGroup, false);

        if (levelUpParticles != null)
        {
            levelUpParticles.Stop ();
        }
        DoBarSparkles (false);
    }

    /// <summary>
    /// The range defaults to 0..1, which matches the normalized XP the crew card passes in.
    /// </summary>
    public void Set(int level, float sliderValue, float min = 0.0f, float max = 1.0f)
    {
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = sliderValue;
        Level = level;
    }

    void DoBarSparkles (bool value = true)
    {
        if (barParticles != null)
        {
            if (value)
            {
                barParticles.Play ();
            }
            else
            {
                barParticles.Stop ();
            }
        }
    }

    /// <summary>
    /// revolutions is the number of full bar wraps, and the loop runs revolutions+1 passes. With
    /// start 0.6, end 0.3 and revolutions 1, the first pass fills to 1, resets to 0 and adds a
    /// level; the second pass goes to 0.3.
    /// </summary>
    public IEnumerator AnimateIncrease (float startValue, float endValue, int startLevel, int revolutions)
    {
        var didLevelUp = revolutions > 0;
        var currentLevel = startLevel;

        DoBarSparkles ();

        slider.minValue = 0.0f;
        slider.maxValue = 1.0f;
        slider.value = startValue;
        Level = startLevel;
        DoBarSparkles ();

        while (revolutions >= 0)
        {
            var revolutionEndValue = revolutions > 0 ? 1.0f : endValue;

            slider.DOValue (revolutionEndValue, 0.5f);

            yield return Yielders.Seconds (0.5f);

            // The coroutine resumes after the wait even if the component was destroyed; Unity's
            // overloaded null check catches that and stops here.
            if (this == null)
            {
                yield break;
            }
            // Completing the tween snaps the bar exactly to its target before it is reset or the
            // next pass starts.
            slider.DOKill (true);

            if (revolutions > 0)
            {
                slider.value = 0;
                currentLevel++;
            }

            Level = currentLevel;

            revolutions--;
        }

        // animate in level up
        if (didLevelUp)
        {
            // After a level up the overlay fades in and rises 280 units over 3s, and the level
            // text stays orange.
            levelTxt.color = UIConfig.UIColor.Orange;
            levelUpGroup.alpha = 0.0f;

            var tfm = levelUpGroup.transform as RectTransform;
            tfm.anchoredPosition = new Vector2 (0, 0);

            if (levelUpParticles != null)
            {
                levelUpParticles.Play ();
            }
            levelUpGroup.DOFade (1.0f, 1.0f).SetEase (Ease.OutExpo);
            tfm.DOAnchorPos (new Vector2 (0, 280), 3.0f, false).SetEase (Ease.OutExpo);
        }
        else
        {
            levelTxt.color = Color.white;
        }

        DoBarSparkles (false);
    }

    void ResetLevelUp ()
    {
        levelUpGroup.alpha = 0f;
        if (levelUpParticles != null)
        {
            levelUpParticles.Stop ();
        }

        var tfm = levelUpGroup.transform as RectTransform;
        tfm.anchoredPosition = Vector2.zero;
    }

    public Sequence AnimateTo (int level, float value)
    {
        // AnimateTo works relative to the level currently shown, so Set or an earlier animation
        // must have set _level first.
        var delta = level - _level;
        var didLevelUp = delta != 0;

        DoBarSparkles ();

        var sequence = DOTween.Sequence ();

        // The loop runs level - _level + 1 passes. With _level 5, level 7 and value 0.4 the bar
        // tweens to 1, 1 and then 0.4, and the first two completions reset the bar and raise Level
        // to 6 and then 7.
        for (int i = level - _level; i >= 0; i--)
        {
            float revolutionEndValue = i > 0 ? 1.0f : value;

            Tweener tween = slider.DOValue (revolutionEndValue, 0.5f);

            // create callback
            if (i > 0)
            {
                tween.OnComplete (() =>
                {
                    slider.value = 0;
                    // This reads _level when the callback fires, not when it is built, so each
                    // finished pass adds exactly one level.
                    Level = _level + 1;
                });
            }
            else
            {
                tween.OnComplete (() =>
                {
                    DoBarSparkles (false);
                });
            }

            sequence.Append (tween);
        }

        if (didLevelUp)
        {
            sequence.Append (BuildLevelUpSequence ());
        }

        return sequence;
    }

    Sequence BuildLevelUpSequence ()
    {
        var levelUpSequence = DOTween.Sequence ();
        // Two yoyo loops tint the label orange and double its size, then return both, taking 1.2s
        // in total.
        levelUpSequence.Append (levelTxt.DOColor (UIConfig.UIColor.Orange, 0.6f).SetLoops (2, LoopType.Yoyo));
        levelUpSequence.Join (levelTxt.transform.DOScale (2.0f, 0.6f).SetLoops (2, LoopType.Yoyo));

        if (levelUpParticles != null)
        {
            // The particles start as soon as the sequence is built, not when playback reaches this
            // step.
            levelUpParticles.Play ();
        }

        var tfm = levelUpGroup.transform as RectTransform;
        levelUpSequence.Append (levelUpGroup.DOFade (1.0f, 1.0f).SetEase (Ease.OutExpo));
        levelUpSequence.Join (tfm.DOAnchorPos (new Vector2 (0, 100), 1.5f, false).SetEase (Ease.OutExpo));

        // When it completes, the overlay is hidden, the particles stop and the overlay is moved
        // back to the origin.
        levelUpSequence.OnComplete (ResetLevelUp);

        return levelUpSequence;
    }

    /// <summary>
    /// Animates a max level change.
    /// </summary>
    /// <param name="level">Level.</param>
    public Sequence AnimateMaxLevelTo (int level)
    {
        var seq = DOTween.Sequence ();

        seq.AppendCallback (() =>
            {
                DoBarSparkles (true);
            });

        // An integer tween steps MaxLevel through each value in between, and every step updates
        // the label through the setter.
        seq.Append (
            DOTween.To (
                () => MaxLevel, 
                (int newLevel) => {
                    MaxLevel = newLevel;
                }, 
                level, 
                0.5f
            )
        );

        seq.Append (maxLevelTxt.DOColor (UIConfig.UIColor.Orange, 0.6f).SetLoops (2, LoopType.Yoyo));
        seq.Join (maxLevelTxt.transform.DOScale (2.0f, 0.6f).SetLoops (2, LoopType.Yoyo));

        seq.AppendCallback (() =>
        {
            DoBarSparkles (false);
        });

        return seq;
    }
}
