/*
 * Renders one incoming friend request with a sender name and avatar, the time sent, and accept,
 * dismiss and inspect actions. Accept and dismiss send the mailbox message id to the server. On
 * success, both destroy the row and make the friend panel redisplay its requests and friends. A
 * player id of -1 means there is no player to inspect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendRequestItemPrefab : MonoBehaviour
{
    public TextMeshProUGUI friendName;
    public CrewAvatarDisplay friendAvatar;
    /// <summary>
    /// Starts at -1 and stays there when the request has no player attached, which disables
    /// inspection.
    /// </summary>
    private int _playerId = -1;
    public TextMeshProUGUI timeSent;
    public Button acceptButton;
    public Button dismissButton;
    private long requestMsgID;
    public CanvasGroup acceptedGroup;
    public CanvasGroup declinedGroup;
    public CanvasGroup buttonGroup;

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the cleanup lines after it still
    /// run on this object. The friend panel is refreshed so that both lists reflect the accepted or
    /// denied request.
    /// </summary>
    private void DestroyRequestItem()
    {
        Destroy(this.gameObject);
        FriendPanel friendPanel = UIMgr.Instance.FindPanel<FriendPanel>();
        friendPanel.DisplayFriendRequests();
        friendPanel.DisplayFriends();
        acceptButton.onClick.RemoveAllListeners();
        dismissButton.onClick.RemoveAllListeners();
        friendAvatar.button.onClick.RemoveAllListeners();
        friendAvatar.crewAvatar = null;
        _playerId = -1;
    }

    private void AcceptRequest()
    {
        MailboxMessages.Accept(requestMsgID,
        delegate (NetMsg.Response a) 
        {
            DestroyRequestItem();
        },
        ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void DismissRequest()
    {
        MailboxMessages.Deny(requestMsgID,
        delegate (NetMsg.Response a)
        {
            DestroyRequestItem();
        },
        ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void InspectPlayer()
    {
        if (_playerId != -1)
        {
            LoginMessages.PlayerInspect(_playerId, 
                delegate (NetMsg.Response success)
                {
                    PlayerPublic data = new PlayerPublic();
                    success.DeserializeInto("player", data);
                    UIMgr.Instance.FindPanel<PlayerInspectorPanel>().Set(data);
                },
                delegate (NetMsg.Response error)
                {
                });
        }
    }

    /// <summary>
    /// When the request carries no player record, only the sender's screen name is shown and the
    /// player id stays -1.
    /// </summary>
    public void Set(Mailbox.MessageDetails requestItem)
    {
        if (requestItem.player != null)
        {
            friendName.text = requestItem.player.displayName;
            _playerId = requestItem.player.id;
            friendAvatar.crewAvatar = requestItem.player.crewAvatar;
        }
        else
        {
            friendName.text = requestItem.fromScreenName;
        }
        requestMsgID = requestItem.msgId;
        acceptButton.onClick.AddListener(AcceptRequest);
        dismissButton.onClick.AddListener(DismissRequest);
        friendAvatar.button.onClick.AddListener(InspectPlayer);

        // The request's creation time becomes a relative "ago" string in the sent label.
        var timeAgo = TalreRia.TimeUtil.TimeSinceEpoch(requestItem.created);
        var ago = TalreRia.TimeUtil.FormatTimeAgo(timeAgo);
        timeSent.text = string.Format("Created {0}", ago);
    }
}
