/*
 * Shows floating damage numbers for WeaponHit results using a fixed pool of ShipBattleAttackText
 * labels. SetupDamageText builds the pool under a parent, replacing any earlier pool.
 * GenerateTextFromHit takes labels in turn through ActivateText: one for shield damage, and one
 * for hull damage delayed by 0.3 seconds, or an evade label when both are zero. When more labels
 * are requested than the pool holds, the next label in the rotation is restarted even if it is
 * still showing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using TelveVia;
public class ShipBattleAttackTextManager : MonoBehaviour
{
    public int DamageTextPoolSize;
    public ShipBattleAttackText textPrefab;
    int attackListIndex;
    List<ShipBattleAttackText> attackList = new List<ShipBattleAttackText>();

    /// <summary>
    /// These colours are read from UIConfig when the component is constructed.
    /// </summary>
    Color hullStart = UIConfig.UIColor.BattleHullBase;
    Color hullEnd   = UIConfig.UIColor.BattleHullClear;

    Color shieldStart = UIConfig.UIColor.BattleShieldBase;
    Color shieldEnd   = UIConfig.UIColor.BattleShieldClear;

    Color evadeStart = UIConfig.UIColor.BattleOtherBase;
    Color evadeEnd = UIConfig.UIColor.BattleShieldClear;

    StringBuilder builder = new StringBuilder(10);

    public void Start()
    {
        // Forces the shield and hull start colours to full opacity, whatever alpha the config
        // holds; the evade start colour keeps its configured alpha.
        shieldStart.a = 1f;
        hullStart.a = 1f;
    }

    public void SetupDamageText(Transform parent)
    {
        // attackList starts as an empty list, so the first call also goes through
        // RemoveDamageText, which has nothing to destroy.
        if (attackList != null)
        {
            RemoveDamageText();
        }

        attackList = new List<ShipBattleAttackText>();
        attackListIndex = 0;

        for (int i = 0; i < DamageTextPoolSize; i++)
        {
            var text = Instantiate(textPrefab);            
            text.name = "damage" + i;
            text.transform.parent = parent;
            attackList.Add(text);
        }
    }

    public void RemoveDamageText()
    {
        if (attackList == null) return;
        
        // Counts down from the original size and removes the first element each time, so every
        // label is destroyed. Afterward the list is null, so ActivateText logs an error until
        // SetupDamageText runs again.
        for (int i = attackList.Count; i > 0; i--)
        {
            ShipBattleAttackText text = attackList[0];
            attackList.Remove(text);
            Destroy(text.gameObject);
        }
        attackList = null;

    }

    /// <summary>
    /// A hit with both shield and hull damage produces two labels at the same position, with the
    /// hull label starting 0.3 seconds later.
    /// </summary>
    public void GenerateTextFromHit(WeaponHit hit, Vector3 pos)
    {
        if (hit == null) return;

        // Generate Shield Text
        if (hit.shieldDamage > 0)
        {
            var damageShield = ActivateText();
            if (damageShield != null)
            {                
                string display = BuildString(hit.shieldDamage, hit);
                damageShield.StartText(pos, display, shieldStart, shieldEnd, duration: 1.3f);
            }
        }

        // Generate Hull Text
        if (hit.hullDamage > 0)
        {
            var damageHull = ActivateText();
            if (damageHull != null)
            {
                string display = BuildString(hit.hullDamage, hit);
                damageHull.StartText(pos, display, hullStart, hullEnd, duration: 1.3f, delay: 0.3f);
            }
        }

        // Generate Evade Text
        if (hit.hullDamage == 0 && hit.shieldDamage == 0)
        {
            var evaded = ActivateText();
            if (evaded != null)
            {
                evaded.StartText(pos, LanguageManager.Get("AttackTextEvade"), evadeStart, evadeEnd, duration: 1.3f);
            }

        }
    }

    string BuildString(int damage, WeaponHit hit)
    {
        // One builder is reused and cleared for each call; for example, a critical hit of 25 gives
        // "-25" followed by a space and the critical suffix.
        builder.Length = 0;
        builder.Append("-");
        builder.Append(damage);
        if (hit != null && hit.critical)
        {
            string suffix = LanguageManager.Get("AttackTextCritical");
            if (!string.IsNullOrEmpty(suffix))
            {
                builder.Append(" " + suffix);
            }
        }
        else if (hit != null && damage == 0)
        {
            string suffix = LanguageManager.Get("AttackTextEvade");
            if (!string.IsNullOrEmpty(suffix))
            {
                return suffix;
            }
        }

        return builder.ToString();
    }

    public ShipBattleAttackText ActivateText()
    {
        if (attackList == null)
        {
            Debug.LogError("ShipBattleAttackText:ActivateText: null attackList");
            return null;
        }

        // Wraps around the pool, so a pool of 3 hands out indices 0, 1, 2, 0 and so on.
        if (attackListIndex >= attackList.Count)
        {
            attackListIndex = 0;
        }
        var damage = attackList[attackListIndex];
        attackListIndex++;
        return damage;
    }
}
