/*
 * Fullscreen fleet screen that shows exactly one of three sub-panels: join, create or view. On
 * entry it picks view when the account has a fleet and join otherwise. The join and create tabs
 * switch between those two. The sub-panels call SetFleetState to move on after joining, creating,
 * leaving or disbanding.
 */
using UnityEngine;
using UnityEngine.UI;


using TMPro;

public class FleetPanel : UIPanel
{
    public enum FleetState
    {
        JOIN,
        CREATE,
        VIEW
    }


    public FleetCreatePanel fleetCreateState;
    public FleetViewPanel fleetViewState;
    public FleetJoinPanel fleetJoinState;

    public TextMeshProUGUI fleetPanelTitleTxt;

    public Button fleetJoinTab;
    public Button fleetCreateTab;
    public TextMeshProUGUI fleetJoinText;
    public TextMeshProUGUI fleetCreateText;
    public CanvasGroup fleettabGroup;

    public Button closeButton;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    /// <summary>
    /// Tracks which tab is highlighted so ToggleTabs ignores a click on the tab that is already
    /// active.
    /// </summary>
    bool _isJoinActive = true;

    void SetTabsActive(bool setActive) {
        fleetCreateTab.gameObject.SetActive(setActive);
        fleetJoinTab.gameObject.SetActive(setActive);
    }


    /// <summary>
    /// Each state hides the other two sub-panels; the tabs are hidden only in VIEW.
    /// </summary>
    public void SetFleetState(FleetState currFleetState)
    {
        switch (currFleetState)
        {
            case FleetState.JOIN:
                {
                    fleetCreateState.Hide();
                    fleetViewState.Hide();

                    fleetJoinState.Show(string.Empty);


                    SetTabsActive(true);
                }
                break;
            case FleetState.CREATE:
                {
                    fleetCreateState.Show();
                    fleetViewState.Hide();
                    fleetJoinState.Hide();

                    SetTabsActive(true);
                }
                break;
            case FleetState.VIEW:
                {
                    fleetCreateState.Hide();
                    fleetViewState.Show();
                    fleetJoinState.Hide();

                    SetTabsActive(false);
                }
                break;
        }
 	}

    public void SearchFleet(string searchTerm)
    {
        // An empty term does nothing and leaves the current state as it is; otherwise the join
        // panel opens with the term already searched.
        if (searchTerm != string.Empty)
        {
            fleetCreateState.Hide();
            fleetViewState.Hide();

            fleetJoinState.Show(searchTerm);

            SetTabsActive(true);
        }
    }
     
    void ToggleTabs(string tab)
    {
        // Highlights the chosen tab orange and the other blue, then switches state; e.g. with join
        // active, create moves to CREATE and clears the flag, and a second create does nothing.
        if (_isJoinActive && tab == "create")
        {
            fleetCreateTab.image.color = UIConfig.UIColor.Orange;
            fleetJoinTab.image.color = UIConfig.UIColor.HighlightBlue;
            SetFleetState(FleetState.CREATE);
            _isJoinActive = false;
        }
        else if (!_isJoinActive && tab == "join")
        {
            fleetCreateTab.image.color = UIConfig.UIColor.HighlightBlue;
            fleetJoinTab.image.color = UIConfig.UIColor.Orange;
            SetFleetState(FleetState.JOIN);
            _isJoinActive = true;
        }
    }

    void OnFleetChanged(){
        CheckFleetStatus();
    }
    void CheckFleetStatus()
    {
        // A fleetID of 0 is treated as having no fleet.
        if (Account.Instance.fleetInfo.fleetID == 0)
        {
            //Fleet ID is zero set to join state
            _isJoinActive = false;
            ToggleTabs("join");
        }
        else
        {
            //Change state to fleet view
            SetFleetState(FleetState.VIEW);
        }
    }

    protected override void OnEnter() {
        base.OnEnter();

        closeButton.onClick.AddListener(Close);

        CheckFleetStatus();
    }
    /// <summary>
    /// Removes the close listener added in OnEnter so re-entering adds only one, and hides every
    /// sub-panel, which also clears the listeners the join and create panels added.
    /// </summary>
    protected override void OnExit() {
        closeButton.onClick.RemoveAllListeners();

        fleetViewState.Hide();
        fleetJoinState.Hide();
        fleetCreateState.Hide();
        
        fleetViewState.Hide();
        fleetJoinState.Hide();
        fleetCreateState.Hide();

        base.OnExit();
    }

    /// <summary>
    /// The tab listeners are added once here, unlike the close listener, which follows OnEnter and
    /// OnExit.
    /// </summary>
    void Start () 
    {
        fleetJoinTab.onClick.AddListener(() =>
        {
            ToggleTabs("join");
        });
        fleetCreateTab.onClick.AddListener(() =>
        {
            ToggleTabs("create");
        });		
	}
}
