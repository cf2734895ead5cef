/*
 * Shows credits, merits and dilithium at the top of a screen and wires up their buttons. Open
 * subscribes to the money and VIP level events and adds click listeners. Close, through Cleanup,
 * removes them, so each Open needs a matching Close or Cleanup to keep listeners from stacking.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TopHudBar : MonoBehaviour
{
    #region gui binding

    public TextMeshProUGUI creditsTxt, meritsTxt, dilithiumTxt;
    public Button creditsBtn, meritsBtn, dilithiumBtn;
    public CanvasGroup overlayGroup, mainGroup;
    public PlayerInfoContainer playerContainer;

    #endregion

    public void Open(bool isInteractable = true)
    {
        UIExtensions.SetVisible(mainGroup, true);
        // The overlay group is shown only when the bar should not be interactive.
        UIExtensions.SetVisible(overlayGroup, !isInteractable);

        Account.Instance.OnVipLevelChange += OnVipLevelChange;

        if (creditsBtn != null)
            creditsBtn.onClick.AddListener(() =>
            {
                PurchasePopupPanel.OpenExchange(Currency.Nonpremium, string.Empty);
            });

        if (meritsBtn != null)
            meritsBtn.onClick.AddListener(() =>
            {
                // Merits are not bought here. The popup explains how to earn them, and its confirm
                // button opens the daily activity panel.
                ConfirmationPopupPanel.Build()
                    .TTitle("PremiumEarnable")
                    .TMessage("MeritAcquisition")
                    .ConfirmText("Daily Missions")
                    .CancelText(LanguageManager.Get("Okay"))
                    .OnConfirm(() =>
                    {
                        DailyActivityPanel panel = UIMgr.Instance.FindPanel<DailyActivityPanel>();
                        panel.Open();
                    })
                    .Show();
            });

        if (dilithiumBtn != null)
            dilithiumBtn.onClick.AddListener(() =>
            {                
                // The currency store opens only when RmtEnabled returns true; otherwise an
                // unavailable notice is shown.
                if (Account.Instance.RmtEnabled())
                {
                    CurrencyStorePanel.OpenCurrency();
                }
                else
                {
                    ConfirmationPopupPanel.Build()
                        .Title("Unavailable")
                        .TMessage("DilithiumShortageBetaMessage")
                        .UseBigConfirm(true)
                        .ConfirmText(LanguageManager.Get("Okay"))
                        .Show();
                }
            });

        // Called once so the labels are current before the first money change event arrives.
        UpdateMoney();
        Account.Instance.OnMoneyChange += UpdateMoney;
    }

    public void Close()
    {
        UIExtensions.SetVisible(mainGroup, false);
        UIExtensions.SetVisible(overlayGroup, false);

        Cleanup();
    }

    public void Cleanup()
    {
        Account.Instance.OnMoneyChange -= UpdateMoney;
        Account.Instance.OnVipLevelChange -= OnVipLevelChange;

        // Skips unassigned buttons, matching the null checks in Open.
        foreach (Button button in new[] { creditsBtn, meritsBtn, dilithiumBtn })
            if (button != null)
                button.onClick.RemoveAllListeners();
    }
    
    private void UpdateMoney()
    {
        Account account = Account.Instance;

        creditsTxt.text = account.money.ToString();
        meritsTxt.text = account.premiumEarnable.ToString();
        dilithiumTxt.text = account.premiumPurchasable.ToString();
    }

    private void OnVipLevelChange()
    {
        Account account = Account.Instance;

        // Announces the new level by formatting the VipLevelUp string with the account's current
        // vipLevel.
        NotificationPopupPanel.Build()
            .Icon(new ImageRef("diplomacy_skill", "atlas_stt_icons_info"))
            .Title(string.Format(LanguageManager.Get("VipLevelUp"), account.vipLevel))
            .Show();
    }
}
