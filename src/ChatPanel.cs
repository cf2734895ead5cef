/*
 * Full-screen chat panel that lists chat categories and shows the messages of the selected one.
 * Entering subscribes to game chat and history-complete notifications and shows a loader. Once
 * history arrives with a result other than "DBENGINE.GAME", the category list is built, the
 * chat-received listener is registered and the loader is hidden. Choosing a category stores its
 * channel and chat type in currentCategory and currentChatType, and both later updates and
 * outgoing messages rely on these. Exiting removes the listeners and subscriptions and destroys
 * every built item.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameNotificationChat;

public class ChatPanel : UIPanel {
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

	public CanvasGroup chatCategoryView;
	public CanvasGroup chatMessageView;
	public Button closeButton;

	public Button chatSendButton;

	public ChatContentCategoryPrefab contentCategoryItem;
	public ChatContentPlayerResponsePrefab playerResponseItem;
	public ChatContentTextItemPrefab incomingTextItem;

	public RectTransform categoryRoot;
	public RectTransform messageRoot;

	public string currentCategory;
    public string currentChatType;
	public InputField chatMessageInput;

	public LoadingServerPrefab loadingPrefab;

	/// <summary>
	/// Called by the notification singleton for each received chat. Only the open channel gets new
	/// messages appended in place; any other channel instead lets the HUD show that something new
	/// arrived.
	/// </summary>
	public void OnChatUpdate (MonoBehaviour owner, string channel, string chatType)
	{
		if(currentCategory == channel) {
			ViewChatContents (channel, "unread");
		} else {
			HUD hud = UIMgr.Instance.FindPanel<HUD> ();
			hud.OnChatUpdated ();
		}
	}

	/// <summary>
	/// A status of "read" fetches the channel's full history and clears the list first. Any other
	/// status fetches only new messages and appends them below what is already shown. The badge
	/// reset here is on the category whose channel equals currentCategory.
	/// </summary>
	public void ViewChatContents (string channel, string messageStatus)
	{
		for(int i = 0; i < categoryRoot.childCount; i++) {
			ChatContentCategoryPrefab chatItem = categoryRoot.GetChild (i).GetComponentInChildren<ChatContentCategoryPrefab>();
			if(chatItem.chatChannel == currentCategory) {
				chatItem.categoryNotification.SetCount (0);
			}
		}

		TalreRia.ChatMsg[] chatArray;
		if(messageStatus == "read") {
			chatArray = Chat.GetAllChats(channel);
			messageRoot.ClearChildren ();
		} else {
			chatArray = Chat.GetNewChats(channel);
		}

		for(int i = 0; i < chatArray.Length; i++) {
			// The first message parameter must hold the sender as JSON; messages without it are
			// logged and not shown.
			if (chatArray [i].messageParams != null && chatArray [i].messageParams.Length > 0) {
				var member = new ChatMember ();
				System.Collections.Generic.IDictionary<string, object> memberDict = MiniJSON.Json.Deserialize (chatArray [i].messageParams [0]) as System.Collections.Generic.IDictionary<string, object>;
				JsonSerializable.Deserialize (member, memberDict);

				// Messages whose sender id equals the local account's dbid use the player-response
				// prefab, which takes no member; all others get the parsed sender.
				if (chatArray [i].sourceDbid == Account.Instance.dbid) {
					ChatContentPlayerResponsePrefab playerResponse = Instantiate (playerResponseItem);
					playerResponse.Set (chatArray [i]);
					playerResponse.transform.SetParent (messageRoot);
					playerResponse.transform.Reset ();
				} else {
					ChatContentTextItemPrefab incomingMessage = Instantiate (incomingTextItem);
					incomingMessage.Set (chatArray [i], member);
					incomingMessage.transform.SetParent (messageRoot);
					incomingMessage.transform.Reset ();
				}
			} else {
				Debug.LogError ("ChatMsg: ERROR with chat message. No member information provided!");
			}

		}
	}

	/// <summary>
	/// Opens a specific conversation: it sets the current channel and type, then loads that
	/// channel's full history.
	/// </summary>
	public void ShowChat (TalreRia.ChatInfo info)
	{
		currentCategory = info.channel;
        currentChatType = info.chatType;
		ViewChatContents (info.channel, "read");
	}

	private void PopulateCategories ()
	{
		categoryRoot.ClearChildren ();

        var chatInfoList = Chat.GetChatList();
		for(int i = 0; i < chatInfoList.Count; i++) {
			ChatContentCategoryPrefab categoryItem = Instantiate (contentCategoryItem);
			categoryItem.Set (chatInfoList [i]);
			categoryItem.transform.SetParent (categoryRoot);
			categoryItem.transform.Reset ();

			// The lambda captures the per-iteration categoryItem, so each button selects its own
			// category.
			categoryItem.categoryButton.onClick.AddListener(
				() => {
					SetMessageView(categoryItem);
				}
			);

			// Categories that the notification singleton reports as game chat are selected
			// automatically; if several qualify, the last one in the list ends up selected.
			if(SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.IsGameChat(categoryItem.chatType)) {
				SetMessageView(categoryItem);
			}
		}
        chatInfoList.Clear();
	}

	/// <summary>
	/// Marks only the given item as selected, then rebuilds the message list from the full history
	/// of its channel.
	/// </summary>
	private void SetMessageView (ChatContentCategoryPrefab categoryItem)
	{
		for(int i = 0; i < categoryRoot.childCount; i++) {
			ChatContentCategoryPrefab temp = categoryRoot.GetChild (i).GetComponentInChildren<ChatContentCategoryPrefab>();
			temp.SetSelected(temp == categoryItem);
		}

		messageRoot.ClearChildren ();
		currentCategory = categoryItem.chatChannel;
        currentChatType = categoryItem.chatType;
		ViewChatContents (categoryItem.chatChannel, "read");
	}

	private void SendChatMessage (string inputMessage)
	{
		// Empty input is ignored. Otherwise the field is cleared whether or not
		// EnsureCharacterName allowed the send.
		if (inputMessage != string.Empty) {
			
			if (Account.Instance.character.EnsureCharacterName (this)) {
                string message = inputMessage;
                string channel = currentCategory;
                string chatType = currentChatType;
                Chat.SendChat(channel, chatType, message);
			}

			chatMessageInput.text = string.Empty;
		}
	}

	/// <summary>
	/// A result of "DBENGINE.GAME" is ignored, so the loader keeps running until some other result
	/// arrives.
	/// </summary>
	private void HistoryCompleted (string result) {
        if(result != "DBENGINE.GAME") {
            PopulateCategories();
            SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.AddChatReceivedListener(OnChatUpdate);
            loadingPrefab.Stop();
            loadingPrefab.gameObject.SetActive(false);
        }
	}

	protected override void OnEnter ()
	{
		base.OnEnter ();
		SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.AddHistoryCompleteListener(HistoryCompleted);
		SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.SubscribeToGameChat();
		loadingPrefab.gameObject.SetActive (true);
		loadingPrefab.Play ();
		// With no current category, incoming chats go to the HUD until a category is selected.
		currentCategory = string.Empty;
        currentChatType = string.Empty;

		// onEndEdit is replaced rather than added to, so repeated entries never stack submit
		// handlers. The send and close button listeners are removed again in OnExit.
		InputField.SubmitEvent submitEvent = new InputField.SubmitEvent();
        submitEvent.AddListener(SendChatMessage);
        chatMessageInput.onEndEdit = submitEvent;

		chatSendButton.onClick.AddListener (
			() => { SendChatMessage(chatMessageInput.text); }
		);

		closeButton.onClick.AddListener(
			() => { UIMgr.Instance.TogglePanel(GetType()); }
		);
	}

	protected override void OnExit ()
	{
		SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.RemoveHistoryCompleteListener(HistoryCompleted);
		for (int i = 0; i < categoryRoot.childCount; i++) {
			// Each category item gets Cleanup before the children are destroyed below.
			categoryRoot.GetChild (i).GetComponentInChildren<ChatContentCategoryPrefab>().Cleanup();
		}
		SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.UnsubscribeFromGameChat();
		SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.RemoveChatReceivedListener(OnChatUpdate);
		chatSendButton.onClick.RemoveAllListeners ();
		closeButton.onClick.RemoveAllListeners ();

		categoryRoot.ClearChildren ();
		messageRoot.ClearChildren ();

		base.OnExit ();
	}

	/// <summary>
	/// Sender details parsed from a message's first parameter, mapping the JSON keys id,
	/// display_name and crew_avatar.
	/// </summary>
	public class ChatMember : JsonSerializable.ISerializable
	{
		public int player_id;
		public string displayName;
		public CrewAvatar crewAvatar;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize ("id", ref player_id);
			s.Serialize ("display_name", ref displayName);
			s.Serialize ("crew_avatar", ref crewAvatar);
		}
	}
}
