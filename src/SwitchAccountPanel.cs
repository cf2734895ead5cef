/*
 * Lets the player sign in with email and password or Facebook, start a new account, or reset to a
 * fresh guest account. Each attempt creates an OAuth2Client. A successful login goes through
 * OnPreSignIn, which merges the current guest account into the new one when the loaded session
 * belongs to a guest. It then reaches OnTokenRetrieved, which saves the token and requests the
 * player. The UI is locked when a request starts and unlocked in the success and failure handlers.
 * A handler given through Builder receives the result in place of the default message popups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using MiniJSON;
using TMPro;
using TalreRia;
using AccessToken = TalreRia.AccessToken;

public class SwitchAccountPanel : UIPanel
{
	public InputField emailField;
	public InputField passwordField;
	public Button submitBtn;
	public Button closeBtn;
	public Button facebookBtn;
	public Button newAccountBtn;
	public Button resetAccountBtn;
	public Button forgotPasswordBtn;
	public TextMeshProUGUI versionDisplay;
	public TextMeshProUGUI alvatraTitleTxt;
	public TextMeshProUGUI facebookTitleTxt;
	/// <summary>
	/// Replaced with a new client on every login, reset or merge attempt.
	/// </summary>
	private OAuth2Client oauth2Client;
	private CompletionHandler _onComplete;
	
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }
	
	void Start()
	{
		submitBtn.onClick.AddListener(OnSubmit);
		facebookBtn.onClick.AddListener(delegate {
			// An existing Facebook session skips the permission prompt. Otherwise OnFacebookAuth
			// continues once the SDK login returns.
			if (FB.IsLoggedIn) {
				LoginWithFacebook();
			} else {
				var permissions = new List<string>() { "email", "user_friends" };
				FB.LogInWithReadPermissions(permissions, OnFacebookAuth);
			}
		});
		resetAccountBtn.onClick.AddListener(OnResetAccount);
		forgotPasswordBtn.onClick.AddListener(delegate {
			string uriStr = string.Format("{0}auth/reset", Config.GetString("platform"));
			Application.OpenURL(uriStr);
		});

		closeBtn.onClick.AddListener(Close);

		versionDisplay.text = string.Format("Revision {0}", BuildVersion.Revision);
	}

	public void CheckLoggedInStatus()
	{
		if(FB.IsLoggedIn) {
			// grab the username - fascinating we need to do this... Why not store it, facebook?
			FB.API("me?fields=name", HttpMethod.GET, delegate(IGraphResult fbResult) {
				if(fbResult.Error == null) {
					IDictionary<string,object> result = fbResult.ResultDictionary;
					string name = result["name"].ToString();
					facebookTitleTxt.text = LanguageManager.Get("LoggedInName", name);
				}
			});
		} else {
			facebookTitleTxt.text = LanguageManager.Get("FacebookTitle");
		}

		if(PlatformUser.IsCurrentUserLoggedIn) {
			alvatraTitleTxt.text = LanguageManager.Get("LoggedInName", PlatformUser.CurrentUser._email);
			newAccountBtn.gameObject.SetActive(false);
		} else {
			alvatraTitleTxt.text = LanguageManager.Get("LoginTitle");
			newAccountBtn.gameObject.SetActive(true);
			// Removing before adding keeps repeated OnEnter calls from stacking duplicate
			// listeners.
			newAccountBtn.onClick.RemoveListener(OnNewAccount);
			newAccountBtn.onClick.AddListener(OnNewAccount);
		}
	}

	public void OnNewAccount()
	{
		// dbid check
		if(Config.GetInt("dbid_enabled") == 1) {
			// now we redirect to the email sign up panel
			Close();
			UIMgr.Instance.GotoPanel(typeof(UpdateAccountPanel));
		} else {
			Debug.LogWarning("Play Now requires dbid to be enabled! Check your config settings.");
			return;
		}
	}
	
	public void OnResetAccount()
	{
		// When no confirmation panel can be found, the standard error popup asks instead, with
		// DoResetAccount as confirm and an empty cancel.
		var confirmationPanel = UIMgr.Instance.FindPanel<ConfirmationPopupPanel>();
		if(confirmationPanel != null) {
			ConfirmationPopupPanel.Build()
				.Title("Account Reset")
				.Message("Are you sure you want to reset your account? All progress and data will be lost.")
				.UseBigConfirm(false)
				.ConfirmText("Reset")
				.OnConfirm(DoResetAccount)
				.Show();
		} else {
			ErrorPanel.DoStandardError("Account Reset", "Are you sure you want to reset your account? All progress and data will be lost.", DoResetAccount, () => { });
		}
    }

	protected override void OnEnter ()
	{
		base.OnEnter ();

		CheckLoggedInStatus();
		
	}

	private void DoResetAccount()
	{
		//check if dbid is enabled, it's required for this current build of PlayNow
		if(Config.GetInt("dbid_enabled") == 1) {
			// Guest provisioning goes to OnTokenRetrieved directly, so a reset never takes the
			// merge check in OnPreSignIn.
			oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
			UIMgr.Instance.IsUILocked = true;
			oauth2Client.ProvisionGuest(OnTokenRetrieved, OnGuestSigninFail);
			// Log the custom event of the reset
			new CustomEvent(this, "reset_account").Send();
		} else {
			Debug.LogWarning("Play Now requires dbid to be enabled! Check your config settings.");
			return;
		}
	}
	
	public void OnFacebookAuth(ILoginResult result)
	{
		Debug.Log("OnFacebookAuth: Callback executing!");
		// The login result itself is not inspected; only the SDK's logged-in state decides.
		if(FB.IsLoggedIn) {
			LoginWithFacebook();
		} else {
			Debug.Log("Facebook user was NOT signed in!");
		}
	}
	
	public void LoginWithFacebook()
	{
		if(FB.IsLoggedIn) {
			UIMgr.Instance.IsUILocked = true;
			oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
			var token = Facebook.Unity.AccessToken.CurrentAccessToken;
			Debug.Log(string.Format("LoginWithFacebook: User Logged in -> fbUserId={0},fbPerms={1}", token.UserId, token.Permissions.ToString()));
			// The platform login with the Facebook token goes through the same merge check as
			// email login.
			oauth2Client.LoginThirdParty("facebook", token.TokenString, token.UserId, OnPreSignIn, OnFacebookSigninFail);
		} else {
			Debug.Log("Facebook user is NOT signed in!");
		}
	}
	
	public void OnSubmit()
	{
		// Locked before the branch, so every path depends on its success or failure handler to
		// unlock.
		UIMgr.Instance.IsUILocked = true;

		//check if dbid is enabled, it's required for this current build of PlayNow
		if(Config.GetInt("dbid_enabled") == 1) {
			oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
			// With dbid enabled, the credentials are traded for a token first. The other branch
			// signs in directly and skips the token and merge steps.
			oauth2Client.LoginUser(emailField.text, passwordField.text, OnPreSignIn, OnSigninFail);
		} else
		{
			// make the request
			LoginMessages.SignIn(emailField.text, passwordField.text, OnSigninSuccess, OnSigninFail);
		}
	}

	/// <summary>
	/// Ensure that we are fine to merge accounts
	/// </summary>
	/// <param name="token"></param>
	private void OnPreSignIn(AccessToken token)
	{
		// A token already loaded is the current session. Its user info tells whether that session
		// is a guest, whose email is the dbid followed by a fixed domain.
		if (AccessToken.IsTokenLoaded) {
			oauth2Client.PerformTokenRequest(new UserInfoRequest(), AccessToken.TokenInstance, (Dictionary<string, object> userData) => {
				if (userData.ContainsKey("email")) {
					string email = userData["email"].ToString();
					string guestEmail = string.Format("{0}@jalvolio.com", Account.Instance.dbid.ToString());

					//if we are merging an email account, attempt to merge the guest account
					if(email == guestEmail) {
						// The guest session's token and the newly obtained token are passed on
						// together.
						PerformMerge(AccessToken.TokenInstance, token);
					} else {
						OnTokenRetrieved(token);
					}
				}
			}, OnPlatformRequestFail);

		} else {
			OnTokenRetrieved(token);
		}
	}

	private void PerformMerge(AccessToken guestToken, AccessToken dbidToken) {

		// Asks for the new account's user info with the new token. Its "id" is the dbid used for
		// the existence check and the welcome.
		oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));

		//dbid token we will use to get our dbid details and our guest token, so we can merge them
		oauth2Client.PerformTokenRequest(new UserInfoRequest(), dbidToken, (Dictionary<string, object> userData) => {
			if(userData.ContainsKey("id")) {
                long dbid = System.Convert.ToInt64(userData["id"]);
				//attempt to check if the account already exists
				LoginMessages.CheckPlayerExists(dbid, (NetMsg.Response existSuccess) => {
					Dictionary<string, object> results = Json.Deserialize(existSuccess.rawRequest.text) as Dictionary<string, object>;

					if(results.ContainsKey("player_exists")) {
						bool playerExists = System.Convert.ToBoolean(results["player_exists"]);

						//if the player exists, we need to confirm they wish to continue
						if(playerExists) {
							// Unlocked while the player decides. Confirming locks again and signs
							// in to the existing game without merging; cancelling leaves the
							// current session.
							UIMgr.Instance.IsUILocked = false;
							ConfirmationPopupPanel.Build()
								.Title("Disruptor Beam Account")
								.Message("We've detected an existing Star Trek Timelines game in this account. Would you like to continue, or cancel and remain in the current game?")
								.ConfirmText("Continue")
								.OnConfirm(()=>{
									UIMgr.Instance.IsUILocked = true;
									OnTokenRetrieved(dbidToken);
							}).Show();

						} else { //the player doesn't exist, so we'll merge as intended

							//proceed with merge
							LoginMessages.MergeAccount(dbidToken.Token,
								(NetMsg.Response mergeSuccess) => {
									Dictionary<string, object> mergeResults = Json.Deserialize(mergeSuccess.rawRequest.text) as Dictionary<string, object>;
									if(mergeResults.ContainsKey("success")) {
										bool mergeSucceeded = System.Convert.ToBoolean(mergeResults["success"]);
										// Only a "success" value that converts to true counts.
										// Both a false value and a missing key show the same
										// dismiss popup.
										if (mergeSucceeded) {
											OnMergeSuccessful(dbidToken, dbid, userData["username"].ToString());
										} else {
											UIMgr.Instance.IsUILocked = false;
											ConfirmationPopupPanel.Build()
												.Title("Disruptor Beam Account")
												.Message("Un unknown error occurred. Please try again later.")
												.ConfirmText("Dismiss")
												.UseBigConfirm(true)
												.Show();
										}
									} else {
										UIMgr.Instance.IsUILocked = false;
										ConfirmationPopupPanel.Build()
											.Title("Disruptor Beam Account")
											.Message("Un unknown error occurred. Please try again later.")
											.ConfirmText("Dismiss")
											.UseBigConfirm(true)
											.Show();
									}
								},
								(NetMsg.Response mergeError) => {
									OnSigninFail(mergeError);
								}
							);
						}
					}
				},
				(NetMsg.Response existError) => {
					OnSigninFail(existError);
				}
				);
			} else {
				// Without an "id" the merge stops with the UI unlocked and no message.
				UIMgr.Instance.IsUILocked = false;
			}
		}, (NetMsg.Response userError) => {
			OnSigninFail(userError);
		});
	}

	/// <summary>
	/// The function that is called once the merge has successfully completed
	/// </summary>
	/// <param name="token"></param>
	private void OnMergeSuccessful(AccessToken token, long dbid, string userName) {
		// The new token becomes the saved instance before the player request. This path shows its
		// own welcome and does not call _onComplete.
		AccessToken.SaveInstance(token);
		LoginMessages.Player((NetMsg.Response response) => {
			UIMgr.Instance.IsUILocked = false;
			Close();
			ErrorPanel.DoStandardError("Welcome", string.Format("Welcome {0}! You are now signed in to Star Trek Timelines.", userName), null, null);
		}, OnSigninFail);
	}
	
	// This event handler is called when we successfully receive a token, we pick up the responsibility of logging the user in using this token
	private void OnTokenRetrieved(AccessToken token)
	{
		// Shared end point of reset, login and declined merge: the token is stored before the
		// player data is requested.
		AccessToken.SaveInstance(token);
		LoginMessages.Player(OnSigninSuccess, OnSigninFail);
	}
	
	private void OnPlatformRequestFail(NetMsg.Response response) {
		UIMgr.Instance.IsUILocked = false;
		Close();
		if(_onComplete != null) {
			_onComplete(false, response);
		} else {
			ErrorPanel.DoStandardError("Error", "An unknown error occurred, please try again later.", null, null);
		}
	}
	
	private void OnGuestSigninFail(NetMsg.Response response) {
		UIMgr.Instance.IsUILocked = false;
		Close();
		if(_onComplete != null) {
			_onComplete(false, response);
		} else {
			ErrorPanel.DoStandardError("Account Reset", "An error occurred while resetting the account. Please try again later.", null, null);
		}
	}
	
	private void OnFacebookSigninFail(NetMsg.Response response) {
		UIMgr.Instance.IsUILocked = false;
		Close();
		if(_onComplete != null) {
			_onComplete(false, response);
		} else {
			Debug.Log(string.Format("OnFacebookSigninFail: response={0}", response.rawRequest.text));
			ErrorPanel.DoStandardError("Facebook", "An error occurred while signing you in with Facebook. Please try again later.", null, null);
		}
	}
	
	/// <summary>
	/// Unlike the other failure handlers, this closes the panel only when a completion handler
	/// exists. Without one the panel stays open so the credentials can be retried.
	/// </summary>
	private void OnSigninFail(NetMsg.Response response) {
		UIMgr.Instance.IsUILocked = false;
		if(_onComplete != null) {
			_onComplete(false, response);
			Close();
		} else {
			ErrorPanel.DoStandardError("Invalid Credentials", "Unable to sign in. Please check your email or password and try again.", null, null);
		}
	}

	private void OnSigninSuccess(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		Close();
		if(_onComplete != null) {
			_onComplete(true, response);
		} else {
			// Without a completion handler the player is told to restart the application.
			ErrorPanel.DoStandardError("Account Switched", "Your account has been changed, please quit the application and restart.", null, null);
		}
	}

	public static Builder Build()
	{
		// Reuses a panel the UI manager already knows. Otherwise it loads the prefab from
		// Resources and instantiates a new one.
		var panel = UIMgr.Instance.FindPanel<SwitchAccountPanel>();
		if(panel == null) {
			var go = Object.Instantiate(Resources.Load<GameObject>("UI/SwitchAccountPanel"));
			panel = go.GetComponent<SwitchAccountPanel>();
		}
		
		return new Builder(panel);
	}

	public class Builder
	{
		private CompletionHandler _onComplete;
		
		private readonly SwitchAccountPanel _panel;
		
		public Builder(SwitchAccountPanel panel)
		{
			_panel = panel;
		}
		
		public Builder OnComplete(CompletionHandler onComplete)
		{
			_onComplete = onComplete;
			return this;
		}

		public void Show()
		{
			// The handler is copied at Show, so a Builder with no OnComplete sets it to null and
			// clears one left from an earlier use.
			_panel._onComplete = _onComplete;
			_panel.Open();
		}
	}

	public delegate void CompletionHandler(bool success, NetMsg.Response response);

}
