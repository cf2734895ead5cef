/*
 * Places a clickable event marker on the sector map at the event's marker coordinates, shows its
 * icon, and opens the event's UI on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventInfoPrefab : MonoBehaviour {
    public Button button;
    public SectorMapBillboard billboard;
    public WebSprite icon;

    GameEvent _event;

	private void Start () {
        button.onClick.AddListener(OnOpenEvent);
	}

    /// <summary>
    /// Init must run before any click, because OnOpenEvent uses the stored event.
    /// </summary>
    public void Init(GameEvent evt, Camera cam, MapCameraInputController cameraInputController) {
        _event = evt;
        billboard.UpdatePosition(new Vector2(_event.marker.x, _event.marker.y), cam, cameraInputController);
        icon.ImageRef = _event.marker_icon;
    }

    private void OnOpenEvent() {
        _event.OpenUI(null);
    }
}
