/*
 * Holds an insignia image and button reference; Set currently performs no work.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FleetIngsigniaButtonPrefab : MonoBehaviour
{
    public WebSprite insigniaImage;
    public Button insigniaButton;

    public void Set()
    {
    }
}
