/*
 * Popup that shows a dispute's intro portrait and description. The static Open stores the dispute
 * on the shared panel instance before opening, because OnEnter reads it. OnExit clears the image,
 * the text and the stored dispute.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisputeOverviewPopUp : UIPanel
{
	public Button btnClose;
	public TMPro.TextMeshProUGUI descriptionTxt;
	public WebSprite crewPortrait;

	Dispute _dispute;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

	/// <summary>
	/// Opening through this method is what sets _dispute, which OnEnter dereferences.
	/// </summary>
	public static void Open(Dispute dispute)
	{
		var panel = UIMgr.Instance.FindPanel<DisputeOverviewPopUp> ();
		panel._dispute = dispute;
		panel.Open ();
	}

	void Start ()
	{
		btnClose.onClick.AddListener (Close);

		descriptionTxt.text = string.Empty;
	}

	protected override void OnEnter()
	{
		crewPortrait.ImageRef = _dispute.intro.portrait;
		descriptionTxt.text = _dispute.description;
	}

	protected override void OnExit()
	{
		crewPortrait.ImageRef = null;
		descriptionTxt.text = string.Empty;
		_dispute = null;
	}
}
