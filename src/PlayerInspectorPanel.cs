/*
 * Shows another player's public profile in a popup and lets the viewer act on it: send a message,
 * view their fleet or invite them to yours, add or remove them as a friend, and block or unblock
 * them. Set stores the PlayerPublic and opens the panel. OnEnter then runs a fixed series of
 * setters that read only _player, fill the labels and rewire the buttons. Every server action
 * locks the UI and, on success, calls RefreshData, which fetches the player again into _player and
 * reruns the same setters so the buttons match the new state. Failures mostly go through
 * HandleErrors, which releases the lock, and OnExit strips the listeners the setters added.
 */
using UnityEngine;
using UnityEngine.UI;
using TalreRia;
using System;
using TMPro;

public class PlayerInspectorPanel : UIPanel 
{
    public Button closePanelButton;
    public Button messageBtn;
    public Button fleetBtn;
    public Button friendBtn;
    public Button blockBtn;
    public CrewAvatarDisplay avatarDisplay;
    public TextMeshProUGUI captainName;
    public TextMeshProUGUI captainFleet;
    public TextMeshProUGUI captainLevel;
    public TextMeshProUGUI leagueInfo;
    public TextMeshProUGUI lastSeenLabel;
    public TextMeshProUGUI fleetViewLabel;
    public TextMeshProUGUI fleetInviteLabel;
    public WebSprite shipImage;
    public RectTransform battleStationsRoot;

