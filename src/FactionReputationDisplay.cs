/*
 * Fills a faction reputation widget from a Faction and the server's faction config. It finds the
 * current reputation bucket for the label, the next bucket for the upcoming level, and the
 * percentage toward that next bucket. Most widget references are optional and skipped when
 * unassigned. The travel button opens a travel confirmation popup to the faction's home place, and
 * it closes the character, shuttle bay and dispute panels when travel succeeds.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FactionReputationDisplay : MonoBehaviour
{
    public WebSprite factionImage;
    public TextMeshProUGUI factionNameTxt;
    public Slider reputationSlider;
    public TextMeshProUGUI reputationLabel;
    public TextMeshProUGUI minText;
    public TextMeshProUGUI maxText;
    public Button travelButton;
    public TextMeshProUGUI currentpercentageText;
    public TextMeshProUGUI nextFactionLevel;
    public ItemDisplay nextFactionRewardItem;

    Faction _faction;

    private void Start()
    {
        if (travelButton != null)
        {
            travelButton.onClick.AddListener(OnTravel);
        }
    }

    /// <summary>
    /// Stores the faction for OnTravel, so Set must be called before the travel button is used.
    /// </summary>
    public void Set(Faction faction, bool showMinMax = true) 
    {
        _faction = faction; 
        var conf = ConfigFromServer.Instance.factionConfig;

        if (reputationSlider != null) 
        {
            // The slider first gets the raw reputation. When the percentage text exists, the
            // slider is later given the percentage instead.
            reputationSlider.value = faction.reputation; 
        }

        if (factionImage != null)
        {
            factionImage.ImageRef = faction.reputation_icon;
        }

        var bucket = conf.FindReputationBucket(faction.reputation);

        if (factionNameTxt != null)
        {
            factionNameTxt.text = faction.name;
        }
        
        // Falls back to "Unknown" when no bucket matches the reputation.
        reputationLabel.text = bucket != null ? bucket.name : "Unknown";
        
        if (minText != null && maxText != null) 
        {
            if (showMinMax)
            {
                // The ends of the scale are labelled with the names of the first and last
                // configured buckets.
                minText.text = conf.reputationBuckets.First().name;
                maxText.text = conf.reputationBuckets.Last().name;
            }
            else
            {
                minText.text = string.Empty;
                maxText.text = string.Empty;
            }
        }

        var nav = _faction.FindHomePlace();
        
        if (travelButton != null) 
        {
            // Travel is allowed only when the faction has a home place and the character is not
            // already at that place's symbol.
            travelButton.interactable = nav != null && nav.symbol != Account.Instance.character.location.place;
        }
        
        if(currentpercentageText != null)
        {
            var percentage = conf.PercentageTowardNextReputationBucket(faction.reputation);
            currentpercentageText.text = Convert.ToString(percentage) + '%';

            if(reputationSlider != null)
            {
                reputationSlider.value = percentage;
            }
        }
        
        if(nextFactionLevel != null)
        {
            var nextBucket = conf.FindNextReputationBucket(faction.reputation);
            if (nextBucket != null)
            {
                nextFactionLevel.gameObject.SetActive(true);
                nextFactionLevel.text = nextBucket.name;
            }
            else
            {
                // Hidden when there is no next bucket.
                nextFactionLevel.gameObject.SetActive(false);
            }
        }
    }

    public void OnTravel()
    {
        NavMap.Place navPlace = _faction.FindHomePlace();
        TravelConfirmationPopup.Build()
            .Destination(navPlace)
            .OnComplete((success) => {
                if (success) {
                    UIMgr.Instance.ClosePanel<CharacterPanel>();
                    UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
                    UIMgr.Instance.ClosePanel<DisputePanel>();
                }
            })
            .Show();
    }
}
