/*
 * A ship card filled either from an owned ship or from a schematic blueprint together with a
 * collected count. Both paths end in UpdateShipInfo, which writes name, flavour text, rarity pips,
 * stats and action slots from the shared ship data. Most UI references are null-checked, so the
 * same component serves layouts that omit some parts. CleanUp empties texts and images so the card
 * can be reused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShipPreviewItem : MonoBehaviour 
{
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI descriptionTxt;
    public TextMeshProUGUI countTxt;
    public TextMeshProUGUI labelTxt;
    public TextMeshProUGUI selectText;
    public Image sliderFill;
    public Slider slider;
    public WebSprite schematic;
    public WebSprite shipIcon;
    public Button infoBtn;
    public Button selectBtn;

    public CanvasGroup schematicGroup;
    public CanvasGroup currentShipGroup;

    public BattleStat shieldStat;
    public BattleStat hullStat;
    public BattleStat attackStat;
    public BattleStat accuracyStat;
    public BattleStat evasionStat;
    public TextMeshProUGUI advancedStats;

    public RarityDisplay rarityDisplay;

    public ShipBattleActionDisplay[] actions;

    /// <summary>
    /// Owned-ship path: hides the schematic group and works out whether this is the account's
    /// current ship.
    /// </summary>
    public void Set(Ship ship)
    {
        if (ship != null)
        {
            if (schematicGroup != null)
            {
                schematicGroup.SetVisible(false);
            }

            // The current ship gets the 'current' label, its highlight group and a disabled select
            // button; any other ship gets the select label.
            bool isCurrentShip = ship.id == Account.Instance.character.currentShipId;
            if (selectText != null)
            {
                selectText.text = isCurrentShip ? LanguageManager.Get("ShipCurrent") : LanguageManager.Get("ShipSelect");
            }

            if (currentShipGroup != null)
            {
                currentShipGroup.SetVisible(isCurrentShip);
            }

            if (selectBtn != null)
            {
                selectBtn.interactable = !isCurrentShip;
            }

            if (schematic != null)
            {
                schematic.ImageRef = ship.schematicIcon;
            }

            UpdateShipInfo(ship);
        }
    }

    /// <summary>
    /// Schematic path: count is how many schematics are held and info.cost how many are needed.
    /// showDetails chooses between a store or build button and a plain select button.
    /// </summary>
    public void Set(ShipSchematicInfo info, int count, bool showDetails)
    {
        if (info != null)
        {
            if (schematicGroup != null)
            {
                schematicGroup.SetVisible(true);
            }

            if (schematic != null)
            {
                schematic.ImageRef = info.icon;
            }

            int cost = info.cost;
            // Gray when count is short of cost, orange otherwise; the same colour goes to the
            // count text, label and slider fill. Example: count 3, cost 10 gives gray and '3/10'.
            Color color = cost > count ? UIConfig.UIColor.Gray : UIConfig.UIColor.Orange;
            if (selectBtn != null)
            {
                selectBtn.interactable = true;
                // Short with details: the button label leads to the store panel. Short without
                // details: select is disabled. Enough schematics: the label reads build, or select
                // stays enabled.
                if (count < cost)
                {
                    if (showDetails)
                    {
                        selectText.text = LanguageManager.Get("GetSchematics");
                        selectBtn.onClick.AddListener(delegate{
                            UIMgr.Instance.GotoPanel(typeof(StoreFront));
                        });
                    }
                    else
                    {
                        selectText.text = LanguageManager.Get("ShipSelect");
                        selectBtn.interactable = false;
                    }
                }
                else
                {
                    if (showDetails)
                    {
                        selectText.text = LanguageManager.Get("BuildShip");
                    }
                    else
                    {
                        selectText.text = LanguageManager.Get("ShipSelect");
                        selectBtn.interactable = true;
                    }
                }
            }

            if (countTxt != null)
            {
                countTxt.color = color;
                countTxt.text = count + "/" + cost;
            }

            if (labelTxt != null)
            {
                labelTxt.color = color;
            }

            if (sliderFill != null)
            {
                sliderFill.color = color;
            }

            if (slider != null)
            {
                // The slider spans 0 to cost, so a full bar means enough schematics. A count above
                // cost is clamped by the slider.
                slider.minValue = 0;
                slider.maxValue = cost;
                slider.value = count;
            }

            UpdateShipInfo(info.ship);
        }
    }

    /// <summary>
    /// Clears texts, images and every action slot; the rarity display and stat widgets keep their
    /// last values.
    /// </summary>
    public void CleanUp()
    {
        if (nameTxt != null)
        {
            nameTxt.text = null;
        }

        if (descriptionTxt != null)
        {
            descriptionTxt.text = null;
        }

        if (shipIcon != null)
        {
            shipIcon.ImageRef = null;
        }

        if (countTxt != null)
        {
            countTxt.text = null;
        }

        if (schematic != null)
        {
            schematic.ImageRef = null;
        }

        if (advancedStats != null)
        {
            advancedStats.text = null;
        }

        for (int i = 0; i < actions.Length; i++)
        {
            actions[i].Set(null);
        }
    }

    /// <summary>
    /// Both card paths call this, so an owned ship and a schematic's ship show the same details.
    /// </summary>
    private void UpdateShipInfo(ShipInfo ship)
    {
        if (nameTxt != null)
        {
            nameTxt.text = ship.name;
        }

        if (descriptionTxt != null)
        {
            descriptionTxt.text = ship.flavor;
        }

        if (rarityDisplay != null)
        {
            // Passing rarity as both values shows only filled pips, as many as the ship's rarity.
            rarityDisplay.SetRarity(ship.rarity, ship.rarity);
        }

        if (shipIcon != null)
        {
            shipIcon.ImageRef = ship.icon;
        }

        if (shieldStat != null)
        {
            shieldStat.Set(BattleStat.StatType.Shields, ship.shields);
        }
        
        if (hullStat != null)
        {
            hullStat.Set(BattleStat.StatType.Hull, ship.hull);
        }
       
        if (attackStat != null)
        {
            // Attack, accuracy and evasion ask for the condensed form with the stat name; shields
            // and hull use the defaults.
            attackStat.Set(BattleStat.StatType.Attack, ship.attack,
                showCondensed: true, showName: true);
        }
        
        if (accuracyStat != null)
        {
            accuracyStat.Set(BattleStat.StatType.Accuracy, ship.accuracy,
                showCondensed: true, showName: true);
        }

        if (evasionStat != null)
        {
            evasionStat.Set(BattleStat.StatType.Evasion, ship.evasion,
                showCondensed: true, showName: true);
        }

        if (advancedStats != null)
        {
            advancedStats.text = ship.GetAdvancedStatString();
        }

        // Fills action slots in order from the ship's actions and sets slots past the end to null.
        // A ship with more actions than slots shows only the first ones.
        for (int i = 0; i < actions.Length; i++)
        {
            if (ship.actions.Length > i)
            {
                actions[i].Set(ship.actions[i]);
            }
            else
            {
                actions[i].Set(null);
            }
        }
    }
}
