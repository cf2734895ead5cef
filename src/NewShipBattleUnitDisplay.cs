/*
 * Shows a unit's shield and hull as two ShipBattleBar bars, plus an optional name label. Set sizes
 * both bars to the spec's maxima and fills them, and later updates animate toward the new values.
 */
using UnityEngine;
using UnityEngine.UI;
using TelveVia;
using TMPro;

public class NewShipBattleUnitDisplay : MonoBehaviour
{
    private const float ANIMATE_TIME = 0.75f;

    public ShipBattleBar shieldBar;
    public ShipBattleBar hullBar;
    public RectTransform statusRoot;
    public ShipBattleStatusIcon statusIconPrefab;

    public TextMeshProUGUI characterName;

    public void Set(NewShipBattle.UnitSpec spec)
    {
        shieldBar.SetMax(spec.maxShields);
        hullBar.SetMax(spec.maxHull);      
        // Assigning value sets both current and previous, so the bars start full with no delta
        // strip.
        shieldBar.value = spec.maxShields;
        hullBar.value = spec.maxHull;
    }

    public void SetName(string name)
    {
        // The name label is optional and may be left unassigned.
        if (characterName != null)
        {
            characterName.text = name;
        }
    }

    public void UpdateShields(int shields)
    {
        shieldBar.AnimateTo(shields);
    }

    public void UpdateHull(int hull)
    {
        hullBar.AnimateTo(hull);
    }
}
