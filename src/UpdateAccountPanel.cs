/*
 * Upgrades the signed-in account, either with an email and password or by linking a Facebook
 * login. Both paths lock the UI and send a user-update request under the saved access token. A
 * reply holding an id closes the panel, shows a welcome popup and reloads the current user; any
 * other reply has its field errors listed. A player login follows only when the Builder supplied a
 * completion handler, and its result goes to that handler. Build reuses a panel the UI manager
 * already has or instantiates one from Resources.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using TalreRia;
using Facebook.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AccessToken = TalreRia.AccessToken;

public class UpdateAccountPanel : UIPanel
{
	public class Builder
	{
		private CompletionHandler _onComplete;

		private readonly UpdateAccountPanel _panel;

		public Builder(UpdateAccountPanel panel)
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
			_panel._onComplete = _onComplete;
			_panel.Open();
		}
	}

	/// <summary>
	/// Reports whether the follow-up player login succeeded, with the server's response.
	/// </summary>
	public delegate void CompletionHandler(bool success, NetMsg.Response response);

	public InputField emailField;

	public InputField passwordField;

	public Button submitBtn;

	public Button facebookBtn;

	public Button closeBtn;

	public Button backBtn;

	public TextMeshProUGUI versionDisplay;

	public TextMeshProUGUI facebookTitleTxt;

	private OAuth2Client oauth2Client;

	private CompletionHandler _onComplete;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Popup;

	private void Start()
	{
		submitBtn.onClick.AddListener(OnSubmit);
		facebookBtn.onClick.AddListener(OnFacebookSignup);
		closeBtn.onClick.AddListener(Close);
		backBtn.onClick.AddListener(Back);
		versionDisplay.text = string.Format(LanguageManager.Get("RevisionNumber"), BuildVersion.Revision);
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		// Refreshes the Facebook header each time the panel opens.
		CheckLoggedInStatus();
	}

	public void CheckLoggedInStatus()
	{
		if (FB.IsLoggedIn)
		{
			// The Graph call is asynchronous. The title keeps its previous text until a result
			// arrives, and keeps it on error.
			FB.API("me?fields=name", HttpMethod.GET, delegate(IGraphResult fbResult)
			{
				if (fbResult.Error == null)
				{
					IDictionary<string, object> resultDictionary = fbResult.ResultDictionary;
					string arg = resultDictionary["name"].ToString();
					facebookTitleTxt.text = LanguageManager.Get("LoggedInName", arg);
				}
			});
		}
		else
		{
			facebookTitleTxt.text = LanguageManager.Get("FacebookTitle");
		}
	}

	private void Back()
	{
		Close();
		UIMgr.Instance.GotoPanel(typeof(SwitchAccountPanel));
	}

	public void OnSubmit()
	{
		// Does nothing when either field is empty or no token is loaded; no message is shown.
		if (emailField.text != string.Empty && passwordField.text != string.Empty && AccessToken.IsTokenLoaded)
		{
			UIMgr.Instance.IsUILocked = true;
			oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
			// The single password input fills both the password and its confirmation.
			NameValueCollection fields = new NameValueCollection
			{
				{
					"email",
					emailField.text
				},
				{
					"password.password1",
					passwordField.text
				},
				{
					"password.password2",
					passwordField.text
				}
			};
			oauth2Client.PerformTokenRequest(new UserUpdateRequest(fields), AccessToken.TokenInstance, delegate(Dictionary<string, object> data)
			{
				UIMgr.Instance.IsUILocked = false;
				// Success is judged only by an "id" key in the reply.
				if (data.TryGetValue("id", out var _))
				{
					Close();
					ConfirmationPopupPanel.Build().TTitle("WelcomeToJalvoLio").TMessage("DorveraAccountCreation")
						.UseBigConfirm(true)
						.ConfirmText(LanguageManager.Get("Dismiss"))
						.Show();
					PlatformUser.LoadCurrentUser(this);
					if (_onComplete != null)
					{
						LoginMessages.Player(OnSigninSuccess, OnSigninFail);
					}
				}
				else
				{
					HandleErrors(data);
				}
			}, delegate
			{
				UIMgr.Instance.IsUILocked = false;
				ConfirmationPopupPanel.Build().TTitle("ErrorTitle").TMessage("ErrorText")
					.UseBigConfirm(true)
					.ConfirmText(LanguageManager.Get("Dismiss"))
					.Show();
			});
		}
	}

	public void OnFacebookSignup()
	{
		string[] perms = new string[2] { "email", "user_friends" };
		FB.LogInWithReadPermissions(perms, delegate(ILoginResult result)
		{
			// Proceeds whenever a Facebook session exists after the login call, whatever the
			// result object holds.
			if (FB.IsLoggedIn)
			{
				UIMgr.Instance.IsUILocked = true;
				oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
				NameValueCollection nameValueCollection = new NameValueCollection();
				Facebook.Unity.AccessToken currentAccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
				// The Facebook user id and token are sent as third-party credentials, together
				// with the client id.
				nameValueCollection.Add("thirdparty.name", "facebook");
				nameValueCollection.Add("thirdparty.uid", currentAccessToken.UserId);
				nameValueCollection.Add("thirdparty.access_token", currentAccessToken.TokenString);
				nameValueCollection.Add("client_id", Config.GetString("client_id"));
				oauth2Client.PerformTokenRequest(new UserUpdateRequest(nameValueCollection), AccessToken.TokenInstance, delegate(Dictionary<string, object> data)
				{
					UIMgr.Instance.IsUILocked = false;
					if (data.TryGetValue("id", out var _))
					{
						Close();
						ConfirmationPopupPanel.Build().TTitle("WelcomeToJalvoLio").TMessage("DorveraAccountCreation!")
							.UseBigConfirm(true)
							.ConfirmText(LanguageManager.Get("Dismiss"))
							.Show();
						PlatformUser.LoadCurrentUser(this);
						if (_onComplete != null)
						{
							LoginMessages.Player(OnSigninSuccess, OnSigninFail);
						}
					}
					else
					{
						HandleErrors(data);
					}
				}, delegate
				{
					UIMgr.Instance.IsUILocked = false;
					ConfirmationPopupPanel.Build().TTitle("ErrorTitle").TMessage("ErrorText!")
						.UseBigConfirm(true)
						.ConfirmText(LanguageManager.Get("Dismiss"))
						.Show();
				});
			}
			else
			{
				Debug.Log("Facebook user was NOT signed in!");
			}
		});
	}

	private void HandleErrors(Dictionary<string, object> errors)
	{
		string message = "Please verify the following errors.\n";
		// Only these nine keys are read, and others in the reply are ignored. Each value is
		// enumerated into one line per entry, so {"email": ["taken"]} adds " - taken".
		// Non-enumerable values are skipped.
		string[] fields = new string[9] { "email", "password.password1", "password.password2", "userName", "firstName", "lastName", "thirdparty.name", "thirdparty.uid", "thirdparty.access_token" };
		foreach (string field in fields)
		{
			if (!errors.ContainsKey(field))
			{
				continue;
			}
			System.Collections.IEnumerable fieldErrors = errors[field] as System.Collections.IEnumerable;
			if (fieldErrors == null)
			{
				continue;
			}
			foreach (object item in fieldErrors)
			{
				message += $" - {item} \n";
			}
		}
		ErrorPanel.DoStandardError("JalvoLio Account", message, delegate
		{
		});
	}

	private void OnTokenRetrieved(AccessToken token)
	{
		// The token is saved before the player login is requested.
		AccessToken.SaveInstance(token);
		LoginMessages.Player(OnSigninSuccess, OnSigninFail);
	}

	private void OnSigninFail(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		// Both outcomes close the panel. The handler, if any, gets the result; otherwise a
		// standard message is shown.
		Close();
		if (_onComplete != null)
		{
			_onComplete(success: false, response);
		}
		else
		{
			ErrorPanel.DoStandardErrorUnlockUI(response);
		}
	}

	private void OnSigninSuccess(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		Close();
		if (_onComplete != null)
		{
			_onComplete(success: true, response);
		}
		else
		{
			ErrorPanel.DoStandardError("Account Updated", LanguageManager.Get("AccountUpdatedMessage"));
		}
	}

	public static Builder Build()
	{
		UpdateAccountPanel updateAccountPanel = UIMgr.Instance.FindPanel<UpdateAccountPanel>();
		// When no panel is found, one is built from the "UI/UpdateAccountPanel" prefab in
		// Resources.
		if (updateAccountPanel == null)
		{
			GameObject obj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/UpdateAccountPanel"));
			updateAccountPanel = obj.GetComponent<UpdateAccountPanel>();
		}
		return new Builder(updateAccountPanel);
	}
}
