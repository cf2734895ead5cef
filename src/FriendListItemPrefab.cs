/*
 * Renders one row in the friend list with the avatar icon, the name and an online or last-seen
 * status. It also offers a toggleable remove button and a click that opens the player inspector.
 * The remove action unfriends by database id and destroys this row on success. Inspection looks up
 * the profile by player id.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class FriendListItemPrefab : MonoBehaviour
{
    public WebSprite playerImg;
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI lastSeenText;
    long playerDBID;
    int _playerID;
    public bool isOnline;
    public Button removeFriendBtn;
    public CanvasGroup removeBtnCanvas;
    public Button inspectionBtn;

    /// <summary>
    /// The row destroys itself only after the server confirms the unfriend. Failures go to the
    /// standard error panel.
    /// </summary>
    private void RemoveFriend()
    {
        FriendMessages.Unfriend(playerDBID,
            delegate (NetMsg.Response a)
            {
                Destroy(this.gameObject);
            },
            ErrorPanel.DoStandardErrorUnlockUI);
    }

    /// <summary>
    /// Uses the canvas alpha as the toggle state: 0 means hidden. Showing adds the remove listener,
    /// and hiding removes all listeners, so toggling back and forth leaves at most one handler.
    /// </summary>
    public void ToggleFriendRemoval()
    {
        if (removeBtnCanvas.alpha == 0)
        {
            removeBtnCanvas.SetVisible(true);
            removeFriendBtn.onClick.AddListener(RemoveFriend);
        }
        else
        {
            removeBtnCanvas.SetVisible(false);
            removeFriendBtn.onClick.RemoveAllListeners();
        }
    }

    private void InspectPlayer()
    {
        if (_playerID != -1)
        {
            LoginMessages.PlayerInspect(_playerID, 
                delegate (NetMsg.Response success)
                {
                    PlayerPublic data = new PlayerPublic();
                    success.DeserializeInto("player", data);
                    UIMgr.Instance.FindPanel<PlayerInspectorPanel>().Set(data);
                },
                delegate (NetMsg.Response error)
                {
                    ErrorPanel.DoStandardErrorUnlockUI(error);
                });
        }
    }

    /// <summary>
    /// The database id is used for unfriending, and the player id is used for inspection.
    /// </summary>
    public void Set(Friend.Player player)
    {
        inspectionBtn.onClick.AddListener(InspectPlayer);
        playerName.text = player.displayName;

        isOnline = player.isOnline;
        playerDBID = player.dbid;
        _playerID = player.playerId; 

        if(player.crewAvatar != null)
        {
            playerImg.ImageRef = player.crewAvatar.icon;
        }
        
        // Both branches below replace this text with a localized status.
        lastSeenText.text = LastSeen(player.heartbeat);

        if (isOnline)
        {
            playerName.color = UIConfig.UIColor.Blue;
            lastSeenText.color = UIConfig.UIColor.GreenComplete;
            lastSeenText.text = LanguageManager.Get("Online");
        }
        else
        {
            playerName.color = UIConfig.UIColor.Gray;
            lastSeenText.color = UIConfig.UIColor.Gray;

            // The time since the heartbeat is formatted as a relative "ago" string and inserted
            // into the localized LastSeen template.
            var lastOnline = TalreRia.TimeUtil.TimeSinceHeartbeat(player.heartbeat);
            var statusText = TalreRia.TimeUtil.FormatTimeAgo(lastOnline);
            lastSeenText.text = string.Format(LanguageManager.Get("LastSeen"), statusText);
        }
    }

    /// <summary>
    /// Converts Unix epoch seconds to a UTC DateTime string. For example, 60 gives one minute after
    /// the epoch start. A value of 0 means no heartbeat and returns "Never".
    /// </summary>
    private string LastSeen(long utcEpochTimeSeconds)
    {
        if (utcEpochTimeSeconds == 0)
        {
            return "Never";
        }
        
        DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        dateTime = dateTime.AddSeconds( utcEpochTimeSeconds );
        return dateTime.ToString();
    }
}
