/*
 * Fills a popup that describes one ship-battle unit action, places it next to a given screen
 * position, and can offer an engage button that runs a caller's callback. Set writes every widget
 * from the action: the name, with the crew member's short name in front for crew actions, the
 * cooldown and duration, the stat bonus, and for crew actions a block listing that crew member's
 * ship bonuses and whether a required skill is present. Start wires both dismiss buttons to
 * ClosePreview, which clears the action and any confirm listeners before closing. EnableClose can
 * hide both dismiss buttons, and the engage button appears only when a callback is supplied.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class ActionPreviewPopup : UIPanel {
    /// <summary>
    /// Assigned by Set and reset to null by ClosePreview, so it is null after the popup has been
    /// dismissed that way.
    /// </summary>
    public NewShipBattle.UnitAction currentAction { get; private set; }

    public RectTransform rect;
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI conditionTxt;
    public BattleStat statDisplay;
    public TextMeshProUGUI cooldownTxt;
    public TextMeshProUGUI advancedTxt;
    public Image attackImg;
    public Sprite iconTorpedo;
    public Sprite iconPhaser;
    public Sprite iconHybrid;
    public GameObject conditionObj;
    public GameObject buttonContainer;
    public Button engageBtn;
    public Button closeBtn;
    public Image arrowImg;
    public Image arrowImg2;
    public TextMeshProUGUI arrowText;
    public Button overlayBtn;
    public Button confirmBtn;
    public WebSprite conditionStatusIcon;
    public ShipBattleActionDisplay actionIcon;

    [Header("Ability UI")]
    public GameObject abilityObj;
    public RectTransform abilityItemRoot;
    public ShipBattleAbilityItem abilityItemPrefab;
    public TextMeshProUGUI abilityProcTxt;
    public Image abilityTriggerBg;
    public TextMeshProUGUI abilityTriggerTxt;
    public Image abilityCondBg;
    public WebSprite abilityCondIcon;
    public TextMeshProUGUI abilityCondTxt;

    [Header("Colors")]
    public Color cTriggered;
    public Color cNotTriggered;
    public Color cConditionMet;
    public Color cConditionNotMet;
    public Color cTriggeredTitleTxt;
    public Color cTriggeredTitleLtTxt;
    public Color cTriggeredBodyTxt;
    public Color cNotTriggeredTitleTxt;
    public Color cNotTriggeredBodyTxt;

    /// <summary>
    /// Puts this panel on the inner popup layer managed by UIMgr.
    /// </summary>
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.PopupInner; } }
    public bool isOpen { get; private set; }

    void Start() {
        currentAction = null;
        closeBtn.onClick.AddListener(ClosePreview);
        overlayBtn.onClick.AddListener(ClosePreview);
    }

    /// <summary>
    /// Clears the confirm button's listeners so a stale callback cannot fire after the popup is
    /// reopened for another action.
    /// </summary>
    public void ClosePreview() {
        currentAction = null;
        confirmBtn.onClick.RemoveAllListeners();
        Close();
    }

    /// <summary>
    /// Tints both arrow images with the same colour and sets the callout label; Set never calls
    /// this, so callers apply it themselves after Set.
    /// </summary>
    public void SetCallout(string text, Color color) {
        arrowImg.color = color;
        arrowImg2.color = color;
        arrowText.text = text;
    }

    /// <summary>
    /// Shows or hides the close button and the background overlay together, so the two dismiss
    /// routes always stay in the same state.
    /// </summary>
    public void EnableClose(bool enableClose) {
        closeBtn.gameObject.SetActive(enableClose);
        overlayBtn.gameObject.SetActive(enableClose);
    }

    /// <summary>
    /// Subtracting (0, -70, 0) moves the panel 70 units above pos; for example, pos.y 200 puts it
    /// at 270. The panels that hide both extra sections start inactive here, and no later code in
    /// this method turns them back on.
    /// </summary>
    public void Set(NewShipBattle.UnitAction action, Vector3 pos, System.Action onEngage = null, bool enableClose = true, Skill skill = Skill.none) {
        currentAction = action;

        //set position
        rect.position = pos - new Vector3(0, -70, 0);

        //populate with info
        if (actionIcon != null) actionIcon.Set(action);

        if (nameTxt != null) {
            // The crew lookup runs only for crew actions; if the crew member isn't found, the
            // plain action name is shown without a prefix.
            var crew = action.isCrew ? Account.Instance.character.FindCrew(action.crewId) : null;
            nameTxt.text = crew == null ? action.name : (crew.shortName + ": " + action.name);
        }

        conditionObj.SetActive(false);
        abilityObj.SetActive(false);

        if (cooldownTxt != null) {
            // Initial and repeat cooldown go into one localized line, and duration goes on the
            // next line.
            cooldownTxt.text = LanguageManager.Get("sbActionCooldown", action.initialCooldown, action.cooldown) + " \n" + LanguageManager.Get("sbActionDuration", action.duration);
        }

        if (advancedTxt != null) {
            // details starts as the bare header text; the visibility test below compares against
            // this same string to tell whether anything was appended.
            var details = LanguageManager.Get("sbEquipmentBonus");

            var crew = action.isCrew ? Account.Instance.character.FindCrew(action.crewId) : null;
            if (crew != null) {

                //check for bonus eligibility
                if (skill != Skill.none) {
                    // A crew member with zero or negative value in the required skill gets a "not
                    // active" note naming that skill, and the text turns red; otherwise it is
                    // blue.
                    if (crew.GetSkillValue(skill) <= 0) {
                        details += LanguageManager.Get("sbNotActive");
                        details += LanguageManager.Get("sbRequiresCrew", LanguageManager.Get(skill.ToString()));
                        advancedTxt.color = UIConfig.UIColor.RedIncomplete;
                    }
                    else advancedTxt.color = UIConfig.UIColor.Blue;
                }
                else advancedTxt.color = UIConfig.UIColor.Blue;

                // Every crew path appends at least this newline, so details for a found crew
                // member never equals the bare header.
                details += "\n";

                if (crew.shipBonus.accuracy > 0) details += "<b>" + LanguageManager.Get("sbAccuracy") + ":</b> +" + crew.shipBonus.accuracy + "    ";
                if (crew.shipBonus.critBonus > 0) details += "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> +" + crew.shipBonus.critBonus + "    ";
                if (crew.shipBonus.critChance > 0) details += "<b>" + LanguageManager.Get("sbCritChance") + ":</b> +" + crew.shipBonus.critChance + "   ";
                if (crew.shipBonus.evasion > 0) details += "<b>" + LanguageManager.Get("sbEvasion") + ":</b> +" + crew.shipBonus.evasion + "   ";

                // When all four bonuses are exactly zero, the player is prompted to equip items
                // instead of being shown an empty list.
                if (crew.shipBonus.evasion == 0 && crew.shipBonus.critChance == 0 && crew.shipBonus.critBonus == 0 && crew.shipBonus.accuracy == 0)
                    details += LanguageManager.Get("sbEquipItems");
            }

            advancedTxt.text = details;

            // Non-crew actions always hide the block. Crew actions show it only if text was
            // appended, which in practice means the crew member was found.
            advancedTxt.gameObject.SetActive(action.isCrew ? (details != LanguageManager.Get("sbEquipmentBonus")) : false);
        }

        if (statDisplay != null) {
            statDisplay.Set(action.bonusType, action.bonusAmount, false);
        }

        // No new confirm listener is added here, so the confirm button stays inert until a caller
        // attaches one after Set.
        confirmBtn.onClick.RemoveAllListeners();

        //do we show close?
        EnableClose(enableClose);

        if (buttonContainer != null) {
            engageBtn.onClick.RemoveAllListeners();
            // The engage container appears only when a callback exists; the old engage listeners
            // were removed first, so repeated Set calls never stack handlers.
            buttonContainer.SetActive(onEngage != null);
            // The callback runs before Close, so it can still read currentAction, because Close
            // does not go through ClosePreview.
            if (onEngage != null) engageBtn.onClick.AddListener(() => { onEngage(); Close(); });
        }
    }
}
