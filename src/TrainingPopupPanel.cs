/*
 * Lists the experience-training items for one crew member. Open stores the crew and sets Entered.
 * OnEnter wires the buttons and subscribes Populate to item count changes, and OnExit undoes both.
 * Populate rebuilds the list: owned items use a training on the crew when clicked, items not owned
 * are dimmed and do nothing, and the faction mission prompt appears only when none are owned.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainingPopUpPanel : UIReactionRoot
{
	public GameObject factionMissionObject;
	public GameObject itemListObject;
	public RectTransform itemsRoot;
	public Button factionMissionBtn;
	public Button closeBtn;
	public ItemDisplay displayPrefab;
	private Crew _targetCrew;

	protected override void OnEnter()
	{
		base.OnEnter();
		closeBtn.interactable = true;
		// add the close
		closeBtn.onClick.AddListener(Close);
		factionMissionBtn.onClick.AddListener(OnFactionMission);

		Character userCharacter = Account.Instance.character;
		// Paired with the removal in OnExit. Without it, each entry would add another subscription
		// and rebuild the list repeatedly.
		userCharacter.ItemCountChanged += Populate;

		Populate();
	}

	protected override void OnExit()
	{
		base.OnExit();
		Character userCharacter = Account.Instance.character;
		userCharacter.ItemCountChanged -= Populate;
		// Removes every listener on these buttons, including any not added in OnEnter.
		factionMissionBtn.onClick.RemoveAllListeners();
		closeBtn.onClick.RemoveAllListeners();
		closeBtn.interactable = false;
	}

	public void Open(Crew targetCrew) {
		// The click handlers read this field when clicked, so they act on the most recent target
		// crew.
		_targetCrew = targetCrew;
		Entered = true;
	}

	public void Close() {
		Entered = false;
	}

	private void Populate() {
		// Cleared first because Populate runs again on every item count change.
		itemsRoot.ClearChildren();
		// Stays true only if the player owns none of the listed trainings.
		bool nope = true;
		
		foreach (EquipmentArchetype item in ConfigFromServer.Instance.crewExperienceTrainings)
		{
			ItemDisplay instance = (ItemDisplay)Instantiate(displayPrefab);
			instance.transform.SetParent(itemsRoot, worldPositionStays:false);
			Item userItem = Account.Instance.character.FindItemByArchetypeId(item.id);
			if (userItem != null)
			{
				//if we find even 1 item, trainings are available.
				nope = false;
			    instance.Set(userItem, delegate () {
					userItem.UseExperienceTraining(_targetCrew);
				});
			} else
			{
				instance.Set(item, delegate () {
					return; // no item
				});

				instance.itemCanvas.alpha = 0.3f;
			}
		}
		factionMissionObject.SetActive(nope);
	}

	private void OnFactionMission()
	{
		// Closes the crew details panel and opens the shuttle bay; this popup is not closed here.
		UIMgr.Instance.FindPanel<CrewDetailsPanel>().Close();
		UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
	}
	
}
