/*
 * Clickable map billboard whose colour and icon reflect a New or InProgress action. Clicking opens
 * the sector map, zoomed over zoomTime to the billboard's map position.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapCallToActionPrefab : MonoBehaviour
{
	public SectorMapBillboard billboard;
	public Image actionIcon;
	public Button actionButton;
	public Color newActionColor;
	public Color inProgressColor;
	public ActionSprites actionSprites;
	public float zoomTime;
	
	State _state;
	/// <summary>
	/// False until the first assignment, so the first set always applies, even when it equals the
	/// default New state.
	/// </summary>
	bool _stateApplied;
	
	public State state
	{
		get
		{
			return _state;
		}
		set
		{
			if(_stateApplied && value == _state)
				return;
			
			_state = value;
			_stateApplied = true;
			
			switch(_state)
			{
			case State.New:
				actionButton.image.color = newActionColor;
				actionIcon.sprite = actionSprites.newAction;
				break;
			case State.InProgress:
				actionButton.image.color = inProgressColor;
				actionIcon.sprite = actionSprites.inProgress;
				break;
			}
		}
	}
	
	public enum State
	{
		New,
		InProgress
	}
	
	void Start()
	{
		actionButton.onClick.AddListener(OnAction);
	}
	
	public void Init(Vector2 position, State state, Camera cam, MapCameraInputController cameraInputController)
	{
		billboard.UpdatePosition(position, cam, cameraInputController);
		
		// Going through the property applies the colour and sprite even on the first call.
		this.state = state;
	}
	
	void OnAction()
	{
		SectorMapPanel.Open().ToPoint(billboard.mapPos).Time(zoomTime).Delay(0).Show();
	}
	
	[System.Serializable]
	public class ActionSprites
	{
		public Sprite newAction;
		public Sprite inProgress;
	}
}
