/*
 * Runs the captain settings panel. On enter it wires the buttons, shows the login state, fills the
 * level-unlock and avatar virtual lists, and reads fleet, level and name from the account
 * singleton. On exit it removes those listeners and clears both lists. A name edit or avatar pick
 * is held locally, in the input text and in _selectedCrewAvatar, and reaches the server only when
 * the matching submit button is pressed. IsUnsavedName and IsUnsavedAvatar decide whether closing
 * needs a confirmation. PopulateAvatars sorts avatars into default, available and locked groups.
 * The panel is itself the avatar list's source through Count and SetItem, with
 * _firstDisabledAvatar as the boundary between clickable and locked entries.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System.Collections.Generic;
using TMPro;
using TalreRia;

public class CharacterPanel : UIPanel, VirtualList.IListSource
{
    public Button closePanelButton;
    public Button avatarSubmitBtn;
    public Button nameSubmitBtn;
    public Button editNameBtn;
    public Button openFleetsBtn;
    public Button switchAccountBtn;
    public Button createAccountBtn;

    public TextMeshProUGUI loggedInTxt;

    public VirtualList.AbstractVirtualList levelUnlockList;
    public VirtualList.AbstractVirtualList avatarList;

    public ScrollRect sidePanelScroll;
    public CanvasGroup avatarCanvas;
    public CanvasGroup avatarBtnCanvas;

    public TextMeshProUGUI fleetName;
    public TextMeshProUGUI characterLevel;
    public TextMeshProUGUI sidePanelTitle;
    public TextMeshProUGUI nameFeedback;
    public TextMeshProUGUI instructionsText;
    public TextMeshProUGUI captainName;

    public InputField characterNameInput;
    public CanvasGroup nameCanvas;
    public CanvasGroup editNameCanvas;
    public TextMeshProUGUI placeHolderText;

    public CrewAvatarDisplay currentAvatarDisplay;

    /// <summary>
    /// Avatar picked in the list, saved or not. OnEnter sets it to the account's current avatar, so
    /// IsUnsavedAvatar stays false until a different one is chosen.
    /// </summary>
    private CrewAvatar _selectedCrewAvatar;
    /// <summary>
    /// Index in _allCrewAvatars of the first locked avatar; entries below it are clickable.
    /// Example: 2 default and 3 available avatars give 5, so indices 0 to 4 are selectable and 5
    /// onward are locked.
    /// </summary>
    private int _firstDisabledAvatar;
    /// <summary>
    /// Set by any change to the name field and cleared only after a successful update. OnNameSubmit
    /// sends nothing while it is false.
    /// </summary>
    private bool _isUnsavedName;
    /// <summary>
    /// Display order of the avatar list, rebuilt by PopulateAvatars and read by Count and SetItem.
    /// </summary>
    private List<CrewAvatar> _allCrewAvatars = new List<CrewAvatar>();

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

    protected override void OnEnter()
    {
        base.OnEnter();

        _isUnsavedName = false;
        // Any edit enables the submit button and marks the name as pending.
        characterNameInput.onValueChange.AddListener(a => SetUnsavedName());
        nameSubmitBtn.interactable = false; 

        nameFeedback.enabled = false;

        PopulateLevelUnlocks();

        // Both account buttons are hidden first so that at most one of them appears below.
        switchAccountBtn.gameObject.SetActive(false);
        createAccountBtn.gameObject.SetActive(false);

        // A Facebook login is checked before a platform login; either one shows the switch-account
        // button, and neither shows create-account.
        if (global::Facebook.Unity.FB.IsLoggedIn)
        {
            // The request is asynchronous. The switch button and the logged-in label appear only
            // when it returns without an error.
            global::Facebook.Unity.FB.API("me?fields=name", global::Facebook.Unity.HttpMethod.GET, fbResult => 
            {
                if (fbResult.Error == null)
                {
                    IDictionary<string, object> result = fbResult.ResultDictionary;
                    var fbName = result["name"].ToString();
                    switchAccountBtn.gameObject.SetActive(true);
                    switchAccountBtn.onClick.AddListener(SwitchAccount);

                    loggedInTxt.text = LanguageManager.Get("LoggedInName", fbName);
                }
            });
        }
        else if (PlatformUser.IsCurrentUserLoggedIn)
        {
            switchAccountBtn.gameObject.SetActive(true);
            switchAccountBtn.onClick.AddListener(SwitchAccount);
            loggedInTxt.text = LanguageManager.Get("LoggedInName", PlatformUser.CurrentUser._email);
        }
        else
        {
            createAccountBtn.gameObject.SetActive(true);
            createAccountBtn.onClick.AddListener(CreateAccount);
        }

        // With a pending name or avatar, closing asks for confirmation, and confirming toggles the
        // panel without submitting anything.
        closePanelButton.onClick.AddListener(() => 
        {
            if (IsUnsavedName() || IsUnsavedAvatar())
            {
                var title = LanguageManager.Get("CloseWithOutSaving");
                var message = LanguageManager.Get("UnsavedChanges");

                ConfirmationPopupPanel.Build().Title(title).Message(message)
                .OnConfirm(() => UIMgr.Instance.TogglePanel(GetType())).Show();
            }
            else
            {
                UIMgr.Instance.TogglePanel(GetType());
            }
        });

        nameSubmitBtn.onClick.AddListener(OnNameSubmit); 
        avatarSubmitBtn.onClick.AddListener(OnAvatarSubmit);
        editNameBtn.onClick.AddListener(EditName);

        // The fleets button may carry an unlock display, tagged with the same feature key whose
        // level gates the click below.
        var feature = openFleetsBtn.GetComponentInChildren<FeatureUnlockDisplay>();
        if( feature != null)
        {
            feature.SetFeatureUnlock("gf_fleets");
        }

        openFleetsBtn.onClick.AddListener(() => {
            // The unlock level is read from server config at click time. Below it, an error naming
            // the required level is shown instead of opening the fleet panel.
            int lvl = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_fleets");

            if (Account.Instance.character.level >= lvl)
            {
                UIMgr.Instance.GotoPanel(typeof(FleetPanel));
            }
            else
            {
                string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                string descriptionFormat = LanguageManager.instance.GetValue("FleetsOpenErrorText");
                string message = string.Format(descriptionFormat, lvl);
                ErrorPanel.DoStandardError(title, message);
            }
        });

        nameFeedback.enabled = false;

        // A fleetID of 0 is treated as having no fleet.
        if (Account.Instance.fleetInfo.fleetID == 0)
        {
            fleetName.text = LanguageManager.Get("FleetNoCurrent");
        }
        else
        {
            fleetName.text = LanguageManager.Get("FleetLable") + Account.Instance.fleetInfo.fleetName;
        }

        characterLevel.text = LanguageManager.Get("CrewLevelLabel") + Account.Instance.character.level.ToString();
        captainName.text = Account.Instance.character.display_name;

        _selectedCrewAvatar = Account.Instance.character.crewAvatar;
        currentAvatarDisplay.crewAvatar = _selectedCrewAvatar;

        currentAvatarDisplay.button.onClick.AddListener(ShowAvatars);

        // Avatars are fetched from the server only while the account's cached list is empty;
        // otherwise the cache is reused.
        if (Account.Instance.allCrewAvatars.Count == 0)
        {
            CharacterMessages.GetCrewAvatars(AccountPopulateAvatars, ErrorPanel.DoStandardError);
        }
        else
        {
            PopulateAvatars();
        }

        int minCrewLevel = Account.Instance.MinimumCrewLevelForAvatar;
        instructionsText.text = LanguageManager.Get("captainSettingsHelpText", minCrewLevel);
    }

    protected override void OnExit()
    {
        // Every listener added in OnEnter is removed here, because OnEnter adds them again on each
        // entry and leftovers would fire twice.
        closePanelButton.onClick.RemoveAllListeners();
        avatarSubmitBtn.onClick.RemoveAllListeners();
        nameSubmitBtn.onClick.RemoveAllListeners();
        editNameBtn.onClick.RemoveAllListeners();
        openFleetsBtn.onClick.RemoveAllListeners();
        switchAccountBtn.onClick.RemoveAllListeners();
        createAccountBtn.onClick.RemoveAllListeners();
        characterNameInput.onValueChange.RemoveAllListeners();
        // Only ShowAvatars is removed from the display button, which is the one listener this
        // panel added to it.
        currentAvatarDisplay.button.onClick.RemoveListener(ShowAvatars);

        avatarList.Clear();
        levelUnlockList.Clear();
    }

    private void CreateAccount()
    {
        Close();
        UpdateAccountPanel.Build().Show();
    }

    private void SwitchAccount()
    {
        Close();
        SwitchAccountPanel.Build().Show();
    }

    private void SetUnsavedName()
    {
        nameSubmitBtn.interactable = true;
        _isUnsavedName = true;
    }

    private void OnNameSubmit()
    {
        //decided with UX a user should be allowed to change name multiple times until they submit
        if (_isUnsavedName)
        {
            // On success the label is reread from the account's display name, the field is cleared
            // and the view switches back from edit to display. On failure only the feedback text
            // appears and the pending flag stays set.
            CharacterMessages.UpdateName(characterNameInput.text,
            response =>
            {
                captainName.text = Account.Instance.character.display_name;
                characterNameInput.text = string.Empty;

                nameCanvas.SetVisible(true);
                editNameCanvas.SetVisible(false);

                _isUnsavedName = false;
                nameFeedback.enabled = false;

            }, failure =>
            {
                nameFeedback.enabled = true;
            });
        }
    }

    private void OnAvatarSubmit()
    {
        // A request is sent only when the selection differs from the account's avatar. On success
        // the current display switches to the selection.
        if (IsUnsavedAvatar())
        {
            CharacterMessages.UpdateCrewAvatar(_selectedCrewAvatar.symbol,
            response =>
            {
                currentAvatarDisplay.crewAvatar = _selectedCrewAvatar;
            },
            ErrorPanel.DoStandardError
            );
        }
    }

    private bool IsUnsavedName()
    {
        // A field counts as unsaved only when it holds text that differs from the current display
        // name. An empty field means nothing is pending, even if _isUnsavedName is set.
        return characterNameInput.text != null
        && characterNameInput.text != string.Empty
        && characterNameInput.text != Account.Instance.character.display_name;
    }

    private bool IsUnsavedAvatar()
    {
        // Avatars are compared by symbol, not by reference. A selection counts as unsaved when the
        // account has no avatar yet; a null selection never does.
        return _selectedCrewAvatar != null && (Account.Instance.character.crewAvatar == null
        || _selectedCrewAvatar.symbol != Account.Instance.character.crewAvatar.symbol);
    }

    private void AccountPopulateAvatars(NetMsg.Response response)
    {
        // The cached list is replaced rather than appended to, so a repeated response leaves no
        // duplicates.
        Account.Instance.allCrewAvatars = new List<CrewAvatar>();

        var crewAvatarListResponse = new CrewAvatar.ListResponse();
        response.DeserializeInto(crewAvatarListResponse);

        for (int i = 0; i < crewAvatarListResponse.crewAvatars.Count; i++)
        {
            Account.Instance.allCrewAvatars.Add(crewAvatarListResponse.crewAvatars[i]);
        }

        PopulateAvatars();
    }

    private void ShowAvatars()
    {
        // Submit stays disabled until SelectCrewAvatar runs from a click in the list.
        avatarSubmitBtn.interactable = false;
        sidePanelTitle.text = LanguageManager.Get("SelectAvatar");

        avatarCanvas.SetVisible(true);
        avatarBtnCanvas.SetVisible(true);
    }

    /// <summary>
    /// Part of the list-source contract, together with SetItem, which binds one row view to an
    /// index.
    /// </summary>
    public int Count { get { return _allCrewAvatars.Count; } }

    public void SetItem(GameObject view, int index)
    {
        var avatar = _allCrewAvatars[index];
        var display = view.GetComponent<CrewAvatarDisplay>();
        display.crewAvatar = avatar;

        var isHighestAvailableAvatar = index < _firstDisabledAvatar;
        // Clearing first means a view bound again keeps no handler for an earlier avatar.
        display.button.onClick.RemoveAllListeners();
        // Only entries before _firstDisabledAvatar get a click handler; locked ones are marked
        // Unavailable and have none.
        if (isHighestAvailableAvatar)
        {
            display.button.onClick.AddListener(() => SelectCrewAvatar(avatar));
            display.Available();
        }
        else
        {
            display.Unavailable();
        }   
    }

    private void PopulateAvatars()
    {
        var defaultAvatars = new List<CrewAvatar>();
        var availableAvatars = new List<CrewAvatar>();
        var unavailableAvatars = new List<CrewAvatar>();

        var account = Account.Instance;
        var allAvatars = account.allCrewAvatars;
        var character = account.character;
        var minCrewLevel = account.MinimumCrewLevelForAvatar;

        for (int i = 0; i < allAvatars.Count; i++)
        {
            var avatar = allAvatars[i];

            // These two icon paths are left out of the list entirely.
            if (avatar.icon.file == "/crew_icons/cm_empty_icon" 
			|| avatar.icon.file == "/crew_icons/cm_icon" )
                continue;

            // Default avatars are selectable whatever the crew level.
            if (avatar.defaultAvatar)
            {
                defaultAvatars.Add(avatar);
                continue;
            }

            // A non-default avatar unlocks once the character's highest crew level for its symbol
            // reaches the account minimum. With a minimum of 40, a best level of 40 is available
            // and 39 is locked.
            var crewLevel = character.FindHighestCrewLevelForSymbol(avatar.symbol);
            if (crewLevel >= minCrewLevel)
            {
                availableAvatars.Add(avatar);
            }
            else
            { 
                unavailableAvatars.Add(avatar);
            }
        }

        // The order is default, then available, then locked. The boundary is recorded before the
        // locked ones are added.
        _allCrewAvatars.Clear();
        _allCrewAvatars.AddRange(defaultAvatars);
        _allCrewAvatars.AddRange(availableAvatars);
        _firstDisabledAvatar = _allCrewAvatars.Count;
        _allCrewAvatars.AddRange(unavailableAvatars);

        // Passing this panel as the source makes the list read Count and SetItem.
        avatarList.SetSource(this);
    }

	private void SelectCrewAvatar(CrewAvatar crewAvatar)
	{
        avatarSubmitBtn.interactable = true;
        _selectedCrewAvatar = crewAvatar;
	}

	private void EditName()
    {
        // Editing starts from an empty, focused field, and the name label is swapped for the edit
        // view.
        characterNameInput.text = string.Empty;
        characterNameInput.Select();
        characterNameInput.ActivateInputField();

        nameCanvas.SetVisible(false);
        editNameCanvas.SetVisible(true);
    }
    
    private void PopulateLevelUnlocks()
    {
        var featureList = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatureList;
        // A generic source maps each GameFeature in the server config to a LevelRewardItem view.
        levelUnlockList.SetSource(new VirtualList.SimpleSource<ConfigFromServer.FeaturesUnlockConfig.GameFeature, LevelRewardItem>(featureList));
    }
}
