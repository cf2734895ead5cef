/*
 * Plays the step-by-step reveal of one challenge outcome in a conflict. Applied bonuses fill a
 * success slider, then a competency roll adds to it, then the outcome, any queued modifiers and an
 * item reward are shown and flown to their targets before the panel fades out. Show resets the
 * visuals and starts a state machine. NextState advances State by one on each call, and the bonus
 * and roll components and DOTween completion callbacks call back into it. OnClicked lets a tap
 * fast-forward the current phase, and every transition is reported to the state-changed callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DG.Tweening;

public class ConflictChallengeResult : MonoBehaviour
{
    private const float MIN_SUCCESS_PERCENT = 0.1f;
    
    /// <summary>
    /// NextState steps through these by casting to int and adding one, so declaration order is
    /// playback order; reordering or inserting values changes the sequence.
    /// </summary>
    public enum State
    {
        Start,
        Bonuses,
        Roll,
        FinalResults,
        ModifierFlight,
        ItemRewardFlight,
        Complete
    }
    
    public CanvasGroup          group;
    public Button               btn;

    public WebSprite crewPortrait;
    public WebSprite vignette;
    
    public AnimatedSlider       slider;
    public UIPulse              sliderSuccessEffect;
    public RectTransform        successRect;
    public RectTransform        critRect;
    
    public CanvasGroup          titleGroup;
    public CanvasGroup          successbarGroup;
    public TextMeshProUGUI      titleText;
    public Image                skillIcon;
    public Image                bgImage;
    
    public CanvasGroup          finalResultsGroup;
    public TextMeshProUGUI      resultsText;
    public Image                resultsTextBackground;
    public Image                resultsHeaderBackground;
    public TextMeshProUGUI      narrativeText;
    
    public GameObject           critRewardObject;
    public GameObject           critRewardFrame;
    public WebSprite            critRewardIcon;
    
    public GameObject           effectObject;
    public GameObject           effectModifier;
    public WebSprite            effectIcon;
    public TextMeshProUGUI      effectValue;
    public string               effectBonusIconPath = "ship_actions/l_arrowup_green";
    public string               effectPenaltyIconPath = "ship_actions/l_arrowdown_red";
    
    public Color                successColor;
    public Color                failureColor;
    public Color                critColor;
    public Color                failureBgColor;
    public Color                defaultBgColor;
    
    public AudioClip lineFillClip;
    public AudioClip challengeSuccessClip;
    public AudioClip challengeCritClip;
    public AudioClip challengeFailClip;
    
    public ConflictChallengeBonus bonus;
    public ConflictChallengeRoll  roll;
    
    /// <summary>
    /// Width of successRect as laid out in the scene, captured in Start before
    /// CalculateCompetencyScale resizes it; every later width is computed from this value, not from
    /// the current width.
    /// </summary>
    private float       fullSuccessWidth;
    /// <summary>
    /// Multiplier from difficulty units to slider fraction (1 / slider limit), set by
    /// CalculateCompetencyScale and used to turn bonus values and the roll result into slider
    /// increments.
    /// </summary>
    private float       competencyScale;

    private Conflict.Challenge       challenge;
    private Conflict.ChallengeResult result;
    private Crew              crew;
    private List<Conflict.Bonus>     bonuses;

    private ConflictPanel       parent;

    private Vector3             startPosition;
    private Vector3             startScale;

    private Vector3             modifierStartPosition;
    private Sequence            modifierFlySequence;
    private Vector3             modifierTarget;

    private Vector3             itemRewardStartPosition;
    private Sequence            itemRewardFlySequence;
    
    private State               state;
    private System.Action<State>   stateHandler;
    private System.Action          completeHandler;

    #region Unity Methods
    /// <summary>
    /// Captures the layout values that a reveal later changes, so each Show can restore them; Show
    /// depends on these having been captured.
    /// </summary>
    private void Start()
    {
        fullSuccessWidth = successRect.sizeDelta.x;
        btn.onClick.AddListener(OnClicked);
        startPosition = transform.localPosition;
        startScale = transform.localScale;

        modifierStartPosition = effectModifier.transform.localPosition;
        itemRewardStartPosition = critRewardFrame.transform.localPosition;
    }
    #endregion
    
    #region Public Methods
    /// <summary>
    /// Stores the result and callbacks, resets every visual a previous reveal may have changed, and
    /// starts the state machine. The parent panel must already hold its conflict, because
    /// CalculateCompetencyScale reads it.
    /// </summary>
    public void Show(ConflictPanel panel, Conflict.ChallengeResult result, System.Action onComplete, System.Action<State> onStateChanged)
    {
        parent = panel;
        this.result = result;
        this.crew = result.GetCrew();
        this.challenge = result.GetChallenge();
        this.completeHandler = onComplete;
        this.stateHandler = onStateChanged;

        ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
        skillIcon.sprite = conflictPanel.FindSkillIcon(challenge.skill.ToString());

        bgImage.color = defaultBgColor;
        titleText.text = challenge.name;
        titleGroup.SetVisible(true);
        successbarGroup.SetVisible(true);
        // Starts as Success or Defeat; FinalResults may overwrite this with the critical success
        // text.
        resultsText.text = result.success ? LanguageManager.Get("Success") : LanguageManager.Get("Defeat");
        narrativeText.text = string.Empty;
        vignette.ImageRef = challenge.image;
        crewPortrait.ImageRef = crew.full_body;

        group.SetVisible(true);
        CalculateCompetencyScale();

        bonus.group.SetVisible(false);
        roll.group.SetVisible(false);
        finalResultsGroup.SetVisible(false);
        slider.SetValue(0f);

        // Copied so ShowNextBonus can consume it from the front without changing
        // result.bonuses_applied, and sorted so bonuses play grouped by type.
        bonuses = new List<Conflict.Bonus>(result.bonuses_applied);
        bonuses.Sort(SortByType);

        // The fade-in runs after a 0.2 s delay, independently of the state machine, which starts
        // immediately.
        group.alpha = 0f;
        transform.localPosition = startPosition;
        transform.localScale = startScale;

        Sequence showSequence = DOTween.Sequence();
        showSequence.Append(group.DOFade(1f, 0.5f).SetDelay(0.2f));

        effectModifier.transform.localPosition = modifierStartPosition;
        effectModifier.transform.localScale = Vector3.one;
        critRewardFrame.transform.localPosition = itemRewardStartPosition;
        critRewardFrame.transform.localScale = Vector3.one;

        // Set to Start so the increment inside NextState lands on Bonuses.
        state = State.Start;
        NextState();
    }
    
    /// <summary>
    /// Advances exactly one state and runs that state's entry action. Branches with nothing to show
    /// call NextState again synchronously, so one call can pass through several states. Because the
    /// handler reads the field after the switch, an outer call reports the state reached by the
    /// inner calls. A later state can therefore be reported more than once, and skipped states are
    /// not reported.
    /// </summary>
    private void NextState()
    {
        // After Complete the next value matches no case, so only the handler runs.
        state = (State)((int)state + 1);
        switch (state)
        {
            case State.Bonuses:
                ShowNextBonus();
                break;
            case State.Roll:
                // The roll's slider increment is the competency bonus scaled to slider units; the
                // roll's callback moves on to FinalResults.
                roll.Show(result.min_competency_bonus, result.max_competency_bonus, result.competency_bonus, slider, result.competency_bonus * competencyScale, () => { NextState(); });
                break;
            case State.FinalResults:
                // Nothing in this state calls NextState, so FinalResults waits until OnClicked
                // advances it.
                ShowModifiers();
                parent.nodeField.ShowResult(result);
                
                finalResultsGroup.SetVisible(true);
                titleGroup.SetVisible(false);
                successbarGroup.SetVisible(false);
                
                Sequence showSequence = DOTween.Sequence();
                if (!result.success)
                {
                    // A failure shakes the panel, then tints the background and header together.
                    showSequence.Append(transform.DOShakePosition(0.6f, 50f, 50, 10f, true));
                    showSequence.Append(bgImage.DOColor(failureBgColor, 0.3f));
                    showSequence.Join(resultsHeaderBackground.DOColor(failureBgColor, 0.3f));
                }
                else
                {
                    if (result.criticalSuccess)
                    {
                        resultsText.text = LanguageManager.Get("CriticalSuccess");
                        showSequence.Append(bgImage.DOColor(critColor, 0.3f));
                    }
                }

                // Decides whether critRewardObject is active, which ItemRewardFlight checks later.
                SetItemReward();

                narrativeText.text = result.text;
                if (result.criticalSuccess)
                    UISoundMgr.PlayClip(challengeCritClip);
                else if (result.success)
                    UISoundMgr.PlayClip(challengeSuccessClip);
                else
                    UISoundMgr.PlayClip(challengeFailClip);
            break;
            case State.ModifierFlight:
            {
                // ShowModifiers hid effectObject when no modifiers were queued, so the flight is
                // skipped.
                if (!effectObject.activeSelf)
                {
                    NextState();
                }
                else
                {
                    ShowModifierFlight();
                }
                
                break;
            }
            case State.ItemRewardFlight:
                if (!critRewardObject.activeSelf)
                {
                    // With no item to fly, the tally update that the flight's completion would
                    // otherwise make happens here.
                    parent.UpdateTally();
                    NextState();    
                }
                else
                {
                    ShowItemRewardFlight();
                }
                break;
            case State.Complete:
                OnComplete();
                break;
        }

        if (stateHandler != null)
            stateHandler(state);
    }

    /// <summary>
    /// Only on success, picks the first reward that is neither null nor currency; for example, loot
    /// [currency, null, gear A, gear B] shows gear A. With no pick the reward object is hidden,
    /// which makes ItemRewardFlight skip its animation.
    /// </summary>
    private void SetItemReward()
    {
        // Currency always goes to the tally; on success the first non-currency loot is shown.
        Reward rewardGear = null;

        if (result.success)
        {
            if (result.rewards != null && result.rewards.loot != null)
            {
                foreach (var loot in result.rewards.loot)
                {
                    if(loot == null)
                        continue;
                    if(loot.type == Reward.Type.currency)
                        continue;

                    rewardGear = loot;
                    break;
                }
            }
        }

        if (rewardGear != null)
        {
            critRewardObject.SetActive(true);
            critRewardIcon.ImageRef = rewardGear.icon;

            // A claimed jackpot also opens the special reward popup at the icon's world position;
            // while that popup is entered, clicks in FinalResults do not advance.
            if(result.jackpotClaimed)
            {
                SpecialRewardPopup.Get().ShowReward(rewardGear, new Vector3(0.5f, 0.5f, 0.5f), critRewardIcon.transform.position, 1f, "JackpotReward", true);
            }
        }
        else
        {
            critRewardObject.SetActive(false);
        }
    }

    /// <summary>
    /// Orders bonuses ascending by type; List.Sort is not stable, so bonuses of equal type may
    /// change their relative order.
    /// </summary>
    private static int SortByType(Conflict.Bonus b1, Conflict.Bonus b2)
    {
        return b1.type.CompareTo(b2.type);
    }
    
    /// <summary>
    /// Maps difficulty onto a 0..1 slider whose end lies past the hardest target: 10% past the
    /// success difficulty, or 5% past success plus the critical threshold when a threshold exists.
    /// Example: difficulty 20 and threshold 10 give critScale 30, limit 31.5 and a scale of about
    /// 0.0317, which puts the success point near 0.635.
    /// </summary>
    private void CalculateCompetencyScale()
    {
        var successScale = parent.conflict.GetTotalDifficulty(challenge);
        var critScale = successScale;
        var sliderLimit = successScale * 1.1f;
        
        if (challenge.CriticalThreshold > 0)
        {
            critScale = successScale + challenge.CriticalThreshold;
            sliderLimit = critScale * 1.05f;
        }
        
        var scaleRatio = 1f / sliderLimit;
        competencyScale = scaleRatio;

        // successRect covers the part of the bar beyond the success point; with no threshold,
        // difficulty 20 gives limit 22 and a width of fullSuccessWidth × (1 − 20/22), about 9% of
        // the full width.
        successRect.sizeDelta = new Vector2(fullSuccessWidth * (1 - (scaleRatio * successScale)), successRect.sizeDelta.y);

        // Without a critical threshold the crit rect collapses to zero width; in both cases its
        // height copies successRect.
        if (challenge.CriticalThreshold > 0)
            critRect.sizeDelta = new Vector2(fullSuccessWidth * (1 - (scaleRatio * critScale)), successRect.sizeDelta.y);
        else
            critRect.sizeDelta = new Vector2(0, successRect.sizeDelta.y);
    }

    /// <summary>
    /// Takes bonuses from the front one at a time, and each bonus.Show calls back here when it
    /// finishes, so bonuses play one after another. An empty list moves on to Roll.
    /// </summary>
    private void ShowNextBonus()
    {
        if (bonuses.Count > 0)
        {
            var teaser = bonuses[0];
            bonuses.RemoveAt(0);
            bonus.Show(challenge, teaser, slider, teaser.value * competencyScale, () => { ShowNextBonus(); }, lineFillClip);
        }
        else
        {
            NextState();
        }
    }

    /// <summary>
    /// A tap fast-forwards the current phase. Bonus and roll skipping is handled by those
    /// components. Clearing a flight's sequence field after completing it makes a second tap in the
    /// same state do nothing.
    /// </summary>
    public void OnClicked()
    {
        switch (state)
        {
            case State.Bonuses:
                bonus.Skip();
                break;
            case State.Roll:
                roll.Skip();
                break;
            case State.ModifierFlight:
            {
                if (modifierFlySequence != null)
                {
                    modifierFlySequence.Complete(false);
                    modifierFlySequence = null;
                }

                break;
            }
            case State.ItemRewardFlight:
            {
                if (itemRewardFlySequence != null)
                {
                    itemRewardFlySequence.Complete(false);
                    itemRewardFlySequence = null;
                }

                break;
            }
            case State.FinalResults: //If we are on the final results, we can skip/finish if there is no popup.
            {
                if(!SpecialRewardPopup.Get().Entered)
                    NextState();

                break;
            }
        }
    }

    private void OnComplete()
    {
        Outtro();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Slides the panel to world x −100 while fading it out, then calls completeHandler. The field
    /// is cleared before the call, so a handler that starts a new Show keeps the new handler that
    /// Show stores.
    /// </summary>
    public void Outtro()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOMoveX(-100f, 0.5f, true));
        sequence.Join(group.DOFade(0f, 0.5f));
        sequence.OnComplete(() =>
        {
            var handler = completeHandler;
            completeHandler = null;
            handler();
        });
    }

    /// <summary>
    /// Averages the screen positions of every node with a queued modifier into modifierTarget,
    /// where the badge later flies, and displays the modifier value. Each node's world position
    /// goes through the node field camera to screen space, then into the panel rect through the
    /// particle camera. Differing values only log a warning; the first nonzero value is the one
    /// displayed.
    /// </summary>
    private void ShowModifiers()
    {
        Dictionary<int, int> queuedModifiers = parent.GetQueuedModifiers();
        if (queuedModifiers.Count < 1)
        {
            effectObject.SetActive(false);
        }
        else
        {
            RectTransform canvasRect = parent.GetComponent<RectTransform>();
            
            //Update modifier Transform position:
            Vector3 newModifierPosition = new Vector3();
            modifierTarget = Vector3.zero;

            int modifier = 0;
            foreach (KeyValuePair<int, int> pair in queuedModifiers)
            {
                if (modifier == 0)
                {
                    modifier = pair.Value;
                }
                else
                {
                    if (modifier != pair.Value)
                    {
                        Debug.LogWarning(LanguageManager.Get("DebugModifiers", modifier, pair.Value));
                    }
                }
                
                ChallengeNode3d modifyNode = parent.nodeField.FindNodeById(pair.Key);
                
                Vector2 nodePointOnScreen = RectTransformUtility.WorldToScreenPoint(parent.nodeField.nodeFieldCamera, modifyNode.gameObject.transform.position);
                RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, nodePointOnScreen, parent.ParticleCamera, out newModifierPosition);
                modifierTarget += newModifierPosition;
            }

            // Example: nodes mapped to (0,0,0) and (4,2,0) give a target of (2,1,0).
            modifierTarget /= queuedModifiers.Count;
            
            //Setup the UI:
            effectObject.SetActive(true);

            string prefix = (modifier < 0) ? "{0}" : "{0}";
            // A negative modifier takes effectBonusIconPath; zero or positive takes
            // effectPenaltyIconPath.
            string iconSpritePath = (modifier < 0) ? this.effectBonusIconPath : this.effectPenaltyIconPath;
            effectValue.text = string.Format(prefix, modifier);
            
            effectIcon.ImageRef = new ImageRef(iconSpritePath);
        }
    }

    /// <summary>
    /// Moves the badge to modifierTarget over 0.5 s, then shrinks it to nothing. On completion the
    /// parent flushes its queued modifiers and the state advances to ItemRewardFlight; Show
    /// restores the badge's position and scale for the next reveal.
    /// </summary>
    private void ShowModifierFlight()
    {
        modifierFlySequence = DOTween.Sequence();
        modifierFlySequence.Append(effectModifier.transform.DOMove(modifierTarget, 0.5f));
        modifierFlySequence.Append(effectModifier.transform.DOScale(Vector3.zero, 0.5f));
        modifierFlySequence.OnComplete(() =>
        {
            parent.FlushModifiers();
            NextState();
        });
    }

    /// <summary>
    /// Follows the modifier flight pattern but aims at the rewards tally total. Its completion
    /// updates the tally, plays the jackpot effect on this challenge's node when a jackpot was
    /// claimed, and advances to Complete.
    /// </summary>
    private void ShowItemRewardFlight()
    {
        // Grab the screen position of the tally frame and convert it to UI coordinates:
        RectTransform canvasRect = parent.GetComponent<RectTransform>();
        Vector3 itemRewardTarget = new Vector3();

        // The particle camera is used for both conversions here, unlike the node field camera used
        // in ShowModifiers.
        Vector2 rewardPositionOnScreen = RectTransformUtility.WorldToScreenPoint(parent.ParticleCamera, parent.rewardsTally.rewardTotal.gameObject.transform.position);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, rewardPositionOnScreen, parent.ParticleCamera, out itemRewardTarget);

        itemRewardFlySequence = DOTween.Sequence();
        itemRewardFlySequence.Append(critRewardFrame.transform.DOMove(itemRewardTarget, 0.5f));
        itemRewardFlySequence.Append(critRewardFrame.transform.DOScale(Vector3.zero, 0.5f));
        itemRewardFlySequence.OnComplete(() =>
        {
            // Add the loot to the tally..
            parent.UpdateTally();

            if(result.jackpotClaimed)
            {
                // Fire off the explosion pulse:
                ChallengeNode3d challengeNode = parent.nodeField.FindNodeById(challenge.id);
                StartCoroutine(challengeNode.JackpotFX());
            }
            
            NextState();
        });
    }
    #endregion
}
