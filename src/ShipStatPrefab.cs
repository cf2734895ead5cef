/*
 * Shows a stat as a row of point images, with base points in their stored colours and bonus points
 * highlighted orange after them. An icon is chosen by stat and weapon type. The stored point
 * colours are captured on first use and restored on each call, so highlights from earlier calls do
 * not stick.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TelveVia;

public class ShipStatPrefab : MonoBehaviour
{
    public enum BattleStatType
    {
        ATTACK,
        DEFENSE,
        MOVEMENT,              
    }
    
    [System.Serializable]
    public class StatIconSprites
    {
        public Sprite attackProjectile;
        public Sprite attackEnergy;
        public Sprite attackHybrid;
        public Sprite defense;
        public Sprite movement;
    }
    
    public Image statIcon;
    public StatIconSprites statSprites;
    public Image[] statPoints = new Image[5];
    
    public int statValue { get; private set; }
    public int statBonus { get; private set; }    

    private Color[] pointColors;
    
    public void Set(BattleStatType type, int value, int bonus = 0, BattleWeaponType weapon = BattleWeaponType.Both)
    {
        statValue = value;
        statBonus = bonus;        

        // Captures the inspector colours on first use, unless SetColor ran first and already
        // filled the array.
        if(pointColors == null)
        {
            pointColors = new Color[statPoints.Length];
            for(int i = 0; i < statPoints.Length; i++)
            {
                pointColors[i] = statPoints[i].color;
            }
        }

        for(int i = 0; i < statPoints.Length; i++)
        {
            statPoints[i].color = pointColors[i];
            statPoints[i].gameObject.SetActive(i < statValue);
        }

        // The bonus is capped to the free points. Example: 5 points, value 3 and bonus 4 give
        // boost 2, lighting points 3 and 4 orange.
        var boost = 0;
        // clean up, enable bonus
        if(statPoints.Length - value <= bonus)
        {
            boost = statPoints.Length - value;
        }
        else
        {
            boost = bonus;
        }

        // Fills from the highest bonus index downward, covering indices value to value + boost -
        // 1.
        while(boost > 0)
        {
            int _temp = statValue - 1 + boost;
            statPoints[_temp].gameObject.SetActive(true);
            statPoints[_temp].color = UIConfig.UIColor.HighlightOrange;
            boost--;
        }

        // Set Stat Icon
        if(type == BattleStatType.ATTACK)
        {   
            // Phaser gives the energy icon and torpedo the projectile icon; anything else,
            // including Both, gives the hybrid icon.
            if(weapon == BattleWeaponType.Phaser)
            {
                statIcon.sprite = statSprites.attackEnergy;
            }
            else if(weapon == BattleWeaponType.Torpedo)
            {
                statIcon.sprite = statSprites.attackProjectile;
            }
            else
            {
                statIcon.sprite = statSprites.attackHybrid;
            }
        }
        else if(type == BattleStatType.DEFENSE)
        {
            statIcon.sprite = statSprites.defense;
        }
        else if(type == BattleStatType.MOVEMENT)
        {
            statIcon.sprite = statSprites.movement;
        }
    }
    
    /// <summary>
    /// Also overwrites the stored point colours, so later Set calls restore base points to this
    /// colour instead of the inspector colours.
    /// </summary>
    public void SetColor(Color c)
    {
        if(pointColors == null)
        {
            pointColors = new Color[statPoints.Length];
        }
        for(int i = 0; i < statPoints.Length; i++)
        {
            pointColors[i] = c;
            statPoints[i].color = c;
        }
        statIcon.color = c;
    }    
}
