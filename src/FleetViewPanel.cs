/*
 * Shows the player's current fleet: its member list, its message of the day and the actions the
 * player's rank allows. Show fills in the title and members and picks either the leader group with
 * disband or the member group with leave; Start wires the remaining buttons once. Leave and
 * disband ask for confirmation, call the server and, on success, return the parent FleetPanel to
 * its join state. The invite popup accepts an email address or a numeric player id and reports the
 * outcome in its confirm text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using TMPro;

using System;

public class FleetViewPanel : MonoBehaviour
{
    public RectTransform fleetMemberRoot;
    public FleetListMembersPrefab fleetMemberPrefab;

    public FleetPanel fleetParentPanel;

    public CanvasGroup viewStateCanvas;

    public TextMeshProUGUI fleetMembersCount;

    public CanvasGroup memberViewGroup;
    public Button leaveFleetBtn;

    public CanvasGroup leaderViewGroup;
    public Button disbandFleetBtn;

    public Button inviteMembersBtn;

    public Button editMessageBtn;
    public CanvasGroup editMessageGroup;

    public Button submitMessageBtn;
    public Button closeMessageBtn;

    public InputField motdField;
    public Text messageTxt;

    public CanvasGroup addMemberPopup;
    public Text addMemberInfoText;
    public Button addMemberConfirmBtn;
    public Button closeMemberPopupBtn;

    public CanvasGroup addMemberConfirmGroup;
    public TextMeshProUGUI addMemberConfirmText;

    public TextMeshProUGUI motdText;

    public void GetMembers(){
        // Existing rows are removed before the request so a repeated Show does not duplicate
        // members.
        fleetMemberRoot.ClearChildren();
        // Requests the members of the account's fleet, with 0 and 50 passed as the range
        // arguments.
        FleetMessages.GetFleetMembersWithRank(
            Account.Instance.fleetInfo.fleetID, 
            0, 50, 
            response=> {
                var fleet_members = new Fleet.GetFleetMembersResponse();
                response.DeserializeInto(fleet_members);
                for(int i = 0; i < fleet_members.fleet.members.Count; i++) {
                    var fleet_member = Instantiate(fleetMemberPrefab);
                    fleet_member.Set(fleet_members.fleet.members[i]);
                    // Each row keeps a reference back to this panel.
                    fleet_member.fleetParentPanel = this;
                    fleet_member.transform.SetParent(fleetMemberRoot);
                    fleet_member.transform.Reset();
                }
                // The count is shown against a fixed 50; e.g. 12 members give 12/50.
                fleetMembersCount.text = fleet_members.fleet.members.Count.ToString() + "/50";
            },
            ErrorPanel.DoStandardErrorUnlockUI);
    }

    void ConfirmLeaveFleet()
    {
        ConfirmationPopupPanel.Build()
              .Title("Leave the Fleet?")
              .Message("Are you sure you wish to leave this Fleet?")
              .UseBigConfirm(false)
              .OnConfirm(() => {
                    LeaveFleet();
              })
              .Show();
    }

    void ConfirmDisbandFleet()
    {
        ConfirmationPopupPanel.Build()
              .Title("Disband the Fleet?")
              .Message("Are you sure you wish to disband this Fleet?")
              .UseBigConfirm(false)
              .OnConfirm(() => {
                  DisbandFleet();
              })
              .Show();
    }

    void LeaveFleet()
    {
        // Passing the player's own dbid as the target makes this a request for the player's own
        // removal from the fleet.
        FleetMessages.KickOrLeave(
            Account.Instance.fleetInfo.fleetID,
            Account.Instance.dbid,
            response => {
                fleetParentPanel.SetFleetState(FleetPanel.FleetState.JOIN);
	        },
	        ErrorPanel.DoStandardErrorUnlockUI);
    }
    void DisbandFleet()
    {
        FleetMessages.DisbandFleet(
            Account.Instance.fleetInfo.fleetID,
            response => {
                fleetParentPanel.SetFleetState(FleetPanel.FleetState.JOIN);
                // Disbanding also resets the parent's title, which Show had set to the fleet name.
                fleetParentPanel.fleetPanelTitleTxt.text = "Fleet Selection";
            },
	        ErrorPanel.DoStandardErrorUnlockUI);
    }

    void AddMemberConfirm() {
        // An empty entry does nothing and leaves the result text hidden.
        if (addMemberInfoText.text != string.Empty)
        {
            // Any entry containing @ is sent as an email invite; anything else must parse as a
            // long player id.
            if (addMemberInfoText.text.Contains("@")) {
                FleetMessages.InviteByEmail(
                    Account.Instance.fleetInfo.fleetID,
                    addMemberInfoText.text,
                    response => {
                        addMemberConfirmText.text = "Player Invited";
                        addMemberConfirmText.color = Color.green;
                    },
                    error => {
                        // The error body is read into a FleetError; any code other than 210 or 205
                        // is reported as not found.
                        var error_details = new  Fleet.FleetError();
                        var json = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                        JsonSerializable.Deserialize(error_details,
                            json,
                            JsonSerializable.ListMode.kMerge);
                        //Player in fleet code
                        if (error_details.code == 210)
                        {
                            addMemberConfirmText.text = "Player In Fleet";
                            addMemberConfirmText.color = Color.red;
                            
                        }
                        //Fleeter not eligible code
                        else if (error_details.code == 205)
                        {
                            addMemberConfirmText.text = "Player Not Eligible";
                            addMemberConfirmText.color = Color.red;
                        }
                        else
                        {
                            addMemberConfirmText.text = "Player Not Found";
                            addMemberConfirmText.color = Color.red;
                        }
                    });
            }
            else {
                try {
                    // A non-numeric or out-of-range id throws here and is caught below as an
                    // invalid search; the catch also covers anything the invite call itself throws
                    // synchronously.
                    long memberID = long.Parse(addMemberInfoText.text);
                    FleetMessages.InviteByDbid(
                        Account.Instance.fleetInfo.fleetID,
                        memberID,
                        response => {
                            addMemberConfirmText.text = "Player Added";
                            addMemberConfirmText.color = Color.green;
                        },
                        error => {
                        // Same code mapping as the email path: 210 and 205 get their own texts and
                        // every other code reads as not found.
                        var error_details = new  Fleet.FleetError();
                        var json = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                        JsonSerializable.Deserialize(error_details,
                            json,
                            JsonSerializable.ListMode.kMerge);
                        //Player in fleet code
                        if (error_details.code == 210)
                        {
                            addMemberConfirmText.text = "Player In Fleet";
                            addMemberConfirmText.color = Color.red;
                            
                        }
                        //Fleeter not eligible code
                        else if (error_details.code == 205)
                        {
                            addMemberConfirmText.text = "Player Not Eligible";
                            addMemberConfirmText.color = Color.red;
                        }
                        else
                        {
                            addMemberConfirmText.text = "Player Not Found";
                            addMemberConfirmText.color = Color.red;
                        }
                    });
                }
                catch {
                    addMemberConfirmText.text = "Invalid Search";
                    addMemberConfirmText.color = Color.red;
                }
            }
            // The result group is made visible as soon as the request is sent; the callbacks fill
            // in its text when the server answers.
            addMemberConfirmGroup.SetVisible(true);
        }
    }

    void InviteMembers()
    {
        addMemberPopup.SetVisible(true);
        addMemberConfirmGroup.SetVisible(false);
        // Listeners are cleared before adding so reopening the popup keeps one of each; closing
        // the popup clears them again.
        addMemberConfirmBtn.onClick.RemoveAllListeners();
        closeMemberPopupBtn.onClick.RemoveAllListeners();
        addMemberConfirmBtn.onClick.AddListener(AddMemberConfirm);
        closeMemberPopupBtn.onClick.AddListener(() => {
            addMemberPopup.SetVisible(false);
            closeMemberPopupBtn.onClick.RemoveAllListeners();
            addMemberConfirmBtn.onClick.RemoveAllListeners();
        });
    }

    void SubmitMessage()
    {
        FleetMessages.SetMotd(
                     Account.Instance.fleetInfo.fleetID,  
                     messageTxt.text, 
                     response => {
                         // The displayed message is updated only after the server accepts it.
                         motdText.text = messageTxt.text;
                         editMessageGroup.SetVisible(false);
                     },
	        		 ErrorPanel.DoStandardErrorUnlockUI);   
    }
    public void Show()
    {
        fleetParentPanel.fleetPanelTitleTxt.text = Account.Instance.fleetInfo.fleetName.ToString();
        viewStateCanvas.SetVisible(true);
        // Both invite popups start hidden each time the view opens.
        addMemberConfirmGroup.SetVisible(false);
        addMemberPopup.SetVisible(false);
        GetMembers();

        // Only the exact rank string LEADER gets the leader controls; any other rank gets the
        // member controls.
        if (Account.Instance.fleetInfo.rank == "LEADER")
        {
            memberViewGroup.SetVisible(false);
            leaderViewGroup.SetVisible(true);
        }
        else
        {
            memberViewGroup.SetVisible(true);
            leaderViewGroup.SetVisible(false);
        }
    }

    public void Hide()
    {
        viewStateCanvas.SetVisible(false);
    }


    void Start()
    {
        // These listeners are added once in Start and never removed, unlike the invite popup's,
        // which are reset on each open.
        disbandFleetBtn.onClick.AddListener(ConfirmDisbandFleet);
        inviteMembersBtn.onClick.AddListener(InviteMembers);
        leaveFleetBtn.onClick.AddListener(ConfirmLeaveFleet);

        // Active states for edit message
        editMessageBtn.onClick.AddListener(() => {
            editMessageGroup.SetVisible(true);
        });
        closeMessageBtn.onClick.AddListener(() =>
        {
            editMessageGroup.SetVisible(false);
        });
        submitMessageBtn.onClick.AddListener(SubmitMessage);
        
    }

}
