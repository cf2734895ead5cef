/*
 * Settings popup for sound volume, interface language, account linking and build details. Start
 * wires the volume slider, which applies and stores the volume and sends an analytics event, along
 * with the close, bridge crew and game launcher buttons. OnEnter syncs the language toggles to the
 * current language, adds their listeners and shows either a switch-account control (for a Facebook
 * or platform login) or a create-account control. OnExit removes those listeners, since OnEnter
 * adds them on every entry. Picking a language asks for confirmation, saves the choice on the
 * server and restarts the game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Facebook.Unity;
using System.Collections.Generic;
using TMPro;

using TelveVia;
using TalreRia;

public class SettingsPanel : UIPanel 
{
    
    public Slider soundSlider;
    public Button bridgeCrewBtn;
    
    public Button switchAccountBtn;
    public TextMeshProUGUI switchAcctText;
    
    public Button createAccountBtn;
    public TextMeshProUGUI createAcctText;
    
    public Button closeBtn;
    public TextMeshProUGUI txtVolumeAmount;
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI DBIDnumberText;

    public Button btnTheGame;
    public TextMeshProUGUI btnTheGameText;

    /// <summary>
    /// Makes ToggleLanguage ignore toggle changes while the toggles are reset after a cancel.
    /// </summary>
    private bool _langConfirm;
    private string _currLanguage;
    public Toggle englishToggle;
    public Toggle germanToggle;
    public Toggle spanishToggle;
    public Toggle portugueseToggle;
    public Toggle frenchToggle;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.PopupInner; } }

    /// <summary>
    /// Maps the language codes used by the toggles to the localization keys of their display names.
    /// </summary>
    Dictionary<string, string> _langPairs = new Dictionary<string, string>() {{"EN", "English"},{"DE", "GermanLanguage"},{"ES", "SpanishLanguage"},{"PT", "PortugueseLanguage"},{"FR", "FrenchLanguage"}};

    void Start()
    {
        soundSlider.value = AudioListener.volume;
        // Example: a volume of 0.374 gives 37.4, which is rounded up to 38 before formatting.
        txtVolumeAmount.text = string.Format(LanguageManager.Get("Percent"), ((Mathf.CeilToInt(soundSlider.value * 100))).ToString());
        soundSlider.onValueChanged.AddListener( (value) => { 
            AudioListener.volume = soundSlider.value; 
            // onValueChanged fires on every change, so dragging the slider stores the value and
            // sends an event many times.
            Config.SetFloat("volume", soundSlider.value);
            txtVolumeAmount.text = string.Format(LanguageManager.Get("Percent"), ((Mathf.CeilToInt(soundSlider.value * 100))).ToString());
            new CustomEvent(this, "preferences")
            .Category("sound_value_set")
            .Value(soundSlider.value.ToString())
            .Send();
        });

        closeBtn.onClick.AddListener(Close);
        bridgeCrewBtn.onClick.AddListener(OpenBridgeCrew);

        if(versionText !=null ) versionText.text = string.Format("Revision {0}", BuildVersion.Revision);
        if(DBIDnumberText!= null) DBIDnumberText.text =string.Format("DBID: {0}", Account.Instance.dbid.ToString());

        // Settings closes before the game launcher panel opens.
        btnTheGame.onClick.AddListener(() => { Close(); UIMgr.Instance.GotoPanel(typeof(TheGameLauncherPanel)); });
    }

    protected override void OnExit() {
        // Clears the lambdas added in OnEnter; without this, each re-entry would stack another
        // listener.
        englishToggle.onValueChanged.RemoveAllListeners();
        germanToggle.onValueChanged.RemoveAllListeners();
        spanishToggle.onValueChanged.RemoveAllListeners();
        portugueseToggle.onValueChanged.RemoveAllListeners();
        frenchToggle.onValueChanged.RemoveAllListeners();
        switchAccountBtn.onClick.RemoveListener(SwitchAccount);
        createAccountBtn.onClick.RemoveListener(CreateAccount);

        base.OnExit();
    }

    protected override void OnEnter() {
        base.OnEnter();
        _currLanguage = LanguageManager.CurrentLanguage.ToString();
        // Runs before the listeners are added, so syncing the toggles cannot open a confirmation
        // popup.
        SetToggleLanguage();
        // Only the toggle that turns on reacts; the one turning off is ignored.
        englishToggle.onValueChanged.AddListener((a) => { if(englishToggle.isOn) ToggleLanguage("EN"); });
        germanToggle.onValueChanged.AddListener((a) => { if(germanToggle.isOn) ToggleLanguage("DE"); });
        spanishToggle.onValueChanged.AddListener((a) => { if(spanishToggle.isOn) ToggleLanguage("ES"); });
        portugueseToggle.onValueChanged.AddListener((a) => { if(portugueseToggle.isOn) ToggleLanguage("PT"); });
        frenchToggle.onValueChanged.AddListener((a) => { if(frenchToggle.isOn) ToggleLanguage("FR"); });

        // All account controls start hidden; the branches below show the pair that fits the login
        // state.
        createAccountBtn.gameObject.SetActive(false);
        switchAcctText.gameObject.SetActive(false);
        switchAccountBtn.gameObject.SetActive(false);
        createAcctText.gameObject.SetActive(false);

        if(FB.IsLoggedIn) {
            // The switch control appears only after the Graph API call returns the user's name
            // without error; on an error it stays hidden.
            FB.API ("me?fields=name", HttpMethod.GET, (IGraphResult fbResult) => {
                if(fbResult.Error == null) {
                    IDictionary<string, object> dict = fbResult.ResultDictionary;
                    string fbName = dict["name"].ToString ();
                    switchAccountBtn.gameObject.SetActive(true);
                    switchAcctText.gameObject.SetActive(true);
                    switchAccountBtn.onClick.AddListener(SwitchAccount);
                    switchAcctText.text = LanguageManager.Get("LoggedInName", fbName);
                }
            });
        } else if(PlatformUser.IsCurrentUserLoggedIn) {
            // A platform login shows the account email instead of a name.
            switchAccountBtn.gameObject.SetActive(true);
            switchAcctText.gameObject.SetActive(true);
            switchAccountBtn.onClick.AddListener(SwitchAccount);
            switchAcctText.text = LanguageManager.Get("LoggedInName", PlatformUser.CurrentUser._email);
        } else {
            // No login: offer account creation instead.
            createAccountBtn.gameObject.SetActive(true);
            createAcctText.gameObject.SetActive(true);
            createAccountBtn.onClick.AddListener(CreateAccount);
        }
    }

    private void SetToggleLanguage() {
        if(_currLanguage == "EN") { englishToggle.isOn = true; germanToggle.isOn = false; spanishToggle.isOn = false; portugueseToggle.isOn = false; frenchToggle.isOn = false; }
        else if(_currLanguage == "DE") { englishToggle.isOn = false; germanToggle.isOn = true; spanishToggle.isOn = false; portugueseToggle.isOn = false; frenchToggle.isOn = false; }
        else if(_currLanguage == "ES") { englishToggle.isOn = false; germanToggle.isOn = false; spanishToggle.isOn = true; portugueseToggle.isOn = false; frenchToggle.isOn = false; }
        else if(_currLanguage == "PT") { englishToggle.isOn = false; germanToggle.isOn = false; spanishToggle.isOn = false; portugueseToggle.isOn = true; frenchToggle.isOn = false; }
        else if(_currLanguage == "FR") { englishToggle.isOn = false; germanToggle.isOn = false; spanishToggle.isOn = false; portugueseToggle.isOn = false; frenchToggle.isOn = true; }

        // Clears the guard once the toggles match the current language again.
        _langConfirm = false;
    }

    void ToggleLanguage(string language) {
        // The guard is set during a cancel reset, so the toggle events that reset causes do not
        // reopen the popup.
        if(_langConfirm) return;
        
        if(_langPairs.TryGetValue(language, out var res)) {
            string formatLang = LanguageManager.Get(res);

            ConfirmationPopupPanel.Build().Title(LanguageManager.Get("ChangeLanguageTitle")).Message(LanguageManager.Get("ChangeLanguageMessage", formatLang)).OnConfirm(()=> {
                // Set before the change request is sent; on success the game is force-restarted,
                // and errors go to the standard error handler.
                Account.Instance.deferLanguageUpdate = true;
                PreferenceMessages.ChangeLanguage(language, (response) => {
                    GameInit.ForceRestart(true);
                }, 
                    ErrorPanel.DoStandardErrorUnlockUI
                );
            }).OnCancel(() => {
                // Sets the guard first, then resets the toggles to the current language;
                // SetToggleLanguage clears the guard when done.
                _langConfirm = true;
                SetToggleLanguage();
                //Reset to current language
            }).Show();
        }
    }

    void CreateAccount() 
    {
        // Closes settings before showing the account panel.
        Close();
        UpdateAccountPanel.Build().Show();
    }

    void SwitchAccount() 
    {
        Close();
        SwitchAccountPanel.Build().Show();
    }

    void OpenBridgeCrew() {
        // Opens the same account update panel as CreateAccount.
        Close();
        UpdateAccountPanel.Build().Show();
    }
    
    /// <summary>
    /// Serializable so Unity can edit toggle and language code pairs in the inspector.
    /// </summary>
    [System.Serializable] public class LanguageToggles {
        public Toggle toggle;
        public string language;
    }
}
