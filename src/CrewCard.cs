/*
 * Presents one crew member as a UI card whose widgets are mostly optional and are updated only
 * when assigned. Assigning crew moves subscriptions to the crew's Changed and NotificationsChanged
 * events and to the account character's ItemCountChanged event, then redraws everything through
 * UpdateUI. The event handlers redraw only the parts they affect. The selected and equipped
 * setters, SetCardColor and UpdateMutableCrewUI all write the tint of tintableObjects, so
 * whichever runs last decides the color. While the crew is unavailable, a coroutine refreshes the
 * expiration countdown once a second until it completes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using TMPro;

public class CrewCard : MonoBehaviour {
    public CanvasGroup lockedGroup;
    public CanvasGroup statusGroup;
    public CanvasGroup selectGroup;
    public CanvasGroup equippedGroup;
    public CanvasGroup overflowGroup;
     
    public TextMeshProUGUI crewName;
    public TextMeshProUGUI crewLongName;

    public TextMeshProUGUI level;
    public TextMeshProUGUI maxLevel;

    public WebSprite portrait;
    public WebSprite fullBody;

    public Image portraitTint;
    /// <summary>
    /// Portrait tint used while the crew's ActiveStatus is anything other than Idle.
    /// </summary>
    public Color lockedColor = Color.gray;

    public Image colorBar;
    public Slider xpSlider;

    public TextMeshProUGUI traitTxt;
    public Color highlightTraitColor = Color.white;
    /// <summary>
    /// When true, BuildTraitText leaves out every trait not in the highlighted list instead of
    /// listing it uncolored.
    /// </summary>
    public bool filterUnhighlitedTraits;

    public SkillDisplay[] skillDisplays;

	/// <summary>
	/// Shown cumulatively by equipment rank in SetEquipment, which splits a maximum rank of 8
	/// across the borders.
	/// </summary>
	public CanvasGroup[] rankBorders;
    public RarityDisplay rarityDisplay;

    public Image[] tintableObjects;

    public TextMeshProUGUI statusText;

    public Image tiredBG;

    public Button moreInfoBtn;

    public TextMeshProUGUI overflowText;
    public TextMeshProUGUI overflowTimer;

    public BattleStat battleStatDisplay;

    public EquipmentSlotPrefab[] eqpSlots;

    public Button button;

    public Sprite pipIconFull;
    public Sprite pipIconEmpty;

    public ShipBattleActionButton battleAction;
    public TextMeshProUGUI battleActionTitle;

    public NotificationIcon crewNotification;
    /// <summary>
    /// Decides whether a non-idle crew shows the locked group and disables the button; the portrait
    /// tint ignores this flag.
    /// </summary>
    public bool showActiveStatus;

    Crew _crew;
    public Crew crew {
        get { return _crew; }
        // Listeners move only when a different crew is assigned, so reassigning the same crew
        // cannot subscribe twice, yet UpdateUI runs on every assignment and reassigning forces a
        // full redraw.
        set {
            if (_crew != value) {
                RemoveCrewChangedListener();
                RemoveCrewNotificationsChangedListener();
                RemoveItemCountChangedListener();

                _crew = value;

                AddCrewChangedListener();
                AddCrewNotificationsChangedListener();
                AddItemCountChangedListener();
            }

            UpdateUI();
        }
    }

    bool _selected;
    public bool selected {
        get { return _selected; }
        set {
            _selected = value;
            if (selectGroup != null) {
                selectGroup.SetVisible(_selected);
            }

            for (int i = 0; i < tintableObjects.Length; i++) {
                // Without a crew the rarity defaults to 1, the first entry of RarityColors,
                // because maxRarity is used 1-based.
                int rarity = _crew != null ? _crew.maxRarity : 1;
                Color c = _selected ? Color.white : UIConfig.UIColor.RarityColors[rarity-1];
                tintableObjects[i].color = c;
            }
        }
    }

    bool _equipped;
    public bool equipped {
        get { return _equipped; }
        set {
            _equipped = value;
            if (equippedGroup != null) {
                equippedGroup.SetVisible(_equipped);
            }

            for (int i = 0; i < tintableObjects.Length; i++) {
                int rarity = _crew != null ? _crew.maxRarity : 1;
                // Equipped cards turn BtnOrange rather than white; when both selected and equipped
                // are set, the later assignment decides the tint.
                Color c = _equipped ? UIConfig.UIColor.BtnOrange : UIConfig.UIColor.RarityColors[rarity -1];
                tintableObjects[i].color = c;
            }
        }
    }

    /// <summary>
    /// _updateTimes keeps OverflowCoroutine looping, and _overflowCoroutine holds the running
    /// instance so UpdateUI can stop it before starting another.
    /// </summary>
    bool _updateTimes;
    Coroutine _overflowCoroutine;
    Timestamp _timeStamp;

    List<string> highlightedTraits;

    /// <summary>
    /// True only when a notification icon is assigned; both notification subscriptions and
    /// UpdateNotifications depend on it.
    /// </summary>
    public bool DisplayNotifications
    {
        get { return this.crewNotification != null; }
    }

    void OnDisable() {
        RemoveCrewChangedListener();
        RemoveItemCountChangedListener();
        StopCoroutine(OverflowCoroutine());
    }

    /// <summary>
    /// The notifications subscription is dropped only on destroy, while the crew and item listeners
    /// are removed in OnDisable.
    /// </summary>
    void OnDestroy() {
        RemoveCrewNotificationsChangedListener();
    }

    void RemoveCrewChangedListener() {
        if (_crew != null) {
            _crew.Changed -= OnCrewChanged;
        }
    }

    void AddCrewChangedListener() {
        if (_crew != null) {
            _crew.Changed += OnCrewChanged;
        }
    }

    void AddCrewNotificationsChangedListener() {
        if (this.DisplayNotifications && this._crew != null) {
            _crew.NotificationsChanged += OnCrewNotificationsChanged;
        }
    }

    void RemoveCrewNotificationsChangedListener() {
        if (this.DisplayNotifications && this._crew != null) {
            _crew.NotificationsChanged -= OnCrewNotificationsChanged;
        }
    }

    /// <summary>
    /// Item counts only affect the equipment slots, so the character event is subscribed only when
    /// slots exist.
    /// </summary>
    void AddItemCountChangedListener() {
        if (_crew != null && eqpSlots != null) {
            Character character = Account.Instance.character;
            character.ItemCountChanged += OnItemCountChanged;
        }
    }

    void RemoveItemCountChangedListener() {
        Character character = Account.Instance.character;
        character.ItemCountChanged -= OnItemCountChanged;
    }

    public void UpdateUI() {
        // With no crew only the images are cleared; texts, groups and colors keep what the
        // previous crew left.
        if (crew == null) {
            if (portrait != null) {
                portrait.ImageRef = null;
            }
            if (fullBody != null) {
                fullBody.ImageRef = null;
            }

            return;
        }

        if (portrait != null && crew.portrait != null) {
            portrait.ImageRef = crew.portrait;
        }

        if (fullBody != null && crew.full_body != null) {
            fullBody.ImageRef = crew.full_body;
        }

        if (crewName != null) {
            crewName.text = crew.shortName;
        }

        if (crewLongName != null) {
            crewLongName.text = crew.name;
        }

        if (selectGroup != null) {
            selectGroup.SetVisible(_selected);
        }

        if (lockedGroup != null && showActiveStatus) {
            lockedGroup.SetVisible(crew.ActiveStatus != CrewActiveStatus.Idle);
        }

        if (portraitTint != null) {
            if (crew.ActiveStatus != CrewActiveStatus.Idle) {
                portraitTint.color = lockedColor;
            } else {
                portraitTint.color = UIConfig.UIColor.White;
            }
        }

        if (overflowGroup != null) {
            // Any earlier countdown is stopped and its flag cleared before deciding again, so
            // switching crew never leaves two timers writing overflowTimer.
            if (_overflowCoroutine != null) {
                StopCoroutine(_overflowCoroutine);
                _overflowCoroutine = null;
            }
            _updateTimes = false;
            overflowGroup.SetVisible(!crew.Available);
            if (!crew.Available) {
                ShowOverflowInfo();
            }
        }

        if (button != null) {
            if (showActiveStatus && crew.ActiveStatus != CrewActiveStatus.Idle) {
                button.enabled = false;
            } else {
                button.enabled = true;
            }
        }

        if (battleStatDisplay != null) {
            battleStatDisplay.Set(crew.action.bonusType, crew.action.bonusAmount, false);
        }

        UpdateSkillDisplays(true);
        UpdateMutableCrewUI();
        UpdateNotifications();
        UpdateTraitUI();
    }

    /// <summary>
    /// Writes the first countdown at once, then sets _updateTimes before starting the coroutine
    /// because the loop checks that flag before its first wait.
    /// </summary>
    private void ShowOverflowInfo() {
        overflowText.text = LanguageManager.Get("CrewOverflow", this.crew.shortName);
        overflowTimer.text = crew.expiration.FormatSecondsFromNow();

        _updateTimes = true;
        _overflowCoroutine = StartCoroutine(OverflowCoroutine());
    }

    void UpdateDurationTime() {
        if (_updateTimes) {
            // Once the expiration completes the flag is cleared, which ends OverflowCoroutine
            // after this tick and leaves the last text shown.
            if (!crew.expiration.IsComplete) {
                overflowTimer.text = crew.expiration.FormatSecondsFromNow();
            } else {
                _updateTimes = false;
            }
        }
    }

    protected IEnumerator OverflowCoroutine() {
        while (_updateTimes) {
            yield return Yielders.Seconds(1f);
            UpdateDurationTime();
        }
    }

    void OnCrewChanged() {
        UpdateSkillDisplays(false);
        UpdateMutableCrewUI();
    }

    void OnCrewNotificationsChanged() {
        UpdateNotifications();
    }

    void OnItemCountChanged() {
        SetEquipment();
    }

    /// <summary>
    /// Fills the displays from crew.GetSkillEntries in order, hides displays beyond the number of
    /// entries, and turns value text TiredPink for a tired crew.
    /// </summary>
    void UpdateSkillDisplays(bool initial) {
        if (skillDisplays.Length < 1) {
            return;
        }

        SkillEntry[] entries = crew.GetSkillEntries();

        for (int i = 0; i < skillDisplays.Length; i++) {
            SkillDisplay display = skillDisplays[i];
            // A null display logs an error and stops the whole loop, so later displays keep their
            // previous state.
            if (display == null) {
                Debug.LogError("skill display is null", this);
                return;
            }

            if (i < entries.Length) {
                display.gameObject.SetActive(true);
                SkillEntry entry = entries[i];
                display.Set(entry);
            } else {
                display.gameObject.SetActive(false);
            }

            if (display.valueTxt != null) {
                display.valueTxt.color = crew.Tired ? UIConfig.UIColor.TiredPink : UIConfig.UIColor.White;
            }
        }
    }

    void UpdateMutableCrewUI() {
        if (level != null) {
            level.text = crew.level.ToString();
        }

        if (rarityDisplay != null) {
            rarityDisplay.SetRarity(crew.rarity, crew.maxRarity);
        }

        if (crew.Tired) {
            SetStatus("Tired");
        } else {
            SetStatus(null);
        }

        if (xpSlider != null) {
            // Progress is measured within the current level: with xp 150, current-level threshold
            // 100 and next-level threshold 200, the slider shows 50 / 100 = 0.5.
            int xp = crew.xp - crew.xpForCurrentLevel;
            int max = crew.xpForNextLevel - crew.xpForCurrentLevel;
            xpSlider.value = (float)xp / (float)max;
        }

        if (maxLevel != null) {
            maxLevel.text = LanguageManager.Get("MaxLevel") + crew.maxLevel;
        }

        if (_selected) {
            SetCardColor(Color.white);
        } else {
            // Indexing by maxRarity - 1 needs a maxRarity of at least 1, and this line also
            // replaces any equipped tint.
            SetCardColor(UIConfig.UIColor.RarityColors[_crew.maxRarity - 1]);
        }

        SetEquipment();
    }

    void UpdateTraitUI() {
        if (traitTxt != null) {
            traitTxt.text = BuildTraitText();
        }
    }

    /// <summary>
    /// Builds a comma-separated list of localized trait names, wrapping highlighted ones in a
    /// TextMeshPro color tag whose eight hex digits are the highlight color's RGBA bytes, FFFFFFFF
    /// for white.
    /// </summary>
    string BuildTraitText() {
        var buffer = new System.Text.StringBuilder();
        var server = ConfigFromServer.Instance;

        for (int i = 0; i < crew.traits.Count; i++) {
            string trait = crew.traits[i];
            string displayName = server.NameForTrait(trait);

            if (highlightedTraits != null && highlightedTraits.Contains(trait)) {
                Color32 clr = highlightTraitColor;
                displayName = string.Format("<#{0}{1}{2}{3}>{4}</color>", clr.r.ToString("X2"), clr.g.ToString("X2"), clr.b.ToString("X2"), clr.a.ToString("X2"), displayName);
            } else if (filterUnhighlitedTraits) {
                continue;
            }

            // The separator goes only between written names, so filtered traits leave no stray
            // commas.
            if (buffer.Length > 0) {
                buffer.Append(", ");
            }

            buffer.Append(displayName);
        }

        return buffer.ToString();
    }

    void UpdateNotifications() {
        if (this.DisplayNotifications) {
            // The alert shows only when a crew is set and CrewNotificationManager reports pending
            // notifications for it.
            bool hasData = _crew != null && CrewNotificationManager.instance.CrewHasNotifications(_crew);
            crewNotification.SetShriek(hasData);
        }
    }

    void SetEquipment() {
        if (eqpSlots == null) {
            return;
        }

        for (int i = 0; i < eqpSlots.Length; i++) {
            eqpSlots[i].SetSlot(crew, i);
        }

        if (rankBorders != null && rankBorders.Length > 0) {
            // With integer division, 4 borders give a step of 2, and border i shows when
            // equipmentRank exceeds 2 * i, so rank 3 lights borders 0 and 1; 3 borders also give a
            // step of 8 / 3 = 2.
            int maxRank = 8, amountPerBorder = maxRank / rankBorders.Length;
            for (int i = 0; i < rankBorders.Length; i++) {
                rankBorders[i].SetVisible(crew.equipmentRank > i * amountPerBorder );
            }
        }
    }

    public void SetCardColor(Color clr) {
        if (tintableObjects != null) {
            for (int i = 0; i < tintableObjects.Length; i++) {
                tintableObjects[i].color = clr;
            }

            // The tired background is updated only when tintableObjects is assigned, and it reads
            // crew, so a crew must be set.
            if (crew.Tired && tiredBG != null) {
                tiredBG.color = UIConfig.UIColor.TiredPink;
                tiredBG.gameObject.SetActive(true);
            } else if (!crew.Tired && tiredBG != null) {
                tiredBG.gameObject.SetActive(false);
            }
        }
    }

    public void HighlightTraits(List<string> traits) {
        highlightedTraits = traits;
        if (_crew != null) {
            UpdateTraitUI();
        }
    }

    /// <summary>
    /// Refreshes the current crew's skill displays and does nothing without a crew.
    /// </summary>
    public void HighlightSkills(Color color, params Skill[] skills) {
        if (_crew != null) {
            UpdateSkillDisplays(false);
        }
    }

    /// <summary>
    /// A null text hides the status group and clears the label; any other text, even an empty one,
    /// shows the group.
    /// </summary>
    public void SetStatus(string text) {
        if (text != null) {
        if (statusGroup != null) {
            statusGroup.SetVisible(true);
        }

        if (statusText != null) {
            statusText.text = text;
        }
        }
        else {
            if (statusGroup != null) {
                statusGroup.SetVisible(false);
            }

            if (statusText != null) {
                statusText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Writes one skill into the display at skillIndex, which must lie within skillDisplays,
    /// together with the crew's value for that skill from GetSkill.
    /// </summary>
    public void ShowSkillAtIndex(Skill skill, int skillIndex = 0) {

        if (skillDisplays.Length < 1) {
            return;
        }

        if (crew == null) {
            return;
        }

        skillDisplays[skillIndex].Set(skill, crew.GetSkill(skill));
    }
}
