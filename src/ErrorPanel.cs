/*
 * Turns a failed network response into a localized title and message and shows them in one shared
 * error panel. The static entry points map the HTTP status to localized text. In production they
 * may replace that text with a system-status notice; otherwise they append the server's own
 * message. They then reuse or spawn the panel and route to it through the UI manager. The confirm
 * and cancel callbacks passed in are stored on the panel and run after it closes from one of its
 * two buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;


using TalreRia.Net;
using MiniJSON;
using TalreRia;

public class ErrorPanel : UIPanel
{
    public TextMeshProUGUI ErrorLabel;
    public TextMeshProUGUI Title;
    public Button ExitButton;
    public Button CloseButton;

    /// <summary>
    /// Set by DoStandardError and read by the button listeners wired in Start.
    /// </summary>
    private Action _onConfirm;
    private Action _onCancel;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Error; } }

    void Start ()
    {
        ExitButton.onClick.AddListener(() => {
            Close();
            if(_onConfirm != null)
                _onConfirm();
        });
        // With no cancel callback, closing falls back to the confirm callback, so a caller that
        // passes only onConfirm sees it run whichever button is used.
        CloseButton.onClick.AddListener(() => {
            Close();
            if(_onCancel != null) {
                _onCancel();
            }
            else if(_onConfirm != null) {
                _onConfirm();
            }
        });
    }
    public static void DoStandardErrorUnlockUI(NetMsg.Response response)
    {
        DoStandardErrorUnlockUI(response, null);
    }
    /// <summary>
    /// Clears the UI lock before showing the error. The one-argument overload fits the fleet
    /// requests' error callbacks, so a caller that locked the UI for a request gets it unlocked on
    /// failure.
    /// </summary>
    public static void DoStandardErrorUnlockUI(NetMsg.Response response, Action onConfirm)
    {
        UIMgr.Instance.IsUILocked = false;
        DoStandardError(response, onConfirm);
    }

    public static void ExtractErrorFromResponse(NetMsg.Response response, out string title, out string text)
    {
        // A null response keeps ServiceUnavailable, so it is reported with the 503 texts and no
        // server message is added.
        HttpStatusCode code = HttpStatusCode.ServiceUnavailable;
        if (response != null)
        {
            code = WebRequestUtil.GetStatusCode(response.rawRequest);
        }
        HttpStatus status = WebRequestUtil.GetStatus(code);
        
        // default error text and title based on http status code
        text = string.Empty;
        // Codes with their own explanatory text keep special_code true, which blocks the
        // system-status override below; 503 and the generic fallbacks clear it.
        bool special_code = true;
        switch (code)
        {
            case HttpStatusCode.Unauthorized:
                title = LanguageManager.Get("Error401");
                text = LanguageManager.Get("Error401Text");
            break;
            case HttpStatusCode.Forbidden:
                title = LanguageManager.Get("Error403");
                text = LanguageManager.Get("Error403Text");
            break;
            case HttpStatusCode.NotFound:
                title = LanguageManager.Get("Error404");
                text = LanguageManager.Get("Error404Text");
            break;
            case HttpStatusCode.BadRequest:
                title = LanguageManager.Get("Error400");
                text = LanguageManager.Get("Error400Text");
            break;
            case HttpStatusCode.UpgradeRequired:
                title = LanguageManager.Get("Error426");
                text = LanguageManager.Get("Error426Text");
            break;
            case HttpStatusCode.RequestTimeout:
                title = LanguageManager.Get("Error408");
                text = LanguageManager.Get("Error408Text");
            break;
            
            case HttpStatusCode.ServiceUnavailable:
                title = LanguageManager.Get("Error503");
                text = LanguageManager.Get("Error503Text");
                special_code = false;
                break;
            default:
                special_code = false;
                // Unlisted codes fall back by class: client-error codes get the generic client
                // texts, server-error codes the server texts, and anything else the plain error
                // texts.
                switch (status)
                {
                    case HttpStatus.ClientError:
                        title = LanguageManager.Get("ErrorClient");
                        text = LanguageManager.Get("ErrorClientText");
                    break;
                    case HttpStatus.ServerError:
                        title = LanguageManager.Get("ErrorServer");
                        text = LanguageManager.Get("ErrorServerText");
                        break;
                    default:
                        title = LanguageManager.Get("Error");
                        text = LanguageManager.Get("ErrorText");
                        break;
                }
                break;
        }

        // display system error as override if it exists
        SystemStatusMessage sys_status = null;
        // A system-status notice is looked up only in the production environment and only for
        // non-special codes; when one exists it replaces both title and text.
        if(Config.GetString("env") == "production" && special_code == false) {
            // attempt to create a system message first, but only if this is not a special error with a languaged based explanatory text
            string lang = "en";
            // The account language wins; otherwise the device language's ISO code, lowercased,
            // picks the notice.
            if(Account.Instance.lang != null) {
                lang = Account.Instance.lang;
            }
            else {
                lang = LanguageManager.ISOCodeFromSystemLanguage(Application.systemLanguage).ToString().ToLower();
            }
            sys_status = SystemStatus.Instance.GetSystemStatus(lang);
        }
        if(sys_status != null) {
            title = sys_status.title;
            text = sys_status.message;
        }
        else if (response != null && !string.IsNullOrEmpty(response.rawRequest.text))
        {
            // otherwise attempt to parse the error message from the server and display that
            var json = Json.Deserialize(response.rawRequest.text) as IDictionary;
            object serverMessage = null;
            if(json != null) {
                // A JSON object may nest its message under system; when that key is absent the
                // top-level message is read instead.
                var system = json["system"] as IDictionary;
                var parent = (system ?? json);
                serverMessage = parent["message"];
            }
            else {
                string rawText = response.rawRequest.text;
                // A body that is not a JSON object is shown raw, cut to its first 1000 characters.
                if(rawText.Length > 1000) {
                    rawText = rawText.Substring(0, 1000);
                }
                serverMessage = rawText;
            }
            if(serverMessage != null) {
                // The server message is appended to the status text; e.g. a 404 whose body is
                // {"message":"x"} yields the Error404Text string, a new line, then - x.
                text += string.Format("\n- {0}", serverMessage.ToString());
            }
            else if(json["error"] != null) {
                // maybe this is the "other" error format
                try {
                    // A body with an error entry but no message replaces the text with the parsed
                    // errors when that parse gives a non-empty result; any exception there is
                    // swallowed and the status text stays.
                    var dbg_error = ErrorHandlingUtil.ParseResponseErrors(response, "error");
			        if (!string.IsNullOrEmpty(dbg_error)) {
                        text = dbg_error;
                    }
                }
                catch {}
            }
        }
    }
    public static void DoStandardError(NetMsg.Response response)
    {
        DoStandardError(response, null);
    }
    public static void DoStandardError(NetMsg.Response response, Action onConfirm, Action onCancel = null)
    {
        string title;
        string text;
        ExtractErrorFromResponse(response, out title, out text);

        DoStandardError(title, text, onConfirm, onCancel);
    }
    public static void DoStandardError(string title, string explanation, Action onConfirm = null, Action onCancel = null)
    {
        // display global error
        // make sure only one exists
        var error = UnityEngine.Object.FindObjectOfType<ErrorPanel>();
        if(error == null) {
            var go = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>("UI/ErrorPanel")) as GameObject;
            error = go.GetComponent<ErrorPanel>();
        }

        // assign parameters
        error.ErrorLabel.text = explanation;
        error.Title.text = title;
        // Each call replaces both callbacks, so a second error shown before the first is closed
        // discards the first error's callbacks.
        error._onConfirm = onConfirm;
        error._onCancel = onCancel;

        // show error panel
        UIMgr.Instance.GotoPanel(typeof(ErrorPanel));
    }
}
