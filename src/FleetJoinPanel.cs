/*
 * Lists joinable fleets from a server search and lets the player ask to join one. Show wires the
 * search button and runs the first search. Each result row gets a join button that opens a
 * confirmation, and confirming sends the join request. On success the parent FleetPanel switches
 * to its view state; a join that needs approval is reported with a popup instead of an error.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;


public class FleetJoinPanel : MonoBehaviour
{
    public FleetPanel fleetParentPanel;

    public CanvasGroup joinStateCanvas;
    public CanvasGroup fleetSearchEmptyGroup;

    public RectTransform fleetListRoot;
    public FleetListBoxPrefab fleetListPrefab;

    public Button searchButton;
    public Text searchResultTxt;

    void OnConfirmJoined(long fleetID) {
        // Join Fleet
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.JoinFleet(
            fleetID,
            (response) => {
                fleetParentPanel.SetFleetState(FleetPanel.FleetState.VIEW);
                UIMgr.Instance.IsUILocked = false;
            },
            (error) => {
                var error_details = new Fleet.FleetError();
                var json = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                JsonSerializable.Deserialize(error_details,
                    json,
                    JsonSerializable.ListMode.kMerge);
                
                // Error code 206 in the fleet error body is treated as a submitted application
                // rather than a failure; every other code goes to the standard error panel.
                if(error_details.code == 206) {
                    ConfirmationPopupPanel.Build()
                        .UseBigConfirm(true)
                        .Title("Fleet Request Submitted")
                        .Message("Your application to the fleet has been submitted.  A response will be sent to your Communications Log when the Fleet Commander has responded to your request.")
                        .ConfirmText("Understood")
                        .Show();
                }
                else
                {
                    ErrorPanel.DoStandardErrorUnlockUI(error);
                }
                UIMgr.Instance.IsUILocked = false;
            }
        );
    }
    void ListFleets(string fleetSearchTerm = "")
    {
        // Old rows are removed before the request so rows from earlier searches do not remain.
        fleetListRoot.ClearChildren();
        // Only OPEN and RESTRICTED fleets are requested, with 0 and 40 passed as the range
        // arguments.
        FleetMessages.SearchFleet(0, 40, fleetSearchTerm, "OPEN,RESTRICTED",
            response => {
                var search_response = new Fleet.SearchFleetResponse();
                response.DeserializeInto(search_response);
                if(search_response.fleets.Count == 0) {
                    fleetSearchEmptyGroup.SetVisible(true);
                }
                else {
                    fleetSearchEmptyGroup.SetVisible(false);
                    for(int i = 0; i < search_response.fleets.Count; i++) {
                        var fleet = search_response.fleets[i];
                        // Fleets whose size equals their maximum are skipped. An empty result
                        // shows the empty notice, but a result of only full fleets shows an empty
                        // list without it.
                        if (fleet.size != fleet.maxSize) {
                            var fleet_listitem = Instantiate(fleetListPrefab);
                            fleet_listitem.Set(fleet);
                            fleet_listitem.transform.SetParent(fleetListRoot);
                            fleet_listitem.transform.Reset();
                            // fleet is declared inside the loop body, so each row's listener
                            // captures its own fleet rather than the last one.
                            fleet_listitem.fleetJoinButton.onClick.AddListener(() => {
                                JoinFleet(fleet.fleetName, fleet.fleetID);
                            });
                        }
                    }
                }
            },
			ErrorPanel.DoStandardErrorUnlockUI);
    }
  

    void JoinFleet(string fleetName, long fleetID)
    {
        ConfirmationPopupPanel.Build()
               .Title("Join a Fleet?")
               .Message("Do you wish to join the fleet, \n\n" + fleetName + "?\n\n")
               .UseBigConfirm(false)
               .OnConfirm(() => {
                   OnConfirmJoined(fleetID);
               })
               .Show();
    }

    public void Show(string searchTerm = "")
    {
        joinStateCanvas.SetVisible(true);
        // Old listeners are removed first so repeated Show calls keep a single search listener; it
        // searches with whatever text the field holds when clicked.
        searchButton.onClick.RemoveAllListeners();
        searchButton.onClick.AddListener(() => {
            ListFleets(searchResultTxt.text);
        });

        // A non-empty term is copied into the field so it shows the term; an empty term leaves the
        // field unchanged and the search still runs with the empty term.
        if (searchTerm != string.Empty)
        {
            searchResultTxt.text = searchTerm;
        }
        ListFleets(searchTerm);
    }

    public void Hide()
    {
        joinStateCanvas.SetVisible(false);
        searchButton.onClick.RemoveAllListeners();
	}

}
