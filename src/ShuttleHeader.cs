/*
 * Shows the shuttle bay count as shuttles in progress over owned bays, and lets the player buy
 * another bay through a confirmation popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShuttleHeader : MonoBehaviour
{
    public TextMeshProUGUI shuttleBayCount;
    public Button purchaseShuttleBayButton;

    /// <summary>
    /// These start at -1 so that the first Update with a character always writes the label; after
    /// that the text changes only when either count changes.
    /// </summary>
    private int numInProgress = -1;
    private int numBays = -1;

    private void Start()
    {
        purchaseShuttleBayButton.onClick.AddListener(ConfirmShuttleBayPurchase);
    }

    private void Update()
    {
        Character character = Account.Instance.character;
        if (character == null) return;

        int inProgress = character.NumShuttlesInProgress();
        int bays = character.shuttleBays;
        if (this.numInProgress != inProgress || this.numBays != bays)
        {
            this.numInProgress = inProgress;
            this.numBays = bays;
            this.shuttleBayCount.text = string.Format("{0}/{1}", inProgress, bays);
        }
    }

    public void ConfirmShuttleBayPurchase()
    {
        ConfirmationPopupPanel.Build()
            .Title("Purchase Shuttle Bay?")
            .Message("Would you like to purchase an additional shuttle bay?")
            .UseBigConfirm(false)
            .OnConfirm(OnPurchaseShuttleBay)
            .Show();
    }

    /// <summary>
    /// The success callback does nothing here; failures go to the standard error panel.
    /// </summary>
    private void OnPurchaseShuttleBay()
    {
        ShuttleMessages.PurchaseShuttleBay((NetMsg.Response response) =>
        {
        }, new NetMsg.CallbackDelegate(ErrorPanel.DoStandardError));
    }
}
