/*
 * Full-screen mailbox panel. Entering it wires the close button and calls ShowMail, which clears
 * the list, requests received messages with bodies for a list of reasons, and makes one button per
 * message. Opening a message runs DisplayContents to fill in the subject, sender, body and
 * rewards. ShowButtons then wires confirm and dismiss by the message reason. Every accept or deny
 * response calls ShowMail again, so the list reloads and the content area returns to the
 * select-a-message prompt.
 */
using UnityEngine;
using UnityEngine.UI;
public class MailPanel : UIPanel {
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }
	public MailItemPrefab mailItemPrefab;
    public TMPro.TextMeshProUGUI messageSubject;
    public TMPro.TextMeshProUGUI messageSender;
    public TMPro.TextMeshProUGUI messageBody;
    public TMPro.TextMeshProUGUI confirmButtonText;
    public TMPro.TextMeshProUGUI dismissButtonText;
    public Button confirmButton;
    public Button dismissButton;
    public Button closeButton;
    public CanvasGroup dismissBtnGroup;
    public CanvasGroup confirmBtnGroup;
    public CanvasGroup rewardsGroup;
	public RectTransform mailItemRoot;
    public RewardScrollView scrollView;
    public LayoutElement messageBodyBox;
    public CanvasGroup messageContentsGroup;
    public TMPro.TextMeshProUGUI emptyContentsMessage;
    public CanvasGroup emptyMessageGroup;

    //This method sets up the confirm and dismiss buttons for the message reason
    private void ShowButtons(long msgID, string reason)
    {
        // Dismiss stays hidden unless the reason is a social accept, gift or invite.
        bool hasRewards = false;
        bool hideDismiss = true;

        //remove any old listeners
        dismissButton.onClick.RemoveAllListeners();
        // ShowButtons runs each time a message is opened. Clearing first stops an earlier
        // message's id handlers from also firing.
        confirmButton.onClick.RemoveAllListeners();

        //set confirm text and click
        switch (reason)
        {
                //social message types
            case "SOCIAL.GUILD.ACCEPT":
            case "SOCIAL.GIFT":
            case "SOCIAL.GUILD.INVITE":
                {
                    confirmButtonText.text = LanguageManager.Get("Accept");
                    confirmButton.onClick.AddListener(() =>
                    {
                        //mark done
                        MailboxMessages.Accept(msgID, (response) => { ShowMail(); }, ErrorPanel.DoStandardErrorUnlockUI);
                    });

                    //set cancel text and click
                    dismissButtonText.text = LanguageManager.Get("Dismiss");
                    hideDismiss = false;
                    dismissButton.onClick.AddListener(() =>
                    {
                        //mark done
                        MailboxMessages.Deny(msgID, (response) => { ShowMail(); }, ErrorPanel.DoStandardErrorUnlockUI);
                    });
                    break;
                }
            case "SYSTEM":
            case "SYSTEM.INFO":
            case "SOCIAL.GUILD.INFO":
                {
                    confirmButtonText.text = LanguageManager.Get("Confirm");
                    confirmButton.onClick.AddListener(() =>
                    {
                        // Confirming informational mail sends the same Deny call used by the
                        // social dismiss button, then reloads the list.
                        MailboxMessages.Deny(msgID, (response) => { ShowMail(); }, ErrorPanel.DoStandardErrorUnlockUI);
                    });
                    break;
                }
            case "LEAGUE.LEAGUEREWARD":
                {
                    confirmButtonText.text = LanguageManager.Get("Claim");
                    confirmButton.onClick.AddListener(() =>
                    {
                        MailboxMessages.Accept(msgID, (response) => { ShowMail(); }, ErrorPanel.DoStandardErrorUnlockUI);
                    });
                    hasRewards = true;
                    break;
                }

            case "GAME.REWARD":
                {
                    confirmButtonText.text = LanguageManager.Get("Claim");
                    confirmButton.onClick.AddListener(() =>
                    {
                        MailboxMessages.Accept(msgID, (response) => { ShowMail(); }, ErrorPanel.DoStandardErrorUnlockUI);
                    });
                    hasRewards = true;
                    break;
                }

        }

        // For a reason not in the switch, the confirm button keeps its old text and has no
        // listener, and dismiss is hidden.
        UIExtensions.SetVisible(dismissBtnGroup, !hideDismiss);
        // This only turns the rewards group on, never off. A reward reason forces it on, otherwise
        // DisplayContents' choice stands.
        rewardsGroup.gameObject.SetActive(hasRewards || rewardsGroup.gameObject.activeSelf);

    }

    private void DisplayContents(Mailbox.MessageDetails openedMailItem)
    {

        //show the message contents
        if (messageContentsGroup.alpha == 0f)
        {
            // An alpha of 0 means the placeholder is showing, so the first open swaps in the
            // content area.
            UIExtensions.SetVisible(messageContentsGroup, true);
            UIExtensions.SetVisible(emptyMessageGroup, false);
            emptyContentsMessage.text = string.Empty;
        }
        
        messageSubject.text = openedMailItem.subject;
        // An empty sender name gets a localized default sender line instead of "From" plus a name.
        if (openedMailItem.fromScreenName == string.Empty)
        {
            messageSender.text = LanguageManager.Get("FromStarfleet");
        }
        else
        {
            messageSender.text = LanguageManager.Get("From") + openedMailItem.fromScreenName;
        }
        messageBody.text = openedMailItem.body;

        //hide or show the reward group
        if (openedMailItem.rewardDetails != null)
		{
			rewardsGroup.gameObject.SetActive(true);
            scrollView.Set(openedMailItem.rewardDetails.rewards.ToArray(), true, true);
		} else {
			rewardsGroup.gameObject.SetActive(false);
		}

        // League rewards read expires as seconds from now and show the end as local "yyyy-MM-dd
        // HH:mm", so 3600 shows the time an hour ahead. The subject and body come from
        // rewardDetails, which this branch needs to be present.
        if (openedMailItem.reason == "LEAGUE.LEAGUEREWARD")
        {
            System.DateTime now = System.DateTime.Now;
            System.DateTime endDate = now.AddSeconds((double)openedMailItem.expires);
            string displayDate = endDate.ToString("yyyy-MM-dd HH:mm");
            messageSubject.text = openedMailItem.rewardDetails.subtitle;
            messageBody.text = openedMailItem.rewardDetails.info + " " + LanguageManager.Get("ClaimBefore") + " " + displayDate;
        }

        //show the actions that can be taken based on the reason
        ShowButtons(openedMailItem.msgId, openedMailItem.reason);

	}
	
    private void ShowMail()
    {
        UIExtensions.SetVisible(messageContentsGroup, false);
        emptyContentsMessage.text = LanguageManager.Get("MailboxSelectMessage");
        UIExtensions.SetVisible(emptyMessageGroup, true);

        // Clears the old buttons before the request, so the list is empty until the response
        // arrives.
        mailItemRoot.ClearChildren();
        MailboxMessages.ListWithBody("received", "SYSTEM,SOCIAL.GIFT,SOCIAL.GUILD,LEAGUE.LEAGUEREWARD,GAME.REWARD", 0, 100, (response) =>
        {
            var msgDetails = new Mailbox.ListBodyResponse();
            response.DeserializeInto(msgDetails);
            //check if all of the mails are there
            if (msgDetails.msgs.Count != Account.Instance.mailboxCounts.received)
            {
        MailboxMessages.RefreshCounts();
    	}

			if (msgDetails.msgs.Count == 0)
			{
                UIExtensions.SetVisible(messageContentsGroup, false);
                emptyContentsMessage.text = LanguageManager.Get("NoCommunicationsDisplay");
                UIExtensions.SetVisible(emptyMessageGroup, true);

            }


                // mailItem is declared inside the loop, so each click listener opens its own
                // message.
                for (int i = 0; i < msgDetails.msgs.Count; i++)
			{
				var mailItem = msgDetails.msgs[i];
				var mailBtn = Instantiate(mailItemPrefab);
				mailBtn.Set(mailItem);
				mailBtn.transform.SetParent(mailItemRoot);
				mailBtn.transform.Reset();
				mailBtn.openMailButton.onClick.AddListener(() =>
				{
					DisplayContents(mailItem);
				});
			}
        }, ErrorPanel.DoStandardErrorUnlockUI);

    }
    protected override void OnEnter()
    {
        base.OnEnter();
        // Added on every enter and removed in OnExit, so one listener is attached per visit.
        closeButton.onClick.AddListener(() =>
        {
            UIMgr.Instance.TogglePanel(this.GetType());
        });

        ShowMail();
    }
    protected override void OnExit()
    {
        base.OnExit();
        // Removes the message buttons on exit. The next enter rebuilds them through ShowMail.
        mailItemRoot.ClearChildren();
        closeButton.onClick.RemoveAllListeners();
    }

    // Use this for initialization
    void Start()
    {

    }
}
