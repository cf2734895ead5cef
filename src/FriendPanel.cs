/*
 * Shows the friend list and incoming friend requests, and sends invites by numeric id or by text.
 * OnEnter wires the buttons, subscribes to the friend summary's load event and requests the
 * summary. When that event fires, both lists are rebuilt: friends from the summary and requests
 * from a mailbox query. OnExit removes those listeners and children, so reopening does not stack
 * duplicate handlers. The add-friend popup rewires its own two buttons each time it opens.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class FriendPanel : UIPanel {
	public TextMeshProUGUI playerName;
	public TextMeshProUGUI onlineFriendCount;

	//Buttons
	public Button addButton;
	public Button removeButton;
	public Button closeButton;
	public Button backButton;

	//Panels
	public CanvasGroup friendRequestGroup;
	public RectTransform friendRequestRoot;
	public FriendRequestItemPrefab friendRequestPrefab;

	public CanvasGroup friendListGroup;
	public RectTransform friendListRoot;
	public FriendListItemPrefab friendItemPrefab;

	public CanvasGroup addFriendPopupGroup;
	public CanvasGroup addFriendResponseGroup;

	public Button addFriendSendBtn;
	public Button addFriendCloseBtn;

	public InputField addFriendInputField;
	public TextMeshProUGUI addFriendResponseText;

	public override UIMgr.LayerNames Layer {
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	//Register for call back events
	protected override void OnEnter() {
		// The lists are drawn only when OnFriendsLoaded fires; the success callback of GetFriends
		// does nothing itself.
		base.OnEnter();
		closeButton.onClick.AddListener(Close);
		backButton.onClick.AddListener(() => {
			Close();
			UIMgr.Instance.GotoPanel(typeof(MenuPanel));
		});

		// Pairs with the -= in OnExit; without it, each reopen would add another handler.
		Account.Instance.friendInfo.OnFriendsLoaded += OnFriendUpdated;
		addButton.onClick.AddListener(AddFriend);
		removeButton.onClick.AddListener(RemoveFriend);
		
		//Get Friend Summary.
		FriendMessages.GetFriends((success) => {
		}, (error) => {
			HandleErrors(error, "Friend List");
		});	
	}
	
	//deregister call back events.
	protected override void OnExit(){
		base.OnExit();
		// Matches the AddListener calls in OnEnter; without this, a second open would close or
		// navigate twice per click.
		backButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		addButton.onClick.RemoveAllListeners();
		removeButton.onClick.RemoveAllListeners();
		friendListRoot.ClearChildren();
		friendRequestRoot.ClearChildren();
		Account.Instance.friendInfo.OnFriendsLoaded -= OnFriendUpdated;
	}

	void Start() {
		// Clears any children left on the roots before the first display.
		friendListRoot.ClearChildren();
		friendRequestRoot.ClearChildren();
	}
	
	private void OnFriendUpdated() {
		DisplayFriendRequests();
		DisplayFriends();		
	}

	public void DisplayFriendRequests() {
		// The request group stays hidden and inactive unless the mailbox reply holds at least one
		// received friend-invite message.
		friendRequestGroup.SetVisible(false);
		friendRequestGroup.gameObject.SetActive(false);
		
		//Send off a message request for friend request as mail message type.
		MailboxMessages.ListWithBody("received","SOCIAL.FRIEND.INVITE",0, 100, (response) => {
			Mailbox.ListBodyResponse modResponse = new Mailbox.ListBodyResponse();
			response.DeserializeInto(modResponse);

			//Auto hide friend request group if there are no friend request.
			if(modResponse.msgs.Count > 0){
				friendRequestGroup.gameObject.SetActive(true);
				// Old request items are cleared only when new ones exist; with zero messages the
				// group simply stays hidden.
				friendRequestRoot.ClearChildren();
				friendRequestGroup.SetVisible(true);	
			}
			
			for (int i = 0; i < modResponse.msgs.Count; i++) {
				Mailbox.MessageDetails details = modResponse.msgs[i];
				FriendRequestItemPrefab request = Instantiate(friendRequestPrefab);
				request.Set(details);
				request.transform.SetParent(friendRequestRoot);
				request.transform.Reset();
			}
			
		},ErrorPanel.DoStandardErrorUnlockUI);
	}
	
	public void DisplayFriends() {
		// Example: 3 friends online out of 10 shows "3/10"; rows are then rebuilt from scratch.
		friendListRoot.ClearChildren();
		Friend.Summary summary = Account.Instance.friendInfo;
		
		//Get the amount of friends that are online
		onlineFriendCount.text = summary.friendsOnline.Count.ToString() + "/" + summary.friends.Count.ToString();		

		for (int i = 0; i < summary.friends.Count; i++) {
			FriendListItemPrefab item = Instantiate(friendItemPrefab);
			item.Set(summary.friends[i]);
			item.transform.SetParent(friendListRoot);
			item.transform.Reset();
		}
	}
	
	//Popup Request
	private void SendFriendRequest() {
		//Input is valid from the friend request popup
		if (!String.IsNullOrEmpty(addFriendInputField.text)) {
			long id;
			// Text that parses as a long, such as "12345", is sent as an id invite; anything else,
			// such as "abc", goes to the text overload. Empty input shows a red warning instead.
			bool isInt = long.TryParse(addFriendInputField.text, out id);
			
			//Send off friend request based on ID
			if(isInt){
				FriendMessages.InviteFriend(id, (response) => {
					//Mark as invite can been sent
					addFriendInputField.text = String.Empty;
					addFriendResponseText.text = LanguageManager.Get("FriendRequestSent");
					addFriendResponseText.color = UIConfig.UIColor.GreenComplete;
					addFriendResponseGroup.SetVisible(true);
				},  (error) => {
					HandleErrors(error, "Friend Request");
				});
			}else{
				FriendMessages.InviteFriend(addFriendInputField.text, (success) => {
					//Mark as invite can been sent
					addFriendInputField.text = String.Empty;
					addFriendResponseText.text = LanguageManager.Get("FriendRequestSent");
					addFriendResponseText.color = UIConfig.UIColor.GreenComplete;
					addFriendResponseGroup.SetVisible(true);
				}, (error) => {
					HandleErrors(error, "Friend Request");
				});		
			}			
		}else{
			addFriendResponseText.text = LanguageManager.Get("FriendEnterTextWarning");
			addFriendResponseText.color = UIConfig.UIColor.RedIncomplete;
			addFriendResponseGroup.SetVisible(true);
		}
	}

	//Errors will be handled here.
	void HandleErrors(NetMsg.Response errorResponse, string title){           				
		// Unlocks the UI before showing the error, whose message is parsed from the response.
		UIMgr.Instance.IsUILocked = false;				
		string message = TalreRia.ErrorHandlingUtil.ParseResponseErrors(errorResponse, "error"); 
		ErrorPanel.DoStandardError(title, message, null, null);
	}

	//Close the Friend Request popup
	private void CloseFriendPopup() {	
		addFriendPopupGroup.SetVisible(false);
		// The send and close listeners are removed here and added again by AddFriend.
		addFriendSendBtn.onClick.RemoveAllListeners();
		addFriendCloseBtn.onClick.RemoveAllListeners();
	}

	//Allow player to user UID and add a friend.
	private void AddFriend() {
		// The popup opens only when EnsureCharacterName returns true; listeners are removed before
		// being added so repeated opens don't stack handlers.
		if (Account.Instance.character.EnsureCharacterName(this)) {
			addFriendPopupGroup.SetVisible(true);
			addFriendCloseBtn.onClick.RemoveAllListeners();
			addFriendSendBtn.onClick.RemoveAllListeners();
			addFriendCloseBtn.onClick.AddListener(CloseFriendPopup);
			addFriendSendBtn.onClick.AddListener(SendFriendRequest);				
		}
	}

	private void RemoveFriend() {
		// Toggles removal mode on every friend row currently under the list root.
		FriendListItemPrefab[] friends = friendListRoot.GetComponentsInChildren<FriendListItemPrefab>();
		for (int i = 0; i < friends.Length; i++) {
			friends[i].ToggleFriendRemoval();
		}
	}
}
