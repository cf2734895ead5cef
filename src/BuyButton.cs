/*
 * Fills a purchase button's action label and cost line. Set builds the cost text and icon from a
 * Cost, and hides both when there is no cost or the amount is zero. The SetManual overloads take
 * the text and icon directly and always show the cost text. actionTxt and costImage are optional,
 * while Set uses costTxt unchecked.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyButton : MonoBehaviour {
    public TMPro.TextMeshProUGUI actionTxt;
    public TMPro.TextMeshProUGUI costTxt;
    public WebSprite costImage;
    public Button button;

    public void Set(string actionTitle, Cost cost = null)
    {
        if(actionTxt != null)
        {
            actionTxt.text = actionTitle;
        }
        if (cost != null)
        {
            // A zero amount is treated like no cost, so a free item shows only its title.
            if(cost.Amount == 0)
            {
                costTxt.gameObject.SetActive(false);
                if(costImage != null)
                {
                    costImage.gameObject.SetActive(false);
                }
            }
            else
            {
                costTxt.gameObject.SetActive(true);
                costTxt.text = cost.Amount + " " + cost.CurrencyLocalizedShortName;
                if(costImage != null)
                {
                    costImage.gameObject.SetActive(true);
                    // Resets the icon tint to white before assigning the currency icon.
                    costImage.ImageCom.color = Color.white;
                    costImage.ImageRef = cost.CurrencyIconRef;
                }
            }
        }
        else
        {
            costTxt.gameObject.SetActive(false);
            if(costImage != null)
            {
                costImage.gameObject.SetActive(false);
            }
        }
    }

    public void SetManual(string actionTitle, int amount, ImageRef icon, string currencyName)
    {
        if (actionTxt != null)
        {
            actionTxt.text = actionTitle;
        }
        if (costTxt != null)
        {
            costTxt.gameObject.SetActive(true);
            costTxt.text = amount + " " + currencyName;
        }
        if (costImage != null)
        {
            // The icon's active state is not changed here, so it stays however an earlier Set left
            // it.
            costImage.ImageRef = icon;
        }
    }

    public void SetManual(string actionTitle, string amountTxt, ImageRef icon = null)
    {
        if (actionTxt != null)
        {
            actionTxt.text = actionTitle;
        }
        if (costTxt != null)
        {
            costTxt.gameObject.SetActive(true);
            costTxt.text = amountTxt;
        }
        if (costImage != null)
        {
            costImage.ImageRef = icon;
        }
    }
}
