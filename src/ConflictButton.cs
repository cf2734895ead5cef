/*
 * Drives one challenge card in the conflict screen: Show fills in the challenge's title, image,
 * skill icon, total difficulty and reward, and UpdateCardSlot then re-runs the lock and highlight
 * logic each time a crew member is offered. Which panels, drop slot state and button tint appear
 * all follow from the challenge's lock descriptions, where a non-null description means locked.
 * The lock checks read the challenge field, and the crew scans also cast the challenge's container
 * to a ConflictProgress, so Show must run before they are used. The two animation methods share
 * one running DOTween sequence, and each start kills the previous one first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class ConflictButton : MonoBehaviour {
    private const float SELECTED_Y_POSITION = 300;
    private const float DISMISSED_X_OFFSET = 1200;
    private const float ANIMATION_TIME = 0.5f;

    /// <summary>
    /// Inspector-assigned references for the card's title, art, skill icon, crew drop slot and the
    /// canvas groups that the lock and crew states show or hide.
    /// </summary>
    public Button button;
    public TextMeshProUGUI title;
    public WebSprite vignette;
    public Image skill;

    public DropTarget crewCardSlot;
    public CanvasGroup cardSlotGroup;
    public CanvasGroup crewCardHighlight;
    public CanvasGroup emptyGroup;

    public Color hardColor, moderateColor, easyColor;
    public Image difficultyImage;
    public TextMeshProUGUI difficultyLevelText;

    public ItemDisplay rewardItem;
    public Button showRewardsBtn;
    public CanvasGroup rewardsHolder;

    public CanvasGroup lockGroup;
    public CanvasGroup lockTraitGroup;
    public CanvasGroup lockFactionGroup;
    public CanvasGroup lockFactionDetalGroup;
    public WebSprite factionIcon;
    public TextMeshProUGUI repLevelTxt;
    public TextMeshProUGUI repDescriptionTxt;
    public TextMeshProUGUI traitName;
    public Image lockIcon;
    public TextMeshProUGUI difficulty;
    public Color positiveDifficultyModifierColor, negativeDifficultyModifierColor, neutralDifficultyModifierColor;

    /// <summary>
    /// Set by Show; the lock and crew checks below read this, and most of them return false or an
    /// empty string while it is null.
    /// </summary>
    public Conflict.Challenge challenge;
    public CrewCard crewCard;

    /// <summary>
    /// Resting local position, captured in Start so that the enter animation can slide back to it.
    /// </summary>
    private Vector3 startPosition;
    /// <summary>
    /// Cached by Show so that UpdateCardSlot does not rescan the crew on every call.
    /// </summary>
    private bool anyCrewCanDoIt;
    /// <summary>
    /// Sequence currently playing; its OnComplete sets it back to null, and a new animation kills
    /// it first.
    /// </summary>
    private Sequence runningAnimation;
    private Color defaultDifficultyColor;
    private int difficultyValue;

    /// <summary>
    /// The resting position and the difficulty image's starting color are read here, before any
    /// animation or tint changes them.
    /// </summary>
    void Start() {
        startPosition = transform.localPosition;
        defaultDifficultyColor = difficultyImage.color;
    }

    /// <summary>
    /// Fills the card for a challenge and then resets the slot to its empty state by calling
    /// UpdateCardSlot(null).
    /// </summary>
    public void Show(Conflict.ConflictProgress conflict, Conflict.Challenge challenge) {
        this.challenge = challenge;
        emptyGroup.SetVisible(true);

        title.text = challenge.name;
        vignette.ImageRef = challenge.image;
        var conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
        skill.sprite = conflictPanel.FindSkillIcon(challenge.skill.ToString());
        // Total difficulty after conflict modifiers is compared with the challenge's base value to
        // choose a tint; for example, base 5 and total 7 gives the positive color, total 3 gives
        // the negative color, and total 5 gives the neutral color.
        difficultyValue = conflict.GetTotalDifficulty(challenge);
        if (difficultyValue != challenge.difficulty) {
            difficulty.color = difficultyValue > challenge.difficulty ? positiveDifficultyModifierColor : negativeDifficultyModifierColor;
        } else {
            difficulty.color = neutralDifficultyModifierColor;
        }
        difficulty.text = difficultyValue.ToString();
        rewardsHolder.SetVisible(challenge.HasRewards());
        // Only the first standard loot entry is shown, and OnRewardsPreview opens that same entry
        // when the reward is clicked.
        if (challenge.HasRewards()) {
            rewardItem.Set(challenge.critical.standardLoot[0], OnRewardsPreview);
        }
        anyCrewCanDoIt = GetAnyCrewCanDoIt();
        crewCard.GetComponent<CanvasGroup>().SetVisible(false);
        UpdateCardSlot(null);
    }

    /// <summary>
    /// Recomputes the slot for a candidate crew member; null means no crew is chosen. The crew is
    /// usable only when the challenge reports no lock description for them.
    /// </summary>
    public void UpdateCardSlot(Crew crew) {
        var lockDescription = (challenge != null) ? challenge.GetLockDescription(crew) : null;
        bool canUse = (lockDescription == null && crew != null);
        // This is true only when every crew member passes the lock check, and it is used below to
        // hide the lock group when no crew is chosen.
        bool isCrewEmpty = GetAllCrewCanDoIt();
        crewCardSlot.acceptDrops = canUse;
        button.interactable = canUse;

        Color difficultyColor = defaultDifficultyColor;
        string difficultyText = string.Empty;
        
        // When a crew member is given, the lock shows if they fail the check. The slot stays
        // visible if they pass or if anyone else could, and the relative difficulty sets the tint
        // and the localized label.
        if (crew != null) {
            lockGroup.SetVisible(!canUse);
            cardSlotGroup.SetVisible(canUse || anyCrewCanDoIt);
            if (canUse && challenge != null) {
                var diff = challenge.CalculateRelativeDifficulty(crew);
                switch (diff) {
                    case RelativeDifficulty.Easy:
                        difficultyColor = easyColor;
                        difficultyText = LanguageManager.Get("DifficultyEasy");
                        break;
                    case RelativeDifficulty.Moderate:
                        difficultyColor = moderateColor;
                        difficultyText = LanguageManager.Get("DifficultyModerate");
                        break;
                    case RelativeDifficulty.Hard:
                        difficultyColor = hardColor;
                        difficultyText = LanguageManager.Get("DifficultyHard");
                        break;
                }
            }
        } else {
            // When no crew is given, drops are allowed whenever any crew member could take the
            // challenge, which replaces the canUse value (always false here) assigned above.
            lockGroup.SetVisible(!isCrewEmpty);
            cardSlotGroup.SetVisible(anyCrewCanDoIt);
            crewCardSlot.acceptDrops = anyCrewCanDoIt; // Crew slot accept drop default on opening conflict panel
        }

        difficultyImage.color = difficultyColor;
        difficultyLevelText.text = difficultyText;

        bool traitLocked = IsTraitLocked(crew);
        bool factionLocked = IsFactionLocked();
        bool failureLocked = IsFailureLocked();
        bool noCrewHasTrait = NoCrewHasTrait();

        // The faction group is shared by faction and failure locks, but its detail part only shows
        // for faction locks; the title is hidden under either lock.
        lockFactionGroup.SetVisible(factionLocked || failureLocked);
        lockFactionDetalGroup.SetVisible(factionLocked);

        factionIcon.ImageRef = GetFactionLockIcon();
        title.enabled = !factionLocked && !failureLocked;
        lockTraitGroup.SetVisible(traitLocked);
        traitName.text = GetTraitLockDescription(crew);

        // A faction lock's text takes priority over a failure lock's text when both apply.
        if (factionLocked) {
            repDescriptionTxt.text = GetFactionLockDescription();
        } else if (failureLocked) {
            repDescriptionTxt.text = GetFailureLockDescription();
        } else {
            repDescriptionTxt.text = string.Empty;
        }

        // Black out button when trait or faction mismatch
        if (factionLocked || failureLocked || noCrewHasTrait) {
            var newColors = button.colors;
            newColors.highlightedColor = negativeDifficultyModifierColor;
            newColors.normalColor = negativeDifficultyModifierColor;
            button.colors = newColors;
        } else {
            var newColors = button.colors;
            newColors.highlightedColor = neutralDifficultyModifierColor;
            newColors.normalColor = neutralDifficultyModifierColor;
            button.colors = newColors;
        }

        // Crew Slot Highlight
        crewCardHighlight.SetVisible(lockDescription == null && crew != null);
    }

    public bool IsTraitLocked(Crew crew) {
        if (challenge != null && challenge.GetTraitLockDescription(crew) != null) return true;
        return false;
    } 

    /// <summary>
    /// Returns true only when every crew member has a trait lock description; it returns false on
    /// the first crew member without one, or when no challenge is set. It also returns true for an
    /// empty crew array.
    /// </summary>
    public bool NoCrewHasTrait() {
        if (challenge == null) return false;
        var conflict = (Conflict.ConflictProgress)challenge.container;
        for (int n = 0; n < conflict.crew.Length; n++) {
            Crew crew = conflict.crew[n];
            if (challenge.GetTraitLockDescription(crew) == null) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns null when there is no faction lock. A faction lock with no faction object returns an
    /// ImageRef pointing at a fixed icon file, and otherwise returns the faction's reputation icon.
    /// </summary>
    public ImageRef GetFactionLockIcon() {
        if (challenge != null && challenge.GetFactionLockDescription() != null) {
            var faction = challenge.GetFactionLock();
            if (faction == null) {
                return new ImageRef() { file = "/icons/bug.png" };
            }
            return faction.reputation_icon;
        } else {
            return null;
        }       
    }

    public string GetTraitLockDescription(Crew crew) {
        if (challenge != null && challenge.GetTraitLockDescription(crew) != null) {
            return challenge.GetTraitLockDescription(crew);
        } else {
            return string.Empty;
        }
    }

    public string GetFactionLockDescription() {
        if (challenge != null && challenge.GetFactionLockDescription() != null) {
            return challenge.GetFactionLockDescription();
        } else {
            return string.Empty;
        }
    }

    public bool IsFactionLocked() {
        if (challenge != null && challenge.GetFactionLockDescription() != null) {
            return true;
        }
        return false;
    }

    public string GetFailureLockDescription() {
        if (challenge != null && challenge.GetFailureLockDescription() != null) {
            return challenge.GetFailureLockDescription();
        } else {
            return string.Empty;
        }
    }

    public bool IsFailureLocked() {
        if (challenge != null && challenge.GetFailureLockDescription() != null) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true on the first crew member with no lock description, and false for an empty crew
    /// array.
    /// </summary>
    public bool GetAnyCrewCanDoIt() {
        var conflict = (Conflict.ConflictProgress)challenge.container;
        for (int n = 0; n < conflict.crew.Length; n++)
        {
            Crew crew = conflict.crew[n];
            if (challenge.GetLockDescription(crew) == null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false on the first locked crew member, and true for an empty crew array.
    /// </summary>
    public bool GetAllCrewCanDoIt() {
        if (challenge == null) return false;
        var conflict = (Conflict.ConflictProgress)challenge.container;
        for (int n = 0; n < conflict.crew.Length; n++)
        {
            Crew crew = conflict.crew[n];
            if (challenge.GetLockDescription(crew) != null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Kill(true) completes the previous tween before stopping it, so this card starts from that
    /// tween's end state. When selected, the card waits 0.5 s, then rises to local Y 300 while
    /// fading out, for 1 s in total; when dismissed, it slides 1200 units left while fading over
    /// 0.5 s. The sequence is returned so that callers can chain on it.
    /// </summary>
    public Sequence DoSelectAnimation(bool isSelected) {
        if (runningAnimation != null){
            runningAnimation.Kill(true);
            runningAnimation = null;
        }
        runningAnimation = DOTween.Sequence();
        if (isSelected) {
            runningAnimation.AppendInterval(ANIMATION_TIME);
            runningAnimation.Insert(ANIMATION_TIME, transform.DOLocalMoveY(SELECTED_Y_POSITION, ANIMATION_TIME));
            runningAnimation.Insert(ANIMATION_TIME, this.FindOrCreate<CanvasGroup>().DOFade(0, ANIMATION_TIME));
        } else {
            runningAnimation.Insert(0, transform.DOLocalMoveX(transform.localPosition.x - DISMISSED_X_OFFSET, ANIMATION_TIME));
            runningAnimation.Insert(0, this.FindOrCreate<CanvasGroup>().DOFade(0, ANIMATION_TIME));
        }
        runningAnimation.OnComplete(() => runningAnimation = null);

        return runningAnimation;
    }

    /// <summary>
    /// Kill(false) stops the previous tween where it is, which is harmless because the position is
    /// reset just below. The card starts 1200 units left of its resting spot and slides back in
    /// while fading to fully opaque over 0.5 s.
    /// </summary>
    public void DoEnterAnimation() {
        if (runningAnimation != null)
        {
            runningAnimation.Kill(false);
            runningAnimation = null;
        }
        transform.localPosition = startPosition - new Vector3(DISMISSED_X_OFFSET, 0);
        runningAnimation = DOTween.Sequence();
        runningAnimation.Insert(0, transform.DOLocalMoveX(startPosition.x, ANIMATION_TIME));
        runningAnimation.Insert(0, this.FindOrCreate<CanvasGroup>().DOFade(1, ANIMATION_TIME));
        runningAnimation.OnComplete(() => runningAnimation = null);
    }

    /// <summary>
    /// Opens the info popup for the same first loot entry that Show placed in the reward slot.
    /// </summary>
    public void OnRewardsPreview() {
        if (challenge != null && challenge.HasRewards()) {
            ItemInfoPopup.ShowReward(challenge.critical.standardLoot[0], false, false, challenge.critical, false);
        }
    }
}
