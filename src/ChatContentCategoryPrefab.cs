/*
 * Fills one entry in the chat category list from a ChatInfo and keeps its unread badge in step
 * with Notification. Set stores the channel and type and picks a title by type. For every type
 * except global chat, Set also registers UpdateChatCount as a chat-received listener, which
 * Cleanup removes. ToggleRemoveChat shows or hides a remove button, and clicking it asks
 * Notification to drop the private chat with privateChatDBID.
 */
using UnityEngine;
using TMPro;
using TalreRia;
using UnityEngine.UI;

public class ChatContentCategoryPrefab : MonoBehaviour {

    public TextMeshProUGUI chatCategoryTitle;
    public Button categoryButton;
    public string chatChannel;
    public string chatType;
    public NotificationIcon categoryNotification;
    public CanvasGroup selectedGroup;
    public long privateChatDBID;
    public Button removeChatBtn;
    public CanvasGroup removeChatGroup;

    public void Cleanup() {
        // unregister
        Notification.instance.RemoveChatReceivedListener(UpdateChatCount);
    }

    void RemoveChat() {
        Notification.instance.RemovePrivateChat(privateChatDBID);
    }

    public void ToggleRemoveChat() {
        // The group's alpha is the only state read here: zero counts as hidden, so one call shows
        // the button and wires RemoveChat, and the next hides it and strips every click listener.
        if (removeChatGroup.alpha == 0) {
            removeChatGroup.SetVisible(true);
            removeChatBtn.onClick.AddListener(RemoveChat);
        } else {
            removeChatGroup.SetVisible(false);
            removeChatBtn.onClick.RemoveAllListeners();
        }
    }

    public void SetSelected(bool isSelected = false) {
        selectedGroup.SetVisible(isSelected);
    }

	/// <summary>
	/// The arguments are ignored; any received message triggers a recount for this entry's own
	/// chatChannel.
	/// </summary>
	void UpdateChatCount(MonoBehaviour owner, string channel, string chatType) {
		this.categoryNotification.SetCount(Notification.instance.NewChatsCount(this.chatChannel));
	}

    public void Set(ChatInfo chatInfo) {
        chatChannel = chatInfo.channel;
        chatType = chatInfo.chatType;

        if (chatType == "DBENGINE.GAME") {
            // global chat
            chatCategoryTitle.text = LanguageManager.instance.GetValue("GlobalChatName");
        } else if (chatType == "FLEET.OFFICER") {
            Notification.instance.AddChatReceivedListener(UpdateChatCount);
            // fleet officer chat
            chatCategoryTitle.text = string.Format(LanguageManager.instance.GetValue("FleetOfficerChat"), chatInfo.chatName);
        } else if (chatType == "FLEET.GENERAL") {
            Notification.instance.AddChatReceivedListener(UpdateChatCount);
            // fleet general chat
            chatCategoryTitle.text = string.Format(LanguageManager.instance.GetValue("FleetGeneralChat"), chatInfo.chatName);
        } else {
            // private chat
            Notification.instance.AddChatReceivedListener(UpdateChatCount);
            // Any type not matched above is treated as a private chat and titled with the raw chat
            // name, unlocalized.
            chatCategoryTitle.text = chatInfo.chatName;
        }

        // Sets the badge at once so unread messages from before the listener existed are counted;
        // for global chat this is the only update.
        categoryNotification.SetCount( Notification.instance.NewChatsCount( chatChannel ) );
    }
}
