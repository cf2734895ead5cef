/*
 * Shows one shuttle adventure in a fullscreen panel. SetShuttle fills the title, description, crew
 * slots, consumable options and rewards, then switches the visible groups to match the shuttle's
 * state. Each crew change recomputes a sigmoid success chance, which Update counts toward on
 * screen one percent at a time, and re-checks whether the send button may be pressed. Update also
 * watches the shuttle's expiry time to tick the timer or redraw the state once it runs out.
 * Sending, speeding up, completing and buying bays go through ShuttleMessages or the shuttle
 * itself, and OnExit and the handlers rely on SetShuttle having run first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShuttlePanel : UIPanel
{
    public override UIMgr.LayerNames Layer
    {
        get
        {
            return UIMgr.LayerNames.Fullscreen;
        }
    }

    /// <summary>
    /// Seconds per one-percent step of the displayed chance, so counting from 0 to 73 takes about
    /// 0.73 seconds of frame time.
    /// </summary>
    private const float PERCENT_TICK_RATE = 0.01f;

    public Button closeBtn;
    public Button purchaseShuttleBtn;
    public TextMeshProUGUI shuttleAmountTxt;

    /// <summary>
    /// Indexed in parallel with shuttle.slots: entry i serves slot i, and entries past
    /// shuttle.slots.Count are hidden, so the array must be at least as long as any shuttle's slot
    /// list.
    /// </summary>
    public ShuttleCrewSlot[] crewSlots;
    public TextMeshProUGUI descriptionTxt;
    public WebSprite factionIcon;
    public TextMeshProUGUI speedUpCostTxt;

    public BuyButton speedUpBtn;
    public TextMeshProUGUI timerTitleText;
    public TextMeshProUGUI timeRemaining;
    public TextMeshProUGUI titleTxt;

    public BuyButton btn;

    public TextMeshProUGUI requirementText;

    public CanvasGroup disputeHighlightGroup;
    public CanvasGroup requiredBgBottomGroup;
    public CanvasGroup warningGroup;
    public CanvasGroup crewSlotGroup; //Both crew and skill stuffs
    public CanvasGroup sendShuttleBtnGroup;
    public CanvasGroup progressGroup;
    public CanvasGroup crewSlotsSelectedGroup;
    public Image crewSlotSelectedGroupBG;
    public CanvasGroup chanceBarGroup;

    public AnimatedSlider chanceSlider;
    public TextMeshProUGUI chanceText;
    public TextMeshProUGUI shuttleCountText;

    public RewardScrollView rewardsView;
    public TextMeshProUGUI[] disputeContributionTxt;

    public ItemSlotControl itemSlotControl;

    Shuttle shuttle;
    Faction _faction;

    bool _canPurchaseShuttleBay;
    /// <summary>
    /// Picks the VIP wording of the bay-limit popup; OnShuttleBaysChanged resets it to false.
    /// </summary>
    bool _canVIPShuttleBay;

    /// <summary>
    /// Disputes for the shown shuttle's faction, filled in SetShuttle before DisplayDisputeRewards
    /// reads it.
    /// </summary>
    List<Dispute> _currentDisputes;

    /// <summary>
    /// displayedPercent is what chanceText shows, actualPercent is the target set by
    /// CalculateSuccessChance, and updatePercentTime holds frame time not yet spent on steps.
    /// </summary>
    private int displayedPercent;
    private int actualPercent;
    private float updatePercentTime;
    /// <summary>
    /// Slots that already carry the OnCrewChanged handler, so showing several shuttles in turn does
    /// not attach the handler to the same slot more than once.
    /// </summary>
    private HashSet<ShuttleCrewSlot> subscribedCrewSlots = new HashSet<ShuttleCrewSlot>();

    private void Start()
    {
        closeBtn.onClick.AddListener(() =>
        {
            // Also closing the bay list means the close button leaves both panels rather than
            // returning to the list.
            Close();
            UIMgr.Instance.FindPanel<ShuttleBayPanel>().Close();
        });

        ImageRef startShuttleIcon = new ImageRef( "shuttle_icon", "atlas_stt_icons_info" );
        btn.SetManual( LanguageManager.Get( "SendShuttle" ), 1, startShuttleIcon, LanguageManager.Get( "Shuttle" ) );

        btn.button.onClick.AddListener(() =>
        {
            OnClick();
        });

        purchaseShuttleBtn.onClick.AddListener(() =>
        {
            OnShuttlePurchaseClick();
        });

        speedUpBtn.button.onClick.AddListener( OnSpeedupPressed );
    }

    /// <summary>
    /// These subscriptions are removed in pairs in OnExit, so the panel only reacts to shuttle and
    /// bay changes while it is open.
    /// </summary>
    protected override void OnEnter()
    {
        base.OnEnter();

        Account.Instance.character.ShuttleBaysChanged += OnShuttleBaysChanged;
        Account.Instance.character.ShuttlesChanged += OnShuttlesChanged;
    }

    protected override void OnExit()
    {
        base.OnExit();

        // Empties the slots on leaving so crew chosen but not sent are not left in them.
        ClearAllCrewSlots();
        Account.Instance.character.ShuttleBaysChanged -= OnShuttleBaysChanged;
        Account.Instance.character.ShuttlesChanged -= OnShuttlesChanged;
    }

    /// <summary>
    /// Refreshes the bay usage text each frame; once a shuttle is set it also steps the chance text
    /// and reacts to the expiry time.
    /// </summary>
    void Update()
    {
        UpdateShuttlesInUseText(); ;

        if ( shuttle != null )
        {
            UpdateChanceDisplay();

            if ( shuttle.state == Shuttle.State.Revealed )
            {
                // Time discrepencies were happening. Local expiration 1s earlier than server. 
                // Thus it would sometimes show countdown to 0, but display as still "REVEALED" on instant completion
                if ( shuttle.expires_in.SecondsFromNow <= 0 )
                {
                    UpdateShuttleStateDisplay();
                }
            }
            else if ( shuttle.state == Shuttle.State.InProcess )
            {
                // An in-process shuttle counts down while time remains; after that
                // UpdateShuttleStateDisplay runs every frame until the state changes, which
                // switches the speed-up button to its complete wording.
                if ( shuttle.expires_in.SecondsFromNow > 0 )
                {
                    UpdateTimerText();
                }
                else
                {
                    UpdateShuttleStateDisplay();
                }
            }
        }
    }

    /// <summary>
    /// Order matters: shuttle and _currentDisputes are set before UpdateShuttleStateDisplay, which
    /// reads both through DisplayDisputeRewards.
    /// </summary>
    public void SetShuttle( Shuttle shuttle )
    {

        this.shuttle = shuttle;
        var titlePrefix = LanguageManager.Get( "ShuttlePanelHeader" );
        Faction faction = shuttle.GetFaction();
        _currentDisputes = Account.Instance.character.CurrentDisputesForFaction( faction.id );

        factionIcon.ImageRef = faction.icon;

        var title = string.Format( titlePrefix, shuttle.name );
        titleTxt.text = title;

        descriptionTxt.text = shuttle.description;

        // The chance display restarts at zero, so the counter climbs from 0% to the new value for
        // each shuttle shown.
        chanceSlider.SetValue( 0 );
        displayedPercent = 0;
        chanceText.text = "0%";

        //Run once to clear the visibility
        for ( int i = 0; i < crewSlots.Length; i++ )
        {
            ShuttleCrewSlot slot = crewSlots[i];
            slot.gameObject.SetActive( false );
        }
        //Run again to assign, that way it is cleared regardless
        for ( int i = 0; i < crewSlots.Length; i++ )
        {
            InitCrewSlot( i );
        }

        // The consumable selector is enabled only when the adventure requires or offers
        // consumables; OnClick reads its selection only while it is enabled.
        if (itemSlotControl != null)
        {
            if(shuttle.shuttleAdventure.consumableRequired || shuttle.shuttleAdventure.consumables.Count > 0)
            {
                itemSlotControl.enabled = true;
                itemSlotControl.SetItemOptions(shuttle.shuttleAdventure.consumables, shuttle.shuttleAdventure.consumableRequired);
            }
            else {
                itemSlotControl.enabled = false;
            }
        }
        rewardsView.Set( shuttle.rewards, false, true );

        // Called for its side effect of setting actualPercent; the returned fraction is not used
        // here.
        CalculateSuccessChance();

        //On Bay Changed is needed for the text update.
        OnShuttleBaysChanged();

        UpdateStartButton();

        UpdateShuttleStateDisplay();

        btn.button.interactable = true;
    }

    /// <summary>
    /// Revealed shows crew selection, the chance bar, the send button and the full duration;
    /// InProcess fills the slots from crew aboard and shows progress and the speed-up button;
    /// Completed only refreshes that button; Expired changes nothing.
    /// </summary>
    void UpdateShuttleStateDisplay()
    {
        switch ( shuttle.state )
        {
            case Shuttle.State.Revealed:
                UIExtensions.SetVisible( crewSlotGroup, true );
                UIExtensions.SetVisible( progressGroup, false );
                UIExtensions.SetVisible( chanceBarGroup, true );

                chanceSlider.AnimateToValue( CalculateSuccessChance() );
                UpdateChanceDisplay();

                UIExtensions.SetVisible( sendShuttleBtnGroup, true );

                DisplayDisputeRewards();
                timerTitleText.text = LanguageManager.Get( "CompletesIn" );
                // TimeSpan.ToString gives hours:minutes:seconds, so 5400 seconds shows "01:30:00"
                // and 90000 seconds shows "1.01:00:00" with a day prefix.
                var timeSpan = TimeSpan.FromSeconds( (double)shuttle.shuttleAdventure.completesInSeconds );
                string timeStr1 = timeSpan.ToString();
                timeRemaining.text = timeStr1;

                break;
            case Shuttle.State.InProcess:
                // Slots are filled from the character's record of crew aboard this shuttle, not
                // from earlier selections.
                AssignCrewInProgress();

                UIExtensions.SetVisible( progressGroup, true );
                UIExtensions.SetVisible( chanceBarGroup, false );

                UIExtensions.SetVisible( sendShuttleBtnGroup, false );

                DisplayDisputeRewards();
                timerTitleText.text = LanguageManager.Get( "CompletesIn" );
                // UpdateStartButton shows this group while slots are incomplete; it is hidden here
                // because the shuttle has already been sent.
                crewSlotsSelectedGroup.gameObject.SetActive( false );

                SetupSpeedUpButton();
                break;
            case Shuttle.State.Completed:
                SetupSpeedUpButton();
                break;
            case Shuttle.State.Expired:
                // Should not happen

                break;
        }
    }

    /// <summary>
    /// Shows slot index for the current shuttle and hooks its change handler once; with 5 crewSlots
    /// and a 3-slot shuttle, indices 3 and 4 are hidden, and when shuttle.slots is null the slot
    /// stays visible without data.
    /// </summary>
    void InitCrewSlot( int index )
    {
        var slot = crewSlots[index];

        if ( shuttle != null && shuttle.slots != null && index >= shuttle.slots.Count )
        {
            slot.gameObject.SetActive( false );
            return;
        }

        slot.gameObject.SetActive( true );

        if ( shuttle.slots != null )
        {
            slot.Set( shuttle.slots[index] );
        }

        // HashSet.Add returns false when the slot is already present, so the handler below is
        // attached at most once per slot.
        if ( !subscribedCrewSlots.Add( slot ) )
        {
            return;
        }

        // The handler captures this slot but reads the panel's shuttle when it fires, so it keeps
        // working after SetShuttle switches shuttles.
        slot.OnCrewChanged += ( crew ) =>
        {
            if ( crew != null )
            {
                RemoveFromOtherSlots( crew, slot );
            }

            UpdateStartButton();
            chanceSlider.AnimateToValue( CalculateSuccessChance() );
        };
    }

    /// <summary>
    /// Keeps a crew member in at most one slot: after they are placed in newSlot, any other used
    /// slot holding the same crew is emptied.
    /// </summary>
    void RemoveFromOtherSlots( Crew crew, ShuttleCrewSlot newSlot )
    {
        if ( shuttle.slots == null )
        {
            return;
        }

        for ( int i = 0; i < shuttle.slots.Count; i++ )
        {
            var slot = crewSlots[i];

            if ( slot == newSlot )
            {
                continue;
            }

            if ( slot.crewCard.crew == crew )
            {
                slot.SetCrew( null );
            }
        }
    }

    /// <summary>
    /// Empties every used slot that holds crew; only the first shuttle.slots.Count entries are
    /// touched.
    /// </summary>
    private void ClearAllCrewSlots()
    {
        if ( shuttle.slots == null )
        {
            return;
        }

        for ( int i = 0; i < shuttle.slots.Count; i++ )
        {
            var slot = crewSlots[i];

            if ( slot.crewCard.crew != null )
            {
                slot.SetCrew( null );
            }
        }
    }

    void UpdateTimerText()
    {
        timeRemaining.text = shuttle.expires_in.FormatSecondsFromNow();
    }

    /// <summary>
    /// Writes in-progress shuttles over owned bays, for example "2/3", into the count text;
    /// UpdateActiveShuttleText writes the same figures into another text.
    /// </summary>
    void UpdateShuttlesInUseText()
    {
        //Look for shuttles completed or shuttles with timer remaining > 0
        int shuttlesInProcess = Account.Instance.character.NumShuttlesInProgress();
        int shuttleBays = Account.Instance.character.shuttleBays;
        shuttleCountText.text = string.Format("{0}/{1}", shuttlesInProcess, shuttleBays);
    }

    /// <summary>
    /// The send button is enabled only when every used slot passes HasValidCrewForSendingShuttle,
    /// and the selection hint is shown whenever it is not; a shuttle with zero slots enables it at
    /// once.
    /// </summary>
    void UpdateStartButton()
    {
        // during INIT, the shuttles have not been created yet. 
        if(shuttle.slots == null)
        {
            btn.button.interactable = false;
            crewSlotsSelectedGroup.gameObject.SetActive( true );
            return;
        }
        
        for ( int i = 0; i < shuttle.slots.Count; i++ )
        {
            var slot = crewSlots[i];

            if ( !slot.HasValidCrewForSendingShuttle() )
            {
                btn.button.interactable = false;
                crewSlotsSelectedGroup.gameObject.SetActive( true );
                return;
            }
        }

        btn.button.interactable = true;
        crewSlotsSelectedGroup.gameObject.SetActive( false );
    }

    /// <summary>
    /// Steps displayedPercent toward actualPercent once per PERCENT_TICK_RATE of accumulated time;
    /// a 30 ms frame moving from 10 toward 50 adds about 3 steps, and time left over when the
    /// target is reached stays in updatePercentTime for the next change.
    /// </summary>
    void UpdateChanceDisplay()
    {
        if ( displayedPercent != actualPercent )
        {
            updatePercentTime += Time.deltaTime;
            int dif = actualPercent > displayedPercent ? 1 : -1;

            while ( updatePercentTime > PERCENT_TICK_RATE && displayedPercent != actualPercent )
            {
                displayedPercent += dif;
                updatePercentTime -= PERCENT_TICK_RATE;
            }


            chanceText.text = displayedPercent.ToString() + "%";
        }
    }

    /// <summary>
    /// Sums SkillValue over the used slots, divides by challenge_rating times slot count and
    /// applies a logistic curve with server steepness k and midpoint x0. With 3 slots, rating 100
    /// and a sum of 240, div is 0.8; with k 10 and x0 0.5 the result is about 0.953 and
    /// actualPercent is 95 after truncation. Zero total skill gives 0.
    /// </summary>
    float CalculateSuccessChance()
    {
        float skillSum = 0;
        if ( shuttle.slots != null )
        {
            for ( int i = 0; i < shuttle.slots.Count; i++ )
            {
                var slot = crewSlots[i];
                skillSum += slot.SkillValue();
            }
        }

        float percent = 0;

        if ( skillSum > 0 )
        {

            float maxSkill = shuttle.shuttleAdventure.challenge_rating * shuttle.slots.Count;
            float div = skillSum / maxSkill;
            float k = ConfigFromServer.Instance.shuttle_adventures.sigmoid_steepness;
            float x0 = ConfigFromServer.Instance.shuttle_adventures.sigmoid_midpoint;
            percent = 1 / (1 + Mathf.Exp( -k * ( div - x0 ) ));
        }

        actualPercent = (int)(percent * 100f);

        return percent;

    }

    /// <summary>
    /// Sends only while fewer shuttles are in progress than there are bays, otherwise a busy popup
    /// appears. The button stays disabled until either callback runs, so a second press cannot send
    /// again meanwhile.
    /// </summary>
    void OnClick()
    {

        if(Account.Instance.character.NumShuttlesInProgress() < Account.Instance.character.shuttleBays)
        {
            btn.button.interactable = false;

            // Crew are sent in slot order, so position i in the list matches slot i.
            List<Crew> crews = new List<Crew>();
            for (int i = 0; i < shuttle.slots.Count; i++)
            {
                var slot = crewSlots[i];
                crews.Add(slot.crewCard.crew);
            }

            // 0 is sent as the item id when no consumable selector is enabled.
            int itemId = 0;
            if(itemSlotControl != null && itemSlotControl.enabled) {
                itemId = itemSlotControl.GetSelectedItemId();
            }

            ShuttleMessages.Start(shuttle.id, crews, itemId,
                new NetMsg.CallbackDelegate((response) =>
                {
                    // On success this panel closes, the deploy panel opens, and the bay list opens
                    // with it.
                    Close();
                    UIMgr.Instance.FindPanel<DeployShuttlePanel>().Open();
                    UIMgr.Instance.FindPanel<ShuttleBayPanel>().Open();
                    btn.button.interactable = true;
                }),
                new NetMsg.CallbackDelegate((response) =>
                {
                    btn.button.interactable = true;
                    ErrorPanel.DoStandardError(response);
                }));
        }
        else
        {
            ConfirmationPopupPanel.Build()
                .Title( LanguageManager.Get( "ShuttleBaysBusyTitle" ) )
                .Message( LanguageManager.Get( "ShuttleBaysBusyText" ) )
                .UseBigConfirm( true )
                .ConfirmText( "Continue" )
                .Show();
        }

    }

    /// <summary>
    /// Reads the character's canPurchaseShuttleBay; when buying is not allowed a limit popup
    /// appears, in its VIP wording if _canVIPShuttleBay is set. Otherwise the purchase popup shows
    /// the next bay's cost and sends the request only once the purchase completes.
    /// </summary>
    void OnShuttlePurchaseClick()
    {
        if ( Account.Instance.character.canPurchaseShuttleBay == false )
        {
            if ( _canVIPShuttleBay )
            {
                string vipTitle = LanguageManager.Get( "ShuttleBayLimitPopupVIPTitle" );
                string vipMessage = LanguageManager.Get( "ShuttleBayLimitPopupVIPText" );
                ConfirmationPopupPanel.Build()
                .Title( vipTitle )
                .Message( vipMessage )
                .UseBigConfirm( true )
                .ConfirmText( "Continue" )
                .Show();
            }
            else
            {
                string title = LanguageManager.Get( "ShuttleBayLimitPopupTitle" );
                string message = LanguageManager.Get( "ShuttleBayLimitPopupText" );
                ConfirmationPopupPanel.Build()
                .Title( title )
                .Message( message )
                .UseBigConfirm( true )
                .ConfirmText( "Continue" )
                .Show();
            }
        }
        else
        {
            string message = LanguageManager.Get( "ShuttleBayPurchasePrompt" );
            PurchasePopupPanel.Build()
                .Message( message )
                .Cost( Account.Instance.character.nextShuttleBayCost )
                .OnCompletion( () =>
                {
                    ShuttleMessages.PurchaseShuttleBay(
                        new NetMsg.CallbackDelegate(( response ) =>
                        {
                            //On update, it will throw this panel into its update with the new bay added
                        }),
                        new NetMsg.CallbackDelegate(ErrorPanel.DoStandardError));
                } )
                .Show();
        }
    }

    /// <summary>
    /// Shuttle and bay changes both refresh the bay count and re-check the send button.
    /// </summary>
    void OnShuttlesChanged()
    {
        UpdateActiveShuttleText();
        UpdateStartButton();
    }

    void OnShuttleBaysChanged()
    {
        //set to false on purchase to remove the vip warning. This can still be overriden through additive vip levels
        _canVIPShuttleBay = false;

        UpdateActiveShuttleText();
        UpdateStartButton();
    }

    void UpdateActiveShuttleText()
    {
        int shuttlesInProcess = Account.Instance.character.NumShuttlesInProgress();
        int shuttleBaysInt = Account.Instance.character.shuttleBays;

        shuttleAmountTxt.text = string.Format("{0}/{1}", shuttlesInProcess, shuttleBaysInt);
    }

    /// <summary>
    /// Places each crew aboard into the slot at their activeLocation.index; indices beyond
    /// crewSlots are skipped.
    /// </summary>
    void AssignCrewInProgress()
    {

        //Crew for the shuttle
        var crewList = Account.Instance.character.FindCrewOnShuttle( shuttle.id );

        foreach(Crew crew in crewList)
        {
            if(crew.activeLocation.index < crewSlots.Length)
            {
                var crewSlot = crewSlots[crew.activeLocation.index];
                if(crewSlot != null)
                {
                    crewSlot.SetCrew( crew );
                }
            }
        }
    }

    /// <summary>
    /// The label reads complete when the shuttle is Completed or its timer has run out while
    /// InProcess, otherwise speed up; the cost comes from shuttle.SpeedUpCost in premium currency.
    /// </summary>
    void SetupSpeedUpButton()
    {
        string btnText;
        if ( shuttle.state == Shuttle.State.Completed || ( shuttle.state == Shuttle.State.InProcess && shuttle.expires_in.SecondsFromNow <= 0 ) )
        {
            btnText = LanguageManager.Get( "CompleteShuttle" );
        }
        else
        {
            btnText = LanguageManager.Get( "SpeedUp" );
        }

        Cost speedUpCost = new Cost( shuttle.SpeedUpCost(), Currency.PremiumPurchasable );
        speedUpBtn.Set( btnText, speedUpCost );
    }

    /// <summary>
    /// A completed shuttle is completed, any other is sped up, and both show the results in a
    /// RewardsPanel; this panel closes right away without waiting for the result.
    /// </summary>
    void OnSpeedupPressed()
    {
        if ( shuttle.state == Shuttle.State.Completed )
        {
            shuttle.Complete( ( result ) =>
            {
                RewardsPanel.Build()
                .Crew( result.shuttle_results.crew.ToArray() )
                .Rewards( result.rewards )
                .Success( result.shuttle_results.success )
                .NarrativeText( result.shuttle_results.message ).Show();
            } );
        }
        else
        {
            shuttle.Speedup( ( result ) =>
            {
                RewardsPanel.Build()
                 .Crew( result.shuttle_results.crew.ToArray() )
                 .Rewards( result.rewards )
                 .Success( result.shuttle_results.success )
                 .NarrativeText( result.shuttle_results.message ).Show();
            } );
        }

        UIMgr.Instance.ClosePanel<ShuttlePanel>();
    }

    /// <summary>
    /// Hides every contribution text first so names from a previously shown shuttle do not linger,
    /// then shows at most one per text field; with 4 disputes and 3 fields, only the first 3 names
    /// appear.
    /// </summary>
    void DisplayDisputeRewards()
    {
        UIExtensions.SetVisible( disputeHighlightGroup, false );

        // Hide all the Dispute Contribution Texts. 
        for(int i =0; i < disputeContributionTxt.Length; i++){
            disputeContributionTxt[i].gameObject.SetActive( false );
        }

        //Return if no disputes
        if ( _currentDisputes.Count <= 0 )
        {        
            return;
        }

        UIExtensions.SetVisible( disputeHighlightGroup, true );

        //Set each Dispute Contribution Text
        for(int i =0; i < _currentDisputes.Count; i++)
        {
            //If all dispute texts are used up, we stop. 
            if(i >= disputeContributionTxt.Length){
                break;
            }

            disputeContributionTxt[i].text = _currentDisputes[i].name;
            disputeContributionTxt[i].gameObject.SetActive( true );
        }
    }
}
