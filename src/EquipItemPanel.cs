/*
 * EquipPanelContext records one crew equipment slot: its definition and the archetype id equipped
 * there. EquipItemPanel is a view inside CrewDetailsPanel. Opening it with a context hides the
 * crafting and get sub-panels. It then loads the slot's archetype from ItemArchetypeCache and
 * counts the character's copies. SetItem picks one of three states: already equipped, ready to
 * equip, or must be built or obtained. The buttons are rewired on each populate, and DoGet and
 * DoCraft switch between the exclusive sub-panels.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class EquipPanelContext
{
	public readonly Crew crew;
	public readonly int index;

	public readonly EquipmentSlot slot;
	public readonly int equippedArchetype;

	/// <summary>
	/// index must be valid for both crew.equipmentSlots and crew.equipment. equippedArchetype is an
	/// int read at construction, and SetItem treats 0 as an empty slot.
	/// </summary>
	public EquipPanelContext (Crew crew, int index)
	{
		this.crew = crew;
		this.index = index;
		this.slot = crew.equipmentSlots[index];
		this.equippedArchetype = crew.equipment[index];
	}
}

public class EquipItemPanel : UIReactionRoot 
{
	public Button btnBack;

	public ItemDisplay itemDisplay;
	public TMPro.TextMeshProUGUI statusTxt;
	public CanvasGroup lockStatusGroup;

	public Button actionBtn;
	public TMPro.TextMeshProUGUI actionTxt;
	public Button equipBtn;
	public TMPro.TextMeshProUGUI equipTxt;

	public SelectCrewPanel selectCrewPanel;

	EquipPanelContext _context;
	EquipmentArchetype _archetype;
	Character _character;
	int _count;

	/// <summary>
	/// The get and crafting sub-panels are turned off before this view is entered, so only one of
	/// them is active at a time.
	/// </summary>
	public void Open(EquipPanelContext context)
	{
		var crewDetailsPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel> ();
		crewDetailsPanel.craftingPanel.Entered = false;
		crewDetailsPanel.equipGetPanel.Entered = false;

		crewDetailsPanel.equipGetPanel.gameObject.SetActive (false);
		crewDetailsPanel.craftingPanel.gameObject.SetActive (false);
		_context = context;

		Entered = true;
		PopulateEquipItems ();
	}

	void Start ()
	{
		btnBack.onClick.AddListener (OnBack);
	}

	/// <summary>
	/// Returns to selectCrewPanel when one is assigned; otherwise only this view is exited.
	/// </summary>
	void OnBack()
	{
		Cleanup ();
		Entered = false;
		if (selectCrewPanel != null)
			selectCrewPanel.Entered = true;
	}

	public void Cleanup()
	{
		_context = null;
		equipBtn.onClick.RemoveAllListeners ();
		actionBtn.onClick.RemoveAllListeners ();
	}


	/// <summary>
	/// true gives 0.8 alpha with input blocked; false restores full alpha and input.
	/// </summary>
	public void DimAndDisable(bool value = true)
	{
		//make the terminal look fuzzy
		GetComponent<CanvasGroup>().alpha = value ? 0.8f : 1;
		GetComponent<CanvasGroup>().interactable = value ? false : true;
	}

	/// <summary>
	/// SetItem only adds listeners, so they are cleared here first. The archetype callback reads
	/// _context, which Cleanup nulls.
	/// </summary>
	public void PopulateEquipItems()
	{
		equipBtn.onClick.RemoveAllListeners ();
		actionBtn.onClick.RemoveAllListeners ();

		_character = Account.Instance.character;
		
		ItemArchetypeCache.Instance.WithArchetype (_context.slot.archetypeId, archetype => {
			_archetype = archetype;
			_count = _character.GetItemCount (_archetype.id);
			SetItem ();
		});
	}

	/// <summary>
	/// Switches back to crew selection and sends the equip request using the smallest stack of the
	/// archetype. The success callback is empty, and the slot particle plays right after sending
	/// rather than on the reply.
	/// </summary>
	void DoEquip()
	{
		var crewDetailsPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel> ();
		crewDetailsPanel.equipItemPanel.Entered = false;
		crewDetailsPanel.selectCrewPanel.Entered = true;

		Item item = _character.FindSmallestStack (_archetype.id);
		
		ItemMessages.Equip (_context.crew.id, item.id, _context.index, request => {
		}, ErrorPanel.DoStandardError);

		if (crewDetailsPanel.selectCrewPanel.Entered == true) {
			if (crewDetailsPanel.detailCrewCard.eqpSlots [_context.index].equipParticle != null) {
				//show parcticles here
				crewDetailsPanel.detailCrewCard.eqpSlots [_context.index].equipParticle.Play ();
			}
		}
	}

	/// <summary>
	/// Hides the action button and shows the get sub-panel in place of crafting.
	/// </summary>
	void DoGet()
	{
		actionBtn.gameObject.SetActive (false);
		var crewDetailsPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel> ();
		crewDetailsPanel.craftingPanel.Entered = false;

		crewDetailsPanel.equipGetPanel.gameObject.SetActive (true);
		crewDetailsPanel.craftingPanel.gameObject.SetActive (false);
		crewDetailsPanel.equipGetPanel.Open (_context, _archetype, false);
	}

	/// <summary>
	/// Hides the action button and shows the crafting sub-panel in place of get.
	/// </summary>
	void DoCraft()
	{
		actionBtn.gameObject.SetActive (false);
		var crewDetailsPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel> ();
		crewDetailsPanel.equipGetPanel.Entered = false;

		crewDetailsPanel.equipGetPanel.gameObject.SetActive (false);
		crewDetailsPanel.craftingPanel.gameObject.SetActive (true);
		crewDetailsPanel.craftingPanel.Open (_context, _archetype);
	}

	/// <summary>
	/// The required level is always shown; it turns red, and the lock shows, when the slot level
	/// exceeds the crew level. A zero count shows "0" in red. An equipped slot overrides the text
	/// with "Equipped" and clears the count message. Example: slot level 10, crew level 8, count 3,
	/// nothing equipped gives the third branch (Build or Get) because the level check fails.
	/// </summary>
	public void SetItem()
	{
		statusTxt.color = UIConfig.UIColor.White;

		string messageVal = null;
		Color countColor = UIConfig.UIColor.RedIncomplete;

		if (_context.slot.level > _context.crew.level) {
			statusTxt.text = LanguageManager.Get ("RequiresLvl") + _context.slot.level.ToString ();
			statusTxt.color = UIConfig.UIColor.RedIncomplete;
			lockStatusGroup.alpha = 1;
		} else {
			statusTxt.text = LanguageManager.Get ("RequiresLvl") + _context.slot.level.ToString ();
			statusTxt.color = UIConfig.UIColor.White;
			lockStatusGroup.alpha = 0;
		}

		if (_count > 0) {
			countColor = UIConfig.UIColor.White;
		} else {
			messageVal = "0";
		}

		if (_context.equippedArchetype != 0) { //item is equipped
			statusTxt.text = LanguageManager.Get ("Equipped");

			actionBtn.gameObject.SetActive (false);
			equipBtn.gameObject.SetActive (true);

			equipTxt.text = LanguageManager.Get ("Understood");
			equipBtn.onClick.AddListener (OnBack);

			messageVal = null;

		} else if (_context.slot.level <= _context.crew.level && _count > 0) { //has level, has it, not equipped
			equipBtn.gameObject.SetActive (true);
			actionBtn.gameObject.SetActive (false);

			equipBtn.onClick.AddListener (DoEquip);
			equipTxt.text = LanguageManager.Get ("EquipItem");
		} else { //does not have item
			actionBtn.gameObject.SetActive (true);
			// Craftable archetypes offer Build; all others offer Get.
			if (_archetype.IsCraftable ()) {
				equipBtn.gameObject.SetActive (false);

				actionTxt.text = LanguageManager.Get ("Build");
				actionBtn.onClick.AddListener (DoCraft);
			} else {
				equipBtn.gameObject.SetActive (false);
				actionTxt.text = LanguageManager.Get ("Get");
				actionBtn.onClick.AddListener (DoGet);
			}
		}

		itemDisplay.Set (_archetype, _count, countColor, messageVal);
	}
}
