/*
 * Lets the player pick one crew member from a virtual scrolling list of the character's crew. A
 * Builder collects callbacks and options, copies them into the panel and calls Open. Open rebuilds
 * the candidate list by availability, optional validation and optional sorting, then sets the
 * panel as the list's item and prefab source. When a deselect button is enabled it takes list
 * index 0, and every crew row is shifted by _crewStartIndex. A new selection refreshes the visible
 * cards and fires the selection callback, and deleting the selected crew member moves the
 * selection to a neighbour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class SelectCrewPanel : UIReactionRoot, VirtualList.IListSource, VirtualList.IPrefabSource {
	public VirtualList.AbstractVirtualList crewList;
	public Button infoButton;
	public CanvasGroup canvasGroup;
	public RectTransform panelRect;
	public Vector2 openPivot;
	public Vector2 closePivot;
	public GameObject buttonContainer; //for now contains Close button and Info button
	public Button closeBtn;

	public bool showButtons; //Set if you want info buttons or not

	public Button deselectBtnPrefab;

	/// <summary>
	/// Takes effect only if deselectBtnPrefab is also assigned.
	/// </summary>
	private bool _useDeselect = false;
	/// <summary>
	/// 1 when the deselect button is listed first, else 0; every list index is offset by it.
	/// </summary>
	private int _crewStartIndex = 0;
	private bool _showActiveStatus;
	/// <summary>
	/// When true, crew that are not Available are still listed.
	/// </summary>
	private bool _showOverflow = false;

	public UIPanel parentPanel;
	private List<Crew> _candidateCrew = new List<Crew>();
	private Crew _selectedCrew;

	private int _currSlot;
	private System.Action<Crew> _onSelected;
	private System.Action<CrewCard> _cardDecorator;
	private System.Action _onClose;
    private CrewValidator _crewValidator;
	private bool _filterInvalidCrew;
	private CrewSorter _crewSorter;
	private Skill[] _forceSkillDisplay = null;

	public void Start() {
		if(closeBtn != null) { closeBtn.onClick.AddListener(OnCloseClick); }
	}

	#region Standard PanelUI override functions
	public void Open(Crew initialCrew, bool autoSelectInitialCrew) {
		if(buttonContainer != null) {
			buttonContainer.SetActive(showButtons);
		}
		
		// Must be set before ListCrew, because Count, SetItem and PrefabAt all read it.
		_crewStartIndex = (_useDeselect && deselectBtnPrefab != null) ? 1 : 0;
		// Removes and then re-adds the handler, so repeated Opens never subscribe twice.
		AddOnDeleteListener();
		ClearSelectedCrew();
		PopulateCandidates();
		ListCrew();
		// With no initial crew the first candidate is used; if there are no candidates,
		// SelectCrew(null) returns early because the selection was just cleared.
		if(autoSelectInitialCrew) {
			if(initialCrew == null && _candidateCrew.Count >0) {
	            initialCrew = _candidateCrew[0];
	        } 
	        SelectCrew(initialCrew, false);
	    }
		Entered = true;
	}

	/** Call when closing the dialog or whenever you want to clear out listeners */
	public void Cleanup(bool retainPool = false) {
		//unlist out all listeners
		//Clear out list of crew.
		if(retainPool) {
			// Detaches the source but keeps the pooled cells for reuse; otherwise the list is
			// cleared.
			crewList.SetSource(null);
		} else {
			crewList.Clear();
		}
		infoButton.onClick.RemoveAllListeners();
		ClearSelectedCrew();
		Account.Instance.character.CrewDeleted -= OnCrewDeleted; //make sure we don't have a memory leak
	}
	#endregion
	
	private void PopulateCandidates() {
		var crew = Account.Instance.character.crew;
		_candidateCrew.Clear();
		foreach(var c in crew) {
			// Unavailable crew are skipped unless overflow is shown.
			if(!c.Available && !_showOverflow) continue;
			if(_filterInvalidCrew && _crewValidator != null) {
				// The validator's error text is ignored here; an invalid crew member is simply
				// left out.
				if(!_crewValidator(c, out var err)) {
					continue;
				}
			}
			_candidateCrew.Add(c);
		}
		if(_crewSorter != null) {
			_candidateCrew.Sort((c1, c2) => _crewSorter(c1,c2));
		}
	}
	
	private void ListCrew() {
		crewList.SetSource(this);
		// In a Unity ScrollRect, 1 is the top, so each Open starts at the first row.
		crewList.scrollRect.verticalNormalizedPosition = 1f;
	}

	private void UpdateCrewCard(CrewCard card, Crew crew) {
		card.showActiveStatus = _showActiveStatus;
		card.crew = crew;
		// Cards are recycled cells, so click handlers left from a previous crew member must be
		// removed.
		card.button.onClick.RemoveAllListeners();
		
		if(crew != null) {
			card.button.onClick.AddListener( () => { SelectCrew(crew); } );
		}
		UpdateCardSelection(card);
		// The decorator runs after the selection state is set, so it sees the card's final state.
		if(_cardDecorator != null) _cardDecorator(card);
		
		// Skill i is shown in card slot i for each forced skill.
		if(_forceSkillDisplay!=null) {
			for(int i=0;i<_forceSkillDisplay.Length;i++) {
				card.ShowSkillAtIndex(_forceSkillDisplay[i], i);
			}
		}
	}

	public void UpdateCardDecoration() {
		// Decorates only after the panel has been opened, and only when a decorator was supplied.
		if(!Entered || _cardDecorator == null) return;
		EachCrewCard(_cardDecorator);
	}

	private void UpdateCrewSelection() {
		//Buttons on all cards must be correctly set to interactible or not.
		EachCrewCard(UpdateCardSelection);
	}

	private void EachCrewCard(System.Action<CrewCard> action) {
		// Visits only the cells in view (from StartIndex up to, but not including, EndIndex); the
		// deselect button has no CrewCard and is skipped.
		for(int j=crewList.EndIndex, i=crewList.StartIndex;i<j;i++) {
			var crewItem = crewList.GetCell(i);
			if(crewItem == null) continue;
			var card = crewItem.GetComponent<CrewCard>();
			if(card != null) {
				action(card);
			}
		}
	}

	private void UpdateCardSelection(CrewCard card) {
		// The selected card is marked and made non-interactive, so clicking it again does nothing.
		card.button.interactable = (card.crew != _selectedCrew);
		card.selected = card.crew == _selectedCrew;
	}

	private void SelectCrew(Crew crew, bool playerDriven = true) {
		// Selecting the same crew member again fires no callback and plays no voice clip.
		if(_selectedCrew == crew) return;
		_selectedCrew = crew;

		UpdateCrewSelection();
		
		// Listeners receive null when the deselect button is used.
		_onSelected?.Invoke(crew);
		
		if(_selectedCrew == null) {
			ClearSelectedCrew();
		} 
		else {
			// The voice line plays only for player clicks, not for automatic selection.
			if(playerDriven) crew.PlayVOClip("hero");
		}
	}

	private void OnCloseClick() {
		_onClose?.Invoke();
		Entered = false;
	}

	private void ClearSelectedCrew() {
		_selectedCrew = null;
	}

	private void AddOnDeleteListener() {
		var ch = Account.Instance.character;
		ch.CrewDeleted -= OnCrewDeleted;
		ch.CrewDeleted += OnCrewDeleted;
	}

	private void OnCrewDeleted(Crew crew) {
		var idx = _candidateCrew.IndexOf(crew);
		if(idx < 0) return;
		_candidateCrew.RemoveAt(idx);
		crewList.Invalidate();
		// Example: with candidates A, B, C and C selected, deleting C leaves a count of 2, equal
		// to idx 2, so idx drops to 1 and B is selected. Deleting a selected B instead selects C,
		// which has moved into index 1.
		if(_selectedCrew == crew && _candidateCrew.Count > 0) {
			if(_candidateCrew.Count == idx) idx--; //select from next lowest chunk.
			SelectCrew(_candidateCrew[idx], false);
		}
	}
	
	/// <summary>
	/// Includes the deselect button slot when present.
	/// </summary>
	public int Count => _candidateCrew.Count + _crewStartIndex;

	public void SetItem(GameObject view, int index) {
		if(index < _crewStartIndex) {
			//do stuff for deselect button
			var btn = view.GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() => { SelectCrew(null); });
			return;
		}
		// Example: with the deselect button shown, list index 3 maps to candidate 2.
		var crew = _candidateCrew[index - _crewStartIndex];
		var card = view.GetComponent<CrewCard>();
		UpdateCrewCard(card, crew);
	}

	public GameObject PrefabAt(int index) {
		// The deselect slot uses its own prefab; crew rows get null.
		return (index < _crewStartIndex) ? deselectBtnPrefab.gameObject : null;
	}

	public static Builder Build(SelectCrewPanel panel) {
		return new Builder(panel);
	}

	/// <summary>
	/// Returns false to exclude a crew member when filtering is on; this panel never reads
	/// errorMessage.
	/// </summary>
	public delegate bool CrewValidator(Crew crew, out string errorMessage);
	/// <summary>
	/// Comparison passed to List.Sort: a negative result puts c1 before c2.
	/// </summary>
	public delegate int CrewSorter(Crew c1, Crew c2);

	public class Builder {
		private Crew _currentCrew;
		private System.Action<Crew> _onSelected;
		private CrewValidator _crewValidator;
		private CrewSorter _crewSorter;
		private System.Action<CrewCard> _cardDecorator;
		private System.Action _onClose;
		private Skill[] _forceSkillDisplays;
		private bool _filterInvalidCrew;
		private bool _autoSelectInitialCrew = false;
		/// <summary>
		/// Marks _currentCrew as selected after opening, without calling the selection callback.
		/// </summary>
		private bool _currentCrewIsSelected = false;
		private bool _showCloseButton;
		private bool _useDeselect;
		private bool _showActiveStatus;
		private bool _showOverflow;

		private readonly SelectCrewPanel _panel;
		
		public Builder(SelectCrewPanel panel) {
			_panel = panel;
		}

		public Builder CurrentCrew(Crew crew) {
			_currentCrew = crew;
			return this;
		}

		public Builder AutoSelectInitialCrew(bool val = true) {
			_autoSelectInitialCrew = val;
			return this;
		}

		public Builder CurrentCrewIsSelected() {
			_currentCrewIsSelected = true;
			return this;
		}

		public Builder UseDeselect() {
			_useDeselect = true;
			return this;
		}

		public Builder OnSelected(System.Action<Crew> onSelected) {
			_onSelected = onSelected;
			return this;
		}
		public Builder OnClose(System.Action onClose) {
			_onClose = onClose;
			return this;
		}

		public Builder CrewValidator(CrewValidator validator) {
			_crewValidator = validator;
			return this;
		}

		public Builder FilterInvalidCrew() {
			_filterInvalidCrew = true; return this;
		}

		public Builder CrewSorter(CrewSorter sorter) {
			_crewSorter = sorter;
			return this;
		}

		public Builder CardDecorator(System.Action<CrewCard> decorator) {
			_cardDecorator = decorator;
			return this;
		}

		public Builder ShowOverflow(bool overflow) {
			_showOverflow = overflow;
			return this;
		}

		public Builder ShowCloseButton() {
			_showCloseButton = true;
			return this;
		}

		public Builder ForceSkillDisplay(Skill[] skills) {
			_forceSkillDisplays = skills;
			return this;
		}
		
		public Builder ShowActiveStatus(bool val = true) {
			_showActiveStatus = val;
			return this;
		}

		/// <summary>
		/// Copies every option into the panel before Open, because Open and the list callbacks read
		/// them.
		/// </summary>
		public void Show() {
			_panel._crewValidator = _crewValidator;
			_panel._filterInvalidCrew = _filterInvalidCrew;
			_panel._crewSorter = _crewSorter;
			_panel._cardDecorator = _cardDecorator;
			_panel._onSelected = _onSelected;
			_panel._onClose = _onClose;
			_panel._useDeselect = _useDeselect;
			_panel._forceSkillDisplay = _forceSkillDisplays;
			_panel._showActiveStatus = _showActiveStatus;
			_panel._showOverflow = _showOverflow;
			
			if(_panel.closeBtn != null) {
				_panel.closeBtn.gameObject.SetActive(_showCloseButton);
			}
			
			_panel.Open(_currentCrew, _autoSelectInitialCrew);
			// Applied after Open, so it replaces any auto-selection Open made, without firing the
			// selection callback for this change.
			if(_currentCrewIsSelected) {
				_panel._selectedCrew = _currentCrew;
				_panel.UpdateCrewSelection();
			}
		}
	}
}
