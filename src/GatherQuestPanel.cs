/*
 * Sub-panel for a gather quest that lists each demanded item against the character's current
 * count, along with the destinations where the items can be delivered. Open(quest) must set the
 * quest before the panel is entered, because OnEnter rebuilds both lists from it. Destination
 * buttons work only when every demand is met. Choosing one either redeems the quest on the spot or
 * closes the panel for a travel confirmation that reopens it afterwards. Items still missing open
 * a second view listing where they can be obtained, and the back button restores the first view.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GatherQuestPanel : UIPanel {
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.SubPanel; } }

	public TextMeshProUGUI questNameTxt;
	public Button closeBtn;

	public RectTransform itemListRoot;
	public GatherQuestListItem listItemPrefab;

	public Button locBtnPrefab;

	public RectTransform buttonListRoot;
	public Image expandArrowImg;
	public Button expandLocationBtn;
	public TextMeshProUGUI locationTitleTxt;

	public RectTransform getItemRect;
    public Button getItemBackBtn;
    public TextMeshProUGUI itemNameTxt;
    public TextMeshProUGUI itemAvailableTxt;
    public RectTransform itemSourceRoot;
    public EquipQuestListItem itemSourcePrefab;

    Quest.GatherQuest _quest;
	/// <summary>
	/// Kept across openings, so the location list reopens expanded if it was expanded before.
	/// </summary>
	bool showLocations = false;
	/// <summary>
	/// Set from the demand checks in OnEnter; it decides whether destinations can be used.
	/// </summary>
	bool gatherComplete = false;
    void Start() {
		// These listeners are added once in Start; the quest-dependent ones are rebuilt in
		// OnEnter.
		closeBtn.onClick.AddListener(() => UIMgr.Instance.CloseLayer(Layer));

        getItemBackBtn.onClick.AddListener(() => {
            getItemRect.gameObject.SetActive(false);
            itemListRoot.gameObject.SetActive(true);
            // Restores the same layout that OnEnter sets at its end.
            expandLocationBtn.gameObject.SetActive(!gatherComplete);
            buttonListRoot.gameObject.SetActive(gatherComplete);
			locationTitleTxt.gameObject.SetActive(gatherComplete);
        });
    }

	public void Open(Quest.GatherQuest quest) {
		_quest = quest;
		Open();
	}

    protected override void OnEnter() {
		Character character = Account.Instance.character;
		bool allComplete = true;

		questNameTxt.text = _quest.name.ToUpper();

		itemListRoot.ClearChildren ();
		for (int i = 0; i < _quest.demands.Length; i++) {
			Quest.GatherQuest.Demand demand = _quest.demands [i];
			int currItemCount = character.GetItemCount (demand.archetypeId);
			bool complete = currItemCount >= demand.count;
			// allComplete turns false on the first unmet demand and stays false.
			allComplete = allComplete && complete;

			GatherQuestListItem listItem = Instantiate<GatherQuestListItem> (listItemPrefab);
			listItem.SetDemand (demand);
			listItem.transform.SetParent (itemListRoot, false);

			gatherComplete = allComplete;
			
			if (!complete) {
				// demand is a per-iteration local, so each listener opens the sources of its own
				// demand; only unmet demands get one.
				listItem.getButton.onClick.AddListener(() => OnGetItemClick(demand));
			}
		}

		bool atDestination = false;
		buttonListRoot.ClearChildren ();
		foreach (Quest.GatherQuest.Destination loc in _quest.destinations) {
			// The destination matching the character's current place is labelled for delivery and
			// shown orange, while the others are blue. All of them are grey and disabled while the
			// gather is incomplete.
			bool currentDest = (loc.place == character.location.place);
			atDestination = atDestination || currentDest;
			
			Button locBtn = Instantiate<Button>(locBtnPrefab);
			locBtn.transform.SetParent (buttonListRoot, false);

			TextMeshProUGUI text = locBtn.GetComponentInChildren<TextMeshProUGUI> ();
			text.text = currentDest ? "Deliver here" : loc.prompt;

			locBtn.image.color = currentDest ? UIConfig.UIColor.BtnOrange : UIConfig.UIColor.HighlightBlue;
			if (!gatherComplete) {
				locBtn.image.color = UIConfig.UIColor.LightGray;
			}
			locBtn.interactable = gatherComplete;

			if (gatherComplete) {
				// Copied to a local so each button's listener keeps its own place.
				string place = loc.place;
				locBtn.onClick.AddListener (() => OnLocationSelected (place, _quest));
			}
		}

		getItemRect.gameObject.SetActive (false);
		itemListRoot.gameObject.SetActive (true);
		expandLocationBtn.gameObject.SetActive (!gatherComplete);
		buttonListRoot.gameObject.SetActive (gatherComplete);
		locationTitleTxt.gameObject.SetActive (gatherComplete);

		if (showLocations) {
			ToggleLocations (true);
		}

		// Listeners are cleared first so reopening the panel leaves a single toggle handler.
		expandLocationBtn.onClick.RemoveAllListeners();
		expandLocationBtn.onClick.AddListener (() => {
			if (showLocations) {
				ToggleLocations (false);
			} else {
				ToggleLocations (true);
			}
			}
		);
	}

	/// <summary>
	/// Leaves the button root active for the next opening; OnEnter sets its final visibility.
	/// </summary>
	protected override void OnExit () {
		buttonListRoot.ClearChildren ();
		buttonListRoot.gameObject.SetActive (true);
	}

	/// <summary>
	/// Expanding rotates the arrow by -90 degrees about Z; collapsing resets it to 0.
	/// </summary>
	private void ToggleLocations(bool show) {
		showLocations = show;
		buttonListRoot.gameObject.SetActive (showLocations);

		if (showLocations) {
			expandArrowImg.rectTransform.localRotation = Quaternion.AngleAxis(-90, Vector3.forward);
		} else {
			expandArrowImg.rectTransform.localRotation = Quaternion.AngleAxis(0, Vector3.forward);
		}
	}

	private void OnGatherClick(Quest.GatherQuest quest) {
		MissionMessages.RedeemGather (quest.id, OnRedeem, ErrorPanel.DoStandardError);
	}

	private void OnRedeem(NetMsg.Response response) {
		Rewards.EphemeralResponse eph = new Rewards.EphemeralResponse ();
		response.DeserializeInto (eph);

		// After the rewards are confirmed, a quest still in Started status reopens its UI at
		// Standard mastery. Otherwise the panel is closed, if it is found, and the quest
		// continues.
		RewardsPanel.Build ().Rewards (eph.rewards).OnConfirm (() => {
			if(_quest.status == Quest.Status.Started) {
				_quest.OpenUI(Quest.MasteryLevel.Standard);
			} else {
				GatherQuestPanel panel = UIMgr.Instance.FindPanel<GatherQuestPanel> ();
				if (panel != null) {
					panel.Close ();
					_quest.Continue ();
				}
			}
		}).Show ();
	}

	private void OnLocationSelected(string place, Quest.GatherQuest quest) {
		// Away from the place, the panel closes, the travel popup is shown, and the panel reopens
		// whether or not travel was accepted. Accepting also marks the quest as pending travel on
		// the HUD.
		if (Account.Instance.character.location.place == place) {
			// Simple case of at location, request redeem.
			OnGatherClick(quest);
		} else {
			Close ();
			TravelConfirmationPopup.Build ()
				.Destination(Account.Instance.character.navMap.FindPlace(place))
				.OnComplete((bool accepted) => {
					if(accepted) {
						HUD.SetQuestPendingTravel(quest);
					}
					Open();
            })
			.Show ();
		}
	}

    private void OnGetItemClick(Quest.GatherQuest.Demand demand)
    {		
        getItemRect.gameObject.SetActive(true);
        itemListRoot.gameObject.SetActive(false);
        expandLocationBtn.gameObject.SetActive(false);
        buttonListRoot.gameObject.SetActive(false);
		locationTitleTxt.gameObject.SetActive(false);

        Character character = Account.Instance.character;

        itemNameTxt.text = demand.prompt;
		// Shows the character's current count of that archetype, for example "3 Available".
		itemAvailableTxt.text = string.Format ("{0} Available", character.GetItemCount (demand.archetypeId));
        ItemSource[] sources = demand.sources;
        var sourceContext = new GatherSourceContext(_quest);

        itemSourceRoot.ClearChildren();
        for (int i = 0; i < sources.Length; i++)
        {
            EquipQuestListItem item = Instantiate<EquipQuestListItem>(itemSourcePrefab);
            item.transform.SetParent(itemSourceRoot, false);
            item.SetSource(sources[i], sourceContext);
        }
    }

    /// <summary>
    /// Gives the source items a way to close this panel and a conflict context tied to the same
    /// quest.
    /// </summary>
    class GatherSourceContext : ItemSourceContext {
        readonly Quest.GatherQuest _quest;

        public GatherSourceContext(Quest.GatherQuest quest) {
            _quest = quest;
        }

        public void Close() {
            UIMgr.Instance.ClosePanel<GatherQuestPanel>();
        }

		public ConflictContext CreateConflictContext() {
			return new GatherConflictContext(_quest);
		}
    }

}
