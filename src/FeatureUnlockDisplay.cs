/*
 * Shows a lock overlay with a localized "unlocks at level N" label while the character is below
 * the unlock level of a chosen feature. It re-checks whenever the character's level changes.
 */
using TMPro;
using UnityEngine;

public class FeatureUnlockDisplay : MonoBehaviour
{
    public TextMeshProUGUI levelUnlockText;

    public CanvasGroup unlockCanvasGroup;

    string _featureUnlockSymbol;

    private void Start()
    {
        Refresh();

        // Subscribed here and removed in OnDestroy, so a destroyed display no longer receives
        // level changes.
        Account.Instance.character.LevelChanged += OnLevelChanged;
    }

    private void OnDestroy()
    {
        Account.Instance.character.LevelChanged -= OnLevelChanged;
    }

    public void SetFeatureUnlock(string featureUnlockSymbol)
    {
        _featureUnlockSymbol = featureUnlockSymbol;
        Refresh();
    }

    /// <summary>
    /// Always hides the overlay first. It is shown again only when a feature symbol is set and the
    /// character's level is below that feature's unlock level. Example: level 5 with an unlock
    /// level of 10 shows the label formatted with 10. Level 10 or higher, or a null symbol, leaves
    /// it hidden.
    /// </summary>
    private void Refresh()
    {
        unlockCanvasGroup.SetVisible(false);

        if (_featureUnlockSymbol != null)
        {
            var level = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature(_featureUnlockSymbol);

            if (Account.Instance.character.level < level)
            {
                if (levelUnlockText != null)
                {
                    string labelTemplate = LanguageManager.instance.GetValue("FeatureUnlockLabel");
                    string label = string.Format(labelTemplate, level);
                    levelUnlockText.text = label;
                }
                unlockCanvasGroup.SetVisible(true);
            }
        }
    }
    
    private void OnLevelChanged()
    {
        Refresh();
    }
}
