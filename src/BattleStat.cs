/*
 * Shows one stat as an icon plus a text label. The StatType overload can convert a raw value to
 * condensed units through the server ship config, and shows the icon only in condensed mode. The
 * CondensedStatType overload shows a bonus with a "+" prefix, or in combined mode adds the ship's
 * own condensed base value and shows the total. Icons are looked up by sprite name in one atlas,
 * and types without a mapping get "question_icon".
 */
using TMPro;
using UnityEngine;

public class BattleStat : MonoBehaviour {
    public WebSprite icon;
    public TMPro.TextMeshProUGUI label;

    public enum StatType
    {
        Shields = 1,        //shields on the ship
        Hull = 2,           //hull of the ship
        Attack = 3,         //offense of a ship
        Evasion = 4,        //evade of a ship
        Accuracy = 5,       //to-hit
        CritChance = 6,     //chance of critical
        CritBonus = 7,      //multiplier for critical
        AttacksPerSecond = 8,   //how many attacks happen per second
        ShieldRegen = 9,        //how fast the shields regen
    }

    public void Set(StatType type, int value, bool showCondensed = true, bool showName = true)
    {
        // Conversion happens only in condensed mode. The next lines hide the icon whenever the raw
        // value is shown.
        int val = (showCondensed) ? ConfigFromServer.Instance.ship.RawToCondensed(value) : value;
        icon.ImageRef = new ImageRef(SpriteNameForType(type), "atlas_stt_icons_info");
        icon.gameObject.SetActive(showCondensed);
        if(showCondensed)
        {
            label.text = val.ToString();
        }
        else
        {
            if(showName)
            {
                // The localisation key is "sb" plus the enum name, for example "sbAccuracy",
                // followed by the value.
                label.text = string.Format("{0}: {1}", LanguageManager.Get("sb" + type.ToString()), val);
            }
            else
            {
                label.text = val.ToString();
            }
        }
        
    }
    public void Set(NewShipBattle.CondensedStatType type, int value, bool showCombined = false, Ship ship = null)
    {
        int val = value;
        // Only Accuracy, Attack and Evasion add a ship base value. When showCombined is true but
        // ship is null, the bare value is shown without the "+".
        if(showCombined && ship != null)
        {
            if(type == NewShipBattle.CondensedStatType.Accuracy)
            {
                val = val + ConfigFromServer.Instance.ship.RawToCondensed(ship.accuracy);
            }
            else if(type == NewShipBattle.CondensedStatType.Attack)
            {
                val = val + ConfigFromServer.Instance.ship.RawToCondensed(ship.attack);
            }
            else if (type == NewShipBattle.CondensedStatType.Evasion)
            {
                val = val + ConfigFromServer.Instance.ship.RawToCondensed(ship.evasion);
            }
        }


        icon.ImageRef = new ImageRef(SpriteNameForType(type), "atlas_stt_icons_info");
        icon.gameObject.SetActive(true);
        if(showCombined)
        {
            label.text = val.ToString() ;
        }
        else
        {
            label.text = "+" + val.ToString();
        }
        
    }

    private string SpriteNameForType(NewShipBattle.CondensedStatType type)
    {
        switch(type)
        {
            case NewShipBattle.CondensedStatType.Accuracy:
                return "sb_accuracy";
            case NewShipBattle.CondensedStatType.Attack:
                return "sb_torpedo_attack";
            case NewShipBattle.CondensedStatType.Evasion:
                return "sb_evasion";
        }

        // Any condensed type other than the three listed falls back to this icon.
        return "question_icon";
    }
    private string SpriteNameForType(StatType type)
    {
        switch (type)
        {
            case StatType.Accuracy:
                return "sb_accuracy";
            case StatType.Attack:
                return "sb_torpedo_attack";
            case StatType.AttacksPerSecond:
                return "sb_phaser_torpedo_attack";
            case StatType.CritBonus:
                return "sb_crit_bonus";
            case StatType.CritChance:
                return "sb_crit_chance_increase";
            case StatType.Evasion:
                return "sb_evasion";
            case StatType.Hull:
                return "ship_icon";
            case StatType.ShieldRegen:
                return "sb_shield_regeneration";
            case StatType.Shields:
                return "sb_shields";
        }

        return "question_icon";
    }
}