    public ItemDisplay[] battleStations;
    /// <summary>
    /// Profile being shown. RefreshData replaces it as a whole, and every setter and action reads
    /// it, so it must be assigned before the panel opens.
    /// </summary>
    private PlayerPublic _player;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.PopupInner; }
    }

    /// <summary>
    /// Assigns the player before Open so the section setters have data to read.
    /// </summary>
    public void Set(PlayerPublic player)
    {
        _player = player;
        Open();
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        // OnExit removes this listener again, so reopening the panel does not stack Close
        // handlers.
        closePanelButton.onClick.AddListener(Close);
        CheckOnlineStatus();
        SetCaptainInfo();
        SetLeagueInfo();
        CheckMsgStatus();
        CheckFleetStatus();
        CheckFriendStatus();
        CheckBlockStatus();
        SetShipInfo();
    }

    protected override void OnExit()
    {
        base.OnExit();
        closePanelButton.onClick.RemoveAllListeners();
        fleetBtn.onClick.RemoveAllListeners();
        friendBtn.onClick.RemoveAllListeners();
        messageBtn.onClick.RemoveAllListeners();
        blockBtn.onClick.RemoveAllListeners();
    }

    private void RefreshData()
    {
        // Fetches a fresh copy by id. On success the reply's "player" object is deserialized into
        // a new PlayerPublic that replaces _player, and every section is redrawn in the same order
        // as OnEnter.
        LoginMessages.PlayerInspect(_player.id, delegate(NetMsg.Response success)
        {
            PlayerPublic resultsPlayer = new PlayerPublic();
            success.DeserializeInto("player", resultsPlayer);
            _player = resultsPlayer;

            CheckOnlineStatus();
            SetCaptainInfo();
            SetLeagueInfo();
            CheckMsgStatus();
            CheckFleetStatus();
            CheckFriendStatus();
            CheckBlockStatus();
            SetShipInfo();
        },
        delegate(NetMsg.Response error)
        {
            HandleErrors(error, "Player Inspect");
        });
    }

    
    /// <summary>
    /// Picks the fleet button's role from the viewer's level, the target's fleet, the target's
    /// eligibility and the viewer's rank. A target in a fleet (fleetID &gt; 0) gets a view button.
    /// A fleetless, eligible target gets an invite button only when the viewer's rank is "LEADER".
    /// An ineligible target hides the button. Below the unlock level, a click closes the panel and
    /// reports the required level.
    /// </summary>
    private void CheckFleetStatus()
    {
        // Cleared first because RefreshData calls this again; without it, listeners would pile up
        // and one click would fire several actions.
        fleetBtn.onClick.RemoveAllListeners();
        FeatureUnlockDisplay df = fleetBtn.GetComponentInChildren<FeatureUnlockDisplay>();
        if(df != null)
        {
            df.SetFeatureUnlock("gf_fleets");
        }
        // Example: with an unlock level of 10, a level 9 viewer takes the locked branch and the
        // error text is formatted with 10.
        int levelMin = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_fleets");
        if (Account.Instance.character.level >= levelMin)
        {
            if(_player.fleetInfo.fleetID > 0)
            {
                fleetInviteLabel.gameObject.SetActive(false);
                fleetViewLabel.gameObject.SetActive(true);
                fleetBtn.gameObject.SetActive(true);
                fleetBtn.onClick.AddListener(FleetInspect);
                captainFleet.text = string.Format(LanguageManager.Get("FleetGeneralChat"), _player.fleetInfo.fleetName);
            }
            else
            {
                fleetInviteLabel.gameObject.SetActive(true);
                fleetViewLabel.gameObject.SetActive(false);
                if (_player.fleet_eligible)
                {
                    captainFleet.text = LanguageManager.Get("FleetNone");
                    if (Account.Instance.fleetInfo.rank == "LEADER")
                    {
                        fleetBtn.gameObject.SetActive(true);
                        fleetBtn.onClick.AddListener(FleetInvite);
                    }
                    else
                    {
                        fleetBtn.gameObject.SetActive(false);
                    }
                }
                else
                {
                    captainFleet.text = LanguageManager.Get("FleetIneligible");
                    fleetBtn.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            fleetBtn.onClick.AddListener(() =>
            {
                Close();
                var title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                var content = LanguageManager.instance.GetValue("FleetsOpenErrorText");
                var errorText = string.Format(content, levelMin);
                ErrorPanel.DoStandardError(title, errorText, null, null);
            });
        }
    }

    /// <summary>
    /// Online takes priority. Otherwise a lastSeen other than -1 is shown as a relative time. A
    /// lastSeen of -1, like a missing onlineStatus, reads as plain Offline in gray.
    /// </summary>
    private void CheckOnlineStatus()
    {
        if (_player.onlineStatus != null)
        {
            if(_player.onlineStatus.isOnline)
            {
                lastSeenLabel.text = LanguageManager.Get("Online");
                lastSeenLabel.color = UIConfig.UIColor.GreenComplete;
            }
            else if(_player.onlineStatus.lastSeen != -1)
            {
                string timeString = TimeUtil.FormatTimeAgo(_player.onlineStatus.lastSeen);
                lastSeenLabel.text = string.Format(LanguageManager.Get("LastSeen"), timeString);
                lastSeenLabel.color = UIConfig.UIColor.Gray;
            }
            else
            {
                lastSeenLabel.text = LanguageManager.Get("Offline");
                lastSeenLabel.color = UIConfig.UIColor.Gray;
            }
        }
        else
        {
            lastSeenLabel.text = LanguageManager.Get("Offline");
            lastSeenLabel.color = UIConfig.UIColor.Gray;
        }
    }

    private void CheckMsgStatus()
    {
        // With hasPrivate set to false here, the first branch is the one taken: the message button
        // is shown and wired to MessageAction.
        bool hasPrivate = false;

        messageBtn.onClick.RemoveAllListeners();

        if (!hasPrivate)
        {
            messageBtn.onClick.AddListener(MessageAction);
            messageBtn.gameObject.SetActive(true);
        }
        else
        {
            messageBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// An existing friendship takes priority over a pending invitation, so the button shows
    /// Unfriend if both are set; with neither, it offers Add Friend. The label changed is the first
    /// TextMeshProUGUI found under the button.
    /// </summary>
    private void CheckFriendStatus()
    {
        // Friend state comes only from null checks on friendStatus's members, so friendStatus
        // itself must be non-null.
        bool isInFriendList = _player.friendStatus.friendship != null;
        bool hasPendingInvite = _player.friendStatus.invitation != null;

        friendBtn.onClick.RemoveAllListeners();

        if (isInFriendList)
        {
            friendBtn.onClick.AddListener(RemoveFriend);
            friendBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Unfriend");
        }
        else if (hasPendingInvite)
        {
            friendBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Pending");
            friendBtn.onClick.AddListener(CancelFriendRequest);
        }
        else
        {
            friendBtn.onClick.AddListener(AddFriend);
            friendBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("AddFriend");
        }
    }

    /// <summary>
    /// Switches between Block and Unblock from isBlocked, clearing and rewiring the click each time
    /// the status is redrawn.
    /// </summary>
    private void CheckBlockStatus()
    {
        blockBtn.onClick.RemoveAllListeners();

        if (_player.friendStatus.isBlocked)
        {
            blockBtn.onClick.AddListener(UnblockPlayer);
            blockBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Unblock");
        }
        else
        {
            blockBtn.onClick.AddListener(BlockPlayer);
            blockBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Block");
        }
    }

    /// <summary>
    /// Closes this popup first, then opens a private chat keyed by the target's dbid and display
    /// name and has ChatPanel show it.
    /// </summary>
    private void MessageAction()
    {
        Close();

        ChatInfo chatInfo = Notification.instance.InitiatePrivateChat(_player.dbid, _player.character.display_name);
        UIMgr.Instance.GotoPanel(typeof(ChatPanel));
        UIMgr.Instance.FindPanel<ChatPanel>().ShowChat(chatInfo);
        
    }

    /// <summary>
    /// Goes to the fleet panel and searches by the target's fleet name, not by its id.
    /// </summary>
    private void FleetInspect()
    {
        Close();
        UIMgr.Instance.GotoPanel(typeof(FleetPanel));
        FleetPanel fleets = UIMgr.Instance.FindPanel<FleetPanel>();
        fleets.SearchFleet(_player.fleetInfo.fleetName);
    }

    private void FleetInvite()
    {
        // The UI stays locked until the server replies, and both callbacks release it. On success
        // the profile is fetched again and a dismissable popup names the player and the viewer's
        // fleet. On failure an error naming both is shown, with no new fetch.
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.InviteByDbid(Account.Instance.fleetInfo.fleetID, _player.dbid,
            delegate(NetMsg.Response success)
            {
                RefreshData();
                UIMgr.Instance.IsUILocked = false;
                ConfirmationPopupPanel.Build().TTitle("FleetInvitation").Message(string.Format(LanguageManager.Get("FleetInvitedToJoin"),
                _player.character.display_name, Account.Instance.fleetInfo.fleetName)).UseBigConfirm().ConfirmText(LanguageManager.Get("Dismiss")).Show();
            },
            delegate(NetMsg.Response error)
            {
                UIMgr.Instance.IsUILocked = false;
                ErrorPanel.DoStandardError(LanguageManager.Get("FleetInvitation"), 
                    string.Format(LanguageManager.Get("FleetCouldNotInvite"), _player.character.display_name, 
                    Account.Instance.fleetInfo.fleetName), () =>
                    {
                    }, null);
            });
    }

    private void AddFriend()
    {
        // Same lock and refresh pattern as the fleet invite, but errors go through HandleErrors,
        // which also releases the lock.
        UIMgr.Instance.IsUILocked = true;
        FriendMessages.InviteFriend(_player.dbid,
           delegate(NetMsg.Response success)
           {
               RefreshData();
               UIMgr.Instance.IsUILocked = false;
               ConfirmationPopupPanel.Build().TTitle("FriendInvitation").Message(string.Format(LanguageManager.Get("FriendInvite"),
               _player.character.display_name)).UseBigConfirm().ConfirmText(LanguageManager.Get("Dismiss")).Show();
           },
           delegate(NetMsg.Response error)
           {
               HandleErrors(error, "Friend Invitation");
           }
       );
    }

    private void RemoveFriend()
    {
        // After success the refetch lets CheckFriendStatus redraw the button from the server's new
        // friend state.
        UIMgr.Instance.IsUILocked = true;
        FriendMessages.Unfriend(_player.dbid,
           delegate(NetMsg.Response success)
           {
               RefreshData();
               UIMgr.Instance.IsUILocked = false;
               ConfirmationPopupPanel.Build().TTitle("FriendRemoved").Message(string.Format(LanguageManager.Get("FriendRemovedMessage."),
               _player.character.display_name)).UseBigConfirm().ConfirmText(LanguageManager.Get("Dismiss")).Show();
           },
           delegate(NetMsg.Response error)
           {
               HandleErrors(error, "Remove Friend");
           }
       );
    }

    private void CancelFriendRequest()
    {
        // Asks for confirmation first; the UI is locked and the cancellation sent only after the
        // player confirms.
        ConfirmationPopupPanel.Build().TTitle("FriendInvitation").TMessage(string.Format("FriendRequestCancel?", _player.character.display_name)).
            OnConfirm(() =>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.CancelFriendInvite(_player.dbid,
                  delegate(NetMsg.Response success)
                  {
                      RefreshData();
                      UIMgr.Instance.IsUILocked = false;
                  },
                  delegate (NetMsg.Response error)
                  {
                      HandleErrors(error, "Friend Invitation");
                  }
              );
            }).Show();
    }

    private void BlockPlayer()
    {
        // Blocking goes through a confirmation popup. After success, the refetch lets
        // CheckBlockStatus redraw the button from the server's answer.
        ConfirmationPopupPanel.Build().TTitle("BlockPlayer").TMessage("BlockPlayerMessage", _player.character.display_name).
            ConfirmText(LanguageManager.Get("BlockPlayer")).OnConfirm(() =>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.BlockPlayer(_player.dbid,
                    delegate (NetMsg.Response success)
                    {
                        RefreshData();
                        UIMgr.Instance.IsUILocked = false;
                    },
                    delegate (NetMsg.Response error)
                    {
                        HandleErrors(error, "Block Player");
                    }
                );
            }).Show();
    }

    private void UnblockPlayer()
    {
        // Mirror of BlockPlayer: confirm, lock, send, then refetch and unlock, or hand the failure
        // to HandleErrors.
        ConfirmationPopupPanel.Build().TTitle("UnblockPlayer").TMessage("UnblockPlayerMessage", _player.character.display_name)
            .ConfirmText(LanguageManager.Get("UnblockPlayer")).OnConfirm(() =>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.UnBlockPlayer(_player.dbid,
                    delegate (NetMsg.Response success)
                    {
                        RefreshData();
                        UIMgr.Instance.IsUILocked = false;
                    },
                    delegate (NetMsg.Response error)
                    {
                        HandleErrors(error, "Unblock Player");
                    }
                );
            }).Show();
    }

    /// <summary>
    /// A null pvpRank hides the league line. A rank of 0 or less shows Unranked. For example, rank
    /// 12 fills RankNumber with 12 and the league name.
    /// </summary>
    private void SetLeagueInfo()
    {
        if(_player.pvpRank != null)
        {
            leagueInfo.gameObject.SetActive(true);
            if(_player.pvpRank.rank > 0)
                leagueInfo.text = string.Format(LanguageManager.Get("RankNumber"), _player.pvpRank.rank, _player.pvpRank.leagueName);
            else
                leagueInfo.text = LanguageManager.Get("Unranked");
        }
        else
        {
            leagueInfo.gameObject.SetActive(false);
        }
    }

    private void SetCaptainInfo()
    {
        captainName.text = _player.character.display_name;
        // The level is appended straight after the localized prefix, so any spacing must come from
        // the Lvl string.
        captainLevel.text = LanguageManager.Get("Lvl") + _player.character.level;
        avatarDisplay.crewAvatar = _player.character.crewAvatar;
    }

    /// <summary>
    /// Fills exactly five battle-station slots, so battleStations needs at least five entries. With
    /// three crew members, slots 0 to 2 show them and slots 3 and 4 are hidden; crew beyond the
    /// fifth is not shown. With no current ship, a fixed default icon is used instead.
    /// </summary>
    private void SetShipInfo()
    {
        if(_player.character.CurrentShip != null)
        {
            shipImage.ImageRef = _player.character.CurrentShip.icon;
            for (int i = 0; i < 5; i++)
            {
                if (i < _player.character.crew.Count)
                {
                    battleStations[i].gameObject.SetActive(true);
                    battleStations[i].Set(_player.character.crew[i], null);
                }
                else
                {
                    battleStations[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            shipImage.ImageRef = new ImageRef("ship_icon", "atlas_stt_icons_info");
        }
    }

    /// <summary>
    /// Shared failure path: releases the UI lock taken by the action, then shows the response's
    /// parsed "error" field under the given title.
    /// </summary>
    private void HandleErrors(NetMsg.Response errorResponse, string title)
    {
        UIMgr.Instance.IsUILocked = false;
        string errorMessage = ErrorHandlingUtil.ParseResponseErrors(errorResponse, "error");
        ErrorPanel.DoStandardError(title, errorMessage);
    }
}
