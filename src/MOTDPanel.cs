/*
 * Full-screen panel for the account's message of the day. OnEnter fills the subject, the body and
 * an optional banner and wires the close button. OnExit invokes onClose, then clears the texts,
 * the banner and the close listeners so the next entry starts clean.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MOTDPanel : UIPanel
{
	public Button btnClose;

	public TextMeshProUGUI titleTxt;

	public TextMeshProUGUI subjectTxt;

	public TextMeshProUGUI bodyTxt;

	public WebSprite bannerImg;

	public UnityEngine.Events.UnityEvent onClose;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

	protected override void OnEnter()
	{
		base.OnEnter();
		if (btnClose != null)
		{
			btnClose.onClick.AddListener(Close);
		}
		subjectTxt.text = Account.Instance.motd.title;
		bodyTxt.text = Account.Instance.motd.text;
		if (Account.Instance.motd.image != null)
		{
			bannerImg.ImageRef = Account.Instance.motd.image;
			bannerImg.gameObject.SetActive(true);
		}
		else
		{
			bannerImg.gameObject.SetActive(false);
		}
	}

	protected override void OnExit()
	{
		base.OnExit();
		onClose.Invoke();
		subjectTxt.text = null;
		bodyTxt.text = null;
		bannerImg.ImageRef = null;
		if (btnClose != null)
		{
			btnClose.onClick.RemoveAllListeners();
		}
	}
}
