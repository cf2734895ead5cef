/*
 * Offers a button that, after a confirmation popup, provisions a new guest account and signs in as
 * it. The UI stays locked from the guest request until a success or failure callback runs. The new
 * token is saved before the player login is requested, and success only tells the user to restart.
 */
using TalreRia;
using UnityEngine.UI;

public class TutorialResetPanel : UIPanel
{
	public Button resetBtn;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.TutorialReset;

	private void Start()
	{
		if (resetBtn != null)
		{
			resetBtn.onClick.AddListener(delegate
			{
				ConfirmationPopupPanel.Build().Message("Are you sure you want to reset the game?").ConfirmText("RESET GAME")
					.CancelText("CANCEL")
					.UseBigConfirm(false)
					.OnConfirm(delegate
					{
						OAuth2Client oAuth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
						UIMgr.Instance.IsUILocked = true;
						// A failure in either the guest request or the following player login
						// lands in OnSigninFail.
						oAuth2Client.ProvisionGuest(OnTokenRetrieved, OnSigninFail);
					})
					.Show();
			});
		}
	}

	private void OnTokenRetrieved(AccessToken token)
	{
		AccessToken.SaveInstance(token);
		LoginMessages.Player(OnSigninSuccess, OnSigninFail);
	}

	private void OnSigninFail(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		ErrorPanel.DoStandardErrorUnlockUI(response);
	}

	private void OnSigninSuccess(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		ErrorPanel.DoStandardError("Account Switched", "Your account has been changed, please quit the application and restart.");
	}
}
