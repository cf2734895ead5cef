/*
 * Renders one fleet member row and, for a fleet leader, the management controls to promote, demote
 * or kick that member. Set stores the member's rank, player id, member id and the viewer's fleet
 * id. The management buttons, the kick confirmation and the inspect click all depend on that
 * stored state. After a promote or demote succeeds, the rank is updated locally and the controls
 * are rebuilt. After a kick succeeds, the parent panel reloads its member list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FleetListMembersPrefab : MonoBehaviour
{
    public FleetViewPanel fleetParentPanel;
    public TextMeshProUGUI memberNameText;
    public TextMeshProUGUI memberRankText;
    /// <summary>
    /// The member's database id, sent to the kick, promote and demote requests together with
    /// guildID.
    /// </summary>
    public long memberID;
    public long guildID;
    public CrewAvatarDisplay memberImage;
    public Button memberPromoteButton;
    public Button memberDemoteButton;
    public Button memberRemoveButton;
    public CanvasGroup memberManagementView;

    /// <summary>
    /// Compared with -1 before inspecting. Set fills it with the member's player id.
    /// </summary>
    private int _playerID;
    private string _memberRank;

    private void OnConfirmKicked()
    {
        // On success the parent panel refetches all members, so this row is rebuilt rather than
        // updated in place.
        FleetMessages.KickOrLeave(guildID, memberID,
            delegate (NetMsg.Response success)
            {
                fleetParentPanel.GetMembers();
            }
        );
    }

    public void RemoveMember()
    {
        // The confirmation text joins localized fragments around the member's displayed name. The
        // kick is sent only after the user confirms.
        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("FleetKick") + " " + memberNameText.text + LanguageManager.Get("QuestionMark"))
            .Message(LanguageManager.Get("FleetKickConfirm") + memberNameText.text + LanguageManager.Get("FleetKickConfirmContinue"))
            .UseBigConfirm(false)
            .OnConfirm(() => OnConfirmKicked())
            .Show();
    }

    /// <summary>
    /// Unknown ranks fall back to the member title.
    /// </summary>
    private void SetMemberRankText()
    {
        switch (_memberRank)
        {
            case "LEADER":
                memberRankText.text = LanguageManager.Get("FleetTitleLeader");
                break;
            case "OFFICER":
                memberRankText.text = LanguageManager.Get("FleetTitleOfficer");
                break;
            case "MEMBER":
                memberRankText.text = LanguageManager.Get("FleetTitleMember");
                break;
            default:
                memberRankText.text = LanguageManager.Get("FleetTitleMember");
                break;
        }
    }

    public void PromoteMember()
    {
        FleetMessages.PromoteOfficer(guildID, memberID, 
            delegate (NetMsg.Response success)
            {
                // The rank is set locally, without reading the server response, and then the
                // buttons are rebuilt for the new rank.
                _memberRank = "OFFICER";
                SetMemberRankText();
                ShowManagementMode();
            }
        );
    }

    public void DemoteMember()
    {
        FleetMessages.DemoteOfficer(guildID, memberID, 
            delegate (NetMsg.Response success)
            {
                _memberRank = "MEMBER";
                SetMemberRankText();
                ShowManagementMode();
            }
        );
    }

    /// <summary>
    /// All three button listeners are cleared before the rank-specific ones are added, so repeated
    /// calls do not stack handlers. Officers can be demoted or removed, and members can be promoted
    /// or removed. Leaders, and any rank not listed here, get no new listeners; a leader's buttons
    /// are also hidden.
    /// </summary>
    public void ShowManagementMode()
    {
        memberManagementView.gameObject.SetActive(true);
        memberPromoteButton.onClick.RemoveAllListeners();
        memberDemoteButton.onClick.RemoveAllListeners();
        memberRemoveButton.onClick.RemoveAllListeners();

        switch (_memberRank)
        {
            case "LEADER":
                // NO ACCESS TO MANAGEMENT VIEW
                memberPromoteButton.gameObject.SetActive(false);
                memberDemoteButton.gameObject.SetActive(false);
                memberRemoveButton.gameObject.SetActive(false);
                break;
            case "OFFICER":
                memberPromoteButton.gameObject.SetActive(false);
                memberDemoteButton.gameObject.SetActive(true);
                memberRemoveButton.gameObject.SetActive(true);
                memberDemoteButton.onClick.AddListener(DemoteMember);
                memberRemoveButton.onClick.AddListener(RemoveMember);
                break;
            case "MEMBER":
                memberPromoteButton.gameObject.SetActive(true);
                memberDemoteButton.gameObject.SetActive(false);
                memberRemoveButton.gameObject.SetActive(true);
                memberPromoteButton.onClick.AddListener(PromoteMember);
                memberRemoveButton.onClick.AddListener(RemoveMember);
                break;
        }
    }

    /// <summary>
    /// Fetches the player's public profile and shows it in the inspector panel. Errors are ignored
    /// silently.
    /// </summary>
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
                });
        }
    }

    public void Set(Fleet.FleetMember member)
    {
        memberImage.crewAvatar = member.crewAvatar;
        _playerID = member.playerId;

        // The inspect click is not wired for the viewing player's own row.
        if (_playerID != Account.Instance.id) // Don't inspect yourself
        {
            memberImage.button.onClick.AddListener(InspectPlayer);
        }

        memberNameText.text = member.displayName;

        _memberRank = member.rank;
        SetMemberRankText();

        // Only a viewer whose fleet rank is LEADER sees the management view.
        if (Account.Instance.fleetInfo.rank == "LEADER")
        {
            memberManagementView.gameObject.SetActive(true);
            ShowManagementMode();
        }
        else
        {
            memberManagementView.gameObject.SetActive(false);
        }

        // Both ids are stored at the end, and they must be in place before any management button
        // sends a request.
        guildID = Account.Instance.fleetInfo.fleetID;
        memberID = member.dbid;
    }
} 
