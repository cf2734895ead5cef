/*
 * Registers its GameObject with TutorialManager under "PanelType:tutorial_id", using the type name
 * of the nearest parent UIPanel, so tutorial commands can target it.
 */
using UnityEngine;

public class TutorialID : MonoBehaviour
{
	public string tutorial_id;

	[HideInInspector]
	public string panelName;
	[HideInInspector]
	public string fullyQualifiedId;

	// Use this for initialization
	void Start()
	{
		UIPanel panel = this.GetComponentInParent<UIPanel>();
		panelName = panel.GetType().Name;
		fullyQualifiedId = string.Format("{0}:{1}", panelName, tutorial_id);

		TutorialManager.instance.RegisterTutorialID(fullyQualifiedId, gameObject);
	}
}
