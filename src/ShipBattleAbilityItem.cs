/*
 * Holds references to an ability's status icon and description text only.
 */
using UnityEngine;
using TMPro;
using TelveVia;

public class ShipBattleAbilityItem : MonoBehaviour
{
    public WebSprite statusIcon;
    public TextMeshProUGUI description;
}
