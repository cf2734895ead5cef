/*
 * Shows the end-of-quest results panel and then hands control back through confirm callbacks. The
 * panel can show a success, failure, PvP or level-up header, crew cards with XP bars, captain XP
 * and currency rewards, item loot, mastery stars and jackpot progress. Callers use Build(), chain
 * Builder setters and call Show(), which copies the callbacks onto the panel, runs SetupPanel and
 * opens it. SetupPanel hides every group, turns on the ones its inputs call for, and starts a
 * timed chain: AnimateCrew after 1.5 s, which starts AnimateLoot, which starts
 * AnimateSpecialRewards. The confirm buttons close the panel and, half a second later, either open
 * LevelUpPanel when the account's level-up flag is set or run the caller's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;


using DG.Tweening;



public class RewardsPanel : UIPanel
{
	[Serializable]
	public class CharacterItem
	{
		public GameObject       obj;
		public TextMeshProUGUI  label;
		public ItemDisplay      item;
	}



	/// <summary>
	/// Groups of scene objects that SetupPanel switches on or off as blocks.
	/// </summary>
	[Serializable]
	public class DisplayObjects
	{
		[Header("Headers")]
		public GameObject failureHeader;
		public GameObject successHeader;
		public GameObject storyContent;

		[Header("Rewards")]
		public GameObject middleGroup;
		public GameObject crewRewards;
		public GameObject characterRewards;
		public GameObject itemRewards;
		public GameObject levelUpRewards;

		[Header("Extras")]
		public GameObject failureInfo;
		public GameObject pvpResults;
		public GameObject difficultyInfo;
		public GameObject buttons;
		public GameObject levelUpInfo;



		/// <summary>
		/// Turns off every group except middleGroup, which it leaves as it is. SetupPanel calls it
		/// first, so nothing from a previous showing stays visible.
		/// </summary>
		public void HideAll()
		{
			levelUpInfo.SetActive(false);
			failureHeader.SetActive(false);
			successHeader.SetActive(false);
			storyContent.SetActive(false);
			crewRewards.SetActive(false);
			characterRewards.SetActive(false);
			itemRewards.SetActive(false);
			failureInfo.SetActive(false);
			difficultyInfo.SetActive(false);
			levelUpRewards.SetActive(false);
			pvpResults.SetActive(false);
			buttons.SetActive(false);
		}
	}



	/// <summary>
	/// Start copies standard, elite and epic into _difficultiesInOrder in that order; locked is not
	/// part of that array.
	/// </summary>
	[Serializable]
	public class DifficultyLevelSprites
	{
		public Sprite standard;
		public Sprite elite;
		public Sprite epic;
		public Sprite locked;
	}



	[Header("Objects for Show/Hide")]
	public DisplayObjects displayObjects;

	[Header("Buttons")]
	public Button actionBtn;
	public TextMeshProUGUI actionTxt;
	public Button secondaryBtn;
	public TextMeshProUGUI secondaryTxt;
	public Button levelActionBtn;
	public TextMeshProUGUI levelActionTxt;
	public Button levelSecondaryBtn;
	public TextMeshProUGUI levelSecondaryTxt;

	[Header("General")]
	public TextMeshProUGUI storyTxt;

	[Header("Success")]
	public TextMeshProUGUI successTxt;
	public ParticleSystem successParticles;
	public GameObject successEffects;
	public Animation successAnimator;

	[Header("Failure")]
	public TextMeshProUGUI failureTxt;
	public GameObject failEffects;
	public Animation failAnimator;
	public TextMeshProUGUI failBtnTitle;
	public Button failCrewBtn;
	public Button failCrewShopBtn;
	public Button failShipShopBtn;

    [Header("Level Up")]
    public CanvasGroup      levelUpRewardGroup;
    public LevelRewardItem  levelUpFeatureUnlockPrefab;
    public RectTransform    levelUpFeatureUnlockRoot;
    public ParticleSystem   levelUpParticles;
    public TextMeshProUGUI  levelUpNumber;
    public CanvasGroup      shuttleUnlockGroup;

    [Header("Character Rewards")]
    public CanvasGroup      characterRewardGroup;
    public RewardScrollView characterRewards;

    [Header("Crew")]
    public RectTransform    crewCardRoot;
    public CrewCard         crewCardPrefab;
    public CrewXpSlider     crewXpSliderPrefab;

	[Header("Items")]
	public CanvasGroup      itemRewardGroup;
	public RewardScrollView rewardsScroller;

	[Header("Sounds")]
	public AudioClip successSound;
	public AudioClip failureSound;
	public AudioClip levelUpSound;

	[Header("PvP Results")]
	public TextMeshProUGUI  pvpBaseTxt;
	public TextMeshProUGUI  pvpBonusTxt;
	public TextMeshProUGUI  pvpBonusLabel;
	public TextMeshProUGUI  pvpBigLabel;
	public TextMeshProUGUI  pvpSmallLabel;
	public TextMeshProUGUI  pvpRankTxt;

	[Header("Difficulty Info")]
	public DifficultyLevelSprites   difficultySprites;
	public TextMeshProUGUI          difficultyUnlockedTxt;
	public TextMeshProUGUI          difficultyTxt;
	public Image                    difficultyImg;
	public Image[]                  difficultyStars;
	public TextMeshProUGUI          difficultyJackpotTxt;
	public TextMeshProUGUI          difficultyJackpotMaxTxt;
	public TextMeshProUGUI          jackpotCompletionTxt;
	public CanvasGroup              jackpotGroup;
	public Button                   difficultyPlayBtn;
	public TextMeshProUGUI          difficultyPlayTxt;
	public CanvasGroup              difficultyChallengeGroup;
	public Color                    scoreCompleteColor;
	public Color                    lockedColor;

	public override UIMgr.LayerNames Layer	{ get { return UIMgr.LayerNames.HudPanel;	} }

	/// <summary>
	/// Passed as the last argument to both reward scrollers' Set calls.
	/// </summary>
	[HideInInspector] public bool asPreview = false;

    /// <summary>
    /// Indexed by the integer value of a mastery level in SetupMasteryInfo and
    /// AnimateMasteryUnlocked, so only values 0, 1 and 2 have a sprite.
    /// </summary>
    private Sprite[]        _difficultiesInOrder;
    private CrewCard[]      _crewCards;
    private CrewXpSlider[]  _crewXpSliders;
    private bool            _isLevelUp;
    /// <summary>
    /// Rewards handed to LevelUpPanel when a confirm path finds the level-up flag set.
    /// </summary>
    private Rewards         _levelRewards;
    private Action          _onConfirm;
    private Action          _onSecondaryConfirm;
    private Crew[]          _crewMembers;
    private Rewards         _rewards;
    private Pvp.Results     _pvpResults;
    private Quest.MasteryProgress   _masteryProgress;
    private Action<Quest.MasteryLevel>  _onPlayUnlocked;
    private Conflict.ConflictCompleteResponse   _conflictProgress;
    private Dispute _dispute;
    /// <summary>
    /// A single Reward built in Start and reused on every showing. AnimateLoot overwrites its
    /// quantity with the current character XP before listing it.
    /// </summary>
    private Reward  _captainXp;
    /// <summary>
    /// Delay before AnimateSpecialRewards starts showing its popups.
    /// </summary>
    private float   INITIAL_LOOT_CALLOUT_WAIT   = 1.5f;

    /// <summary>
    /// One-shot flag. The next Builder.Show reads and clears it, and when it was true, skips the
    /// panel and goes straight to the confirm routing.
    /// </summary>
    [HideInInspector] public static bool skipNext = false;

    

    /// <summary>
    /// Wires every button once and builds the shared captain XP reward and sprite array. SetupPanel
    /// and the animations read _captainXp and _difficultiesInOrder, so Start must have run before
    /// the first showing.
    /// </summary>
    private void Start()
    {
        ShowLevelUpEffects(false);
        actionBtn.onClick.AddListener(() => {
            // The callback and level rewards are read into locals first because OnExit sets
            // _onConfirm to null. The delay coroutine is started after Close, so if Close runs
            // OnExit, its StopAllCoroutines does not cancel this coroutine.
            Action confirm = _onConfirm;
			Rewards rewards = _levelRewards;
            Close();
            StartCoroutine(OnConfirmDelay(confirm, rewards, 0.5f));
        });

        // Same path as actionBtn. SetupPanel shows this button instead of actionBtn for level-up
        // results.
        levelActionBtn.onClick.AddListener(() => {
            Action confirm = _onConfirm;
            Rewards rewards = _levelRewards;
            Close();
            StartCoroutine(OnConfirmDelay(confirm, rewards, 0.5f));

        });

        // Runs the secondary callback at once, without the delay or the level-up check that the
        // main buttons go through.
        secondaryBtn.onClick.AddListener(() => {
            Action confirm = _onSecondaryConfirm;
			Close();
			if (confirm != null)
			{
				confirm();
			}
		});

        failCrewBtn.onClick.AddListener(() => {
            UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
        });

        failCrewShopBtn.onClick.AddListener(() => {
            UIMgr.Instance.FindPanel<StoreFront>().layoutName = "crew";
            UIMgr.Instance.GotoPanel(typeof(StoreFront));
        });

        failShipShopBtn.onClick.AddListener(() => {
            UIMgr.Instance.FindPanel<StoreFront>().layoutName = "crew";
            UIMgr.Instance.GotoPanel(typeof(StoreFront));
        });

		// Order matters here: positions 0, 1 and 2 are looked up by casting a mastery level to
		// int.
		_difficultiesInOrder = new Sprite[]
		{
			difficultySprites.standard,
			difficultySprites.elite,
			difficultySprites.epic
		};
        difficultyPlayBtn.onClick.AddListener(OnPlayUnlockedMastery);

		ShowSuccessEffects(false);
		ShowFailEffects(false);
        SetupXpAndCurrencyRewards();
	}

    /// <summary>
    /// Makes both reward groups transparent and resets the scrollers, so the DOFade calls in
    /// AnimateLoot start from an empty, invisible state.
    /// </summary>
    protected override void OnEnter()
	{
		base.OnEnter();
        
		//For animation purposes
		itemRewardGroup.alpha             = 0.0f;
		characterRewardGroup.alpha        = 0.0f;
		characterRewards.Reset();
		rewardsScroller.Reset();
	}

    /// <summary>
    /// Drops the per-showing data and stops every effect, so a closed panel does not keep
    /// animating. _onSecondaryConfirm and _levelRewards stay set until the next Builder.Show or
    /// SetupPanel overwrites them.
    /// </summary>
    protected override void OnExit()
    {
        base.OnExit();        

        _onConfirm = null;

        ShowSuccessEffects(false);

        _crewMembers = null;
        _rewards = null;
        _pvpResults = null;

		crewCardRoot.ClearChildren();
        levelUpFeatureUnlockRoot.ClearChildren();
        ShowFailEffects(false);
        ShowSuccessEffects(false);
        ShowLevelUpEffects(false);

        _masteryProgress    = null;
        _onPlayUnlocked     = null;
        _conflictProgress   = null;

        if(successParticles != null)
        {
            successParticles.Stop();
        }

        if(successAnimator != null)
        {
            successAnimator .Stop();
        }

        if(failAnimator != null)
        {
            failAnimator.Stop();
        }

        if(levelUpParticles != null)
        {
            levelUpParticles.Stop();
        }

        // Cancels every coroutine started on this component. This includes the pending animation
        // chain, the mastery swap and the crew XP bar animations.
        StopAllCoroutines();
    }

    /// <summary>
    /// Waits, then decides where control goes. If the account's level-up flag is set, LevelUpPanel
    /// is shown with the rewards and receives the callback to run later. Otherwise the callback
    /// runs here, and a null callback does nothing.
    /// </summary>
    private IEnumerator OnConfirmDelay(Action onConfirmAction, Rewards levelRewards, float timeDelay = 0.5f)
    {
        yield return new WaitForSeconds(timeDelay);

		if (Account.Instance.character.levelUpEventHappened)
		{
			LevelUpPanel.Build()
                .LevelRewards(levelRewards)
				.OnConfirm(onConfirmAction)
				.Show();
		}
		else if (onConfirmAction != null)
        {
            onConfirmAction();
		}
    }

	private void ShowSuccessEffects(bool show)
	{
		if (successEffects != null)
		{
			successEffects.SetActive(show);
		}
	}

	/// <summary>
	/// Turning the effects on also starts PlayFailAnimation when an animator is assigned. Turning
	/// them off does not stop a queued clip; OnExit stops the animator itself.
	/// </summary>
	private void ShowFailEffects(bool show)
	{
		if (failEffects != null)
		{
			failEffects.SetActive(show);
		}

		if (failAnimator != null && show)
		{
			StartCoroutine(PlayFailAnimation());
		}
	}

    /// <summary>
    /// Level-up reuses the success effects object and adds the level-up particles.
    /// </summary>
    private void ShowLevelUpEffects(bool show)
    {
        ShowSuccessEffects(show);
        if(levelUpParticles != null)
        {
            if (show)
            {
                levelUpParticles.Play();
            }
            else
            {
                levelUpParticles.Stop();
            }
        }
    }
    	
    /// <summary>
    /// After one second, plays the flare once and queues the looping clip to follow it.
    /// </summary>
    private IEnumerator PlayFailAnimation()
    {
        yield return Yielders.Seconds(1);
            
        failAnimator.Play("FailureFlare");
        failAnimator.PlayQueued("FailureFlareLoop");
    }

    /// <summary>
    /// Builds the whole panel for one showing from the Builder's values. It stores the inputs in
    /// fields that the delayed animations read later and picks one header branch: level-up, failure
    /// or success. It then enables the PvP, crew, reward, story and button groups based on which
    /// inputs are non-null, and starts the crew animation after 1.5 s.
    /// </summary>
    private void SetupPanel(Crew[] crewMembers, Rewards rewards, string narrativeTxt = "", 
						    bool success = true, bool isLevelUp = false, Rewards levelRewards = null,
						    Pvp.Results pvpResults = null, Quest.QuestType fromQuestType = Quest.QuestType.Invalid,
                            Quest.MasteryProgress masteryProgress = null, Action<Quest.MasteryLevel> onPlayUnlocked = null,
                            Conflict.ConflictCompleteResponse conflictProgress = null, Dispute dispute = null)
    {
        displayObjects.HideAll();

        _isLevelUp = isLevelUp;
		_levelRewards = levelRewards;
		_pvpResults = pvpResults;
		_masteryProgress = masteryProgress;
		_onPlayUnlocked = onPlayUnlocked;
		_dispute = dispute;

        _conflictProgress = conflictProgress;
        displayObjects.buttons.SetActive(true);
        // A failure that carries PvP results skips the improve-crew or improve-ship block and
        // shows only the failure header, whose text SetupPvpInfo later replaces.
        if (!_isLevelUp)
        {
            if(!success)
			{
				if (_pvpResults == null)
				{
					displayObjects.failureInfo.SetActive(true);

					// Ship-battle failures show the ship shop button and every other quest type
					// shows the crew shop button; exactly one of the two is visible.
					bool isShipQuest = fromQuestType == Quest.QuestType.ShipBattleQuest;
					failBtnTitle.text = isShipQuest ? LanguageManager.instance.GetValue("ImproveShip") : LanguageManager.instance.GetValue("ImproveCrew");
					failCrewShopBtn.gameObject.SetActive(!isShipQuest);
					failShipShopBtn.gameObject.SetActive(isShipQuest);
				}

				ShowFailureHeader();                
				
                if (failureSound != null)
				{
					UISoundMgr.PlayClip(failureSound);
				}
			}
			else
			{
				ShowSuccessHeader();
                				
                if(successSound != null)
				{
					UISoundMgr.PlayClip(successSound);
				}

				// Mastery info appears only on success, and only when progress data came with the
				// results.
				if (_masteryProgress != null && _masteryProgress.progress != null)
                {
					displayObjects.difficultyInfo.SetActive(true);
					SetupMasteryInfo(fromQuestType);
				}
			}
		}
		else
		{			
            UISoundMgr.PlayClip(levelUpSound);

            // Clearing the flag here keeps OnConfirmDelay and Builder.Show from opening
            // LevelUpPanel again for the level-up this panel already shows.
            Account.Instance.character.levelUpEventHappened = false;

            ShowLevelUpHeader();
            displayObjects.levelUpInfo.SetActive(true);
            levelUpNumber.text = Account.Instance.character.level.ToString();

			displayObjects.levelUpRewards.SetActive(true);

            levelUpFeatureUnlockRoot.ClearChildren();
            var unlockConfigs = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
            // Each feature whose unlock level equals the new character level gets a card. The keys
            // are copied into a list before the loop.
            var keys = new List<string>(unlockConfigs.Keys);
            foreach (var key in keys)
            {
                var feature = unlockConfigs[key];
                //Add Game Unlocks
                if (feature.characterUnlockLevel == Account.Instance.character.level)
                {
                    AttachFeatureUnlock(feature);
                }
            }
        }

        // Runs after the header branch, so its Victory or Defeat text replaces the header text set
        // there.
        if (_pvpResults != null)
        {
            SetupPvpInfo();
        }

        _crewMembers = crewMembers;
        // The crew group shows whenever a crew array was passed, even an empty one.
        displayObjects.crewRewards.SetActive(_crewMembers != null);

        _rewards = rewards;

        // With null rewards, both reward groups stay hidden from HideAll. Here characterRewards
        // depends only on character XP, but AnimateLoot turns it on again when currency loot
        // exists.
        if (_rewards != null)
        {
            displayObjects.itemRewards.SetActive(_rewards.loot != null);
            displayObjects.characterRewards.SetActive(_rewards.character_xp > 0);            
        }

        displayObjects.storyContent.SetActive(!string.IsNullOrEmpty(narrativeTxt));
        storyTxt.text = narrativeTxt;

        // Level-up results show the level buttons and all other results show the normal ones. The
        // secondary button also needs a callback, which Builder.Show assigns before calling this
        // method.
        levelActionBtn      .gameObject.SetActive(_isLevelUp);
        SetupSecondaryLevelActionButton();
        actionBtn           .gameObject.SetActive(!_isLevelUp);
        secondaryBtn        .gameObject.SetActive(_onSecondaryConfirm != null && !_isLevelUp);

        StartCoroutine(AnimateCrewDelay(1.5f));
    }

    /// <summary>
    /// Fills the PvP block from the results and from the account's current and previous rank. From
    /// previousRank 5 to rank 7 it shows both the rank-up label and the new-rank label. From 5 to 3
    /// the big label is empty and the small one still shows the new-rank text. An unchanged rank
    /// shows the your-rank text.
    /// </summary>
    private void SetupPvpInfo()
    {
        if (_pvpResults != null)
        {
            displayObjects.pvpResults.SetActive(true);
            int previousRank = Account.Instance.character.pvpRank.previousRank;
            int rank = Account.Instance.character.pvpRank.rank;
            pvpBaseTxt.text = "+ " + _pvpResults.baseScore.ToString();
            pvpBonusTxt.text = "+ " + _pvpResults.bonusScore.ToString();
            pvpRankTxt.text = rank.ToString();
            pvpBonusLabel.text = _pvpResults.won ? LanguageManager.instance.GetValue("PvpHealthBonus") : LanguageManager.instance.GetValue("PvpDamageBonus");
            pvpBigLabel.text = rank > previousRank ? LanguageManager.instance.GetValue("PvpRankUp") : string.Empty;
            pvpSmallLabel.text = (rank != previousRank) ? LanguageManager.instance.GetValue("PvpNewRank") : LanguageManager.instance.GetValue("PvpYourRank");
            failureTxt.text = LanguageManager.instance.GetValue("Defeat");
            successTxt.text = LanguageManager.instance.GetValue("Victory");
        }
    }

    /// <summary>
    /// Hides the button and removes earlier listeners first, so repeated showings do not stack
    /// handlers. It then shows the shuttle shortcut only on a level-up whose new level is the one
    /// that unlocks gf_shuttleadventures.
    /// </summary>
    private void SetupSecondaryLevelActionButton()
    {
        levelSecondaryBtn.gameObject.SetActive(false);
        
        levelSecondaryBtn.onClick.RemoveAllListeners();
        shuttleUnlockGroup.alpha = 0f;

        if (_isLevelUp)
        {
            var unlockConfigs = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
            var keys = new List<string>(unlockConfigs.Keys);
            foreach (var key in keys)
            {
                var feature = unlockConfigs[key];
                if (feature.characterUnlockLevel == Account.Instance.character.level
                    && feature.symbol == "gf_shuttleadventures")
                {
                    SecondaryLevelactionButtonShuttles();
                    shuttleUnlockGroup.alpha = 1f;

                }
            }
        }
    }

    /// <summary>
    /// Clicking closes this panel, toggles the shuttle bay panel and hides the unlock banner again.
    /// </summary>
    private void SecondaryLevelactionButtonShuttles()
    {
        levelSecondaryBtn.gameObject.SetActive(true);
        string secondaryBtnTxt = LanguageManager.instance.GetValue("RewardsVisitFactionMissions");
        levelSecondaryTxt.text = secondaryBtnTxt;
        levelSecondaryBtn.onClick.AddListener(() => 
        {
            Close();
            UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
            shuttleUnlockGroup.alpha = 0f;
        });
    }

    /// <summary>
    /// Shows the difficulty of the finished quest with its stars, a completion line and optional
    /// jackpot counts. When a higher difficulty was unlocked, it schedules AnimateMasteryUnlocked
    /// to swap to that difficulty. The only caller checks beforehand that _masteryProgress and its
    /// progress are non-null.
    /// </summary>
    private void SetupMasteryInfo(Quest.QuestType fromQuestType = Quest.QuestType.Invalid)
    {
        difficultyUnlockedTxt.gameObject.SetActive(false);

        string levelName = MasteryUtils.ToLocalizedName(_masteryProgress.progress.level);
        difficultyTxt.text = levelName;
        difficultyImg.sprite = _difficultiesInOrder[(int)_masteryProgress.progress.level];
        SetCompletionStars();

        difficultyChallengeGroup.SetVisible(true);

        // The higher of the before and after counts picks the text. For a conflict quest with
        // counts 1 and 2, the key is StarSatisfaction_Conflict2. Counts outside 1..3, or any other
        // quest type, leave the text empty.
        int completions = Math.Max(_masteryProgress.progress.before.progress,
                                   _masteryProgress.progress.after.progress);
        string completionKey = null;
        if(completions > 0 && completions <= 3)
        {
            string typeKey = null;
            if(fromQuestType == Quest.QuestType.ConflictQuest)
            {
                typeKey = "Conflict";
            }
            else if(fromQuestType == Quest.QuestType.ShipBattleQuest)
            {
                typeKey = "ShipBattle";
            }

            if(!string.IsNullOrEmpty(typeKey))
            {
                completionKey = "StarSatisfaction_" + typeKey + completions;
            }
        }
        jackpotCompletionTxt.text = completionKey == null ? string.Empty : LanguageManager.Get(completionKey);

        // The jackpot block needs a positive goal. A goal of zero or missing progress hides it.
        if(_conflictProgress != null &&
           _conflictProgress.jackpotProgress != null &&
           _conflictProgress.jackpotProgress.after.goal > 0)
        {
            jackpotGroup.SetVisible(true);
            
            UpdateCompletionFields();
        }
        else
        {
            jackpotGroup.SetVisible(false);
        }

        // Hidden now and shown only by AnimateMasteryUnlocked four seconds later. That happens
        // only when the new-player flow is done and the unlocked level is valid and not locked.
        difficultyPlayBtn.gameObject.SetActive(false);
        if(Account.Instance.npe_complete &&
           _masteryProgress.masteryUnlocked != Quest.MasteryLevel.Invalid &&
           !MasteryUtils.LevelLocked(_masteryProgress.masteryUnlocked))
        {
            StartCoroutine(AnimateMasteryUnlocked());
        }
    }

    /// <summary>
    /// Replaces the finished difficulty with the unlocked one. It sets the name and sprite, resets
    /// the stars to locked, hides the challenge group and shows a play button labelled with the new
    /// name.
    /// </summary>
    private IEnumerator AnimateMasteryUnlocked()
    {
        yield return Yielders.Seconds(4);

        difficultyUnlockedTxt.gameObject.SetActive(true);
        string difficultyName = MasteryUtils.ToLocalizedName(_masteryProgress.masteryUnlocked);
        difficultyTxt.text = difficultyName;
        difficultyImg.sprite = _difficultiesInOrder[(int)_masteryProgress.masteryUnlocked];
        ClearCompletionStars();

        difficultyChallengeGroup.SetVisible(false);

        difficultyPlayBtn.gameObject.SetActive(true);
        difficultyPlayTxt.text = LanguageManager.Get("PlayMastery", difficultyName);
    }

    /// <summary>
    /// Colours each star by whether the before percentage already reached its threshold, and queues
    /// a colour and punch tween for each star crossed by this run. With three stars the thresholds
    /// are about 33.3, 66.7 and 100. For before 40 and after 70, star one is already complete, star
    /// two animates and star three stays locked.
    /// </summary>
    private void SetCompletionStars()
    {
        float visibleBefore = 0f;
        float visibleAfter = 0f;
        if (_masteryProgress.progress != null)
        {
            if (_masteryProgress.progress.before != null)
            {
                visibleBefore = _masteryProgress.progress.before.PercentComplete;
            }

            if (_masteryProgress.progress != null && _masteryProgress.progress.after != null)
            {
                visibleAfter = _masteryProgress.progress.after.PercentComplete;
            }
        }

        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.25f);
        // Stars that change are appended one after another after a 0.25 s pause. Each star's punch
        // runs alongside its colour fade.
        for (var idx = 0; idx < difficultyStars.Length; idx++)
        {
            SetupStar(difficultyStars[idx], (idx + 1f) / difficultyStars.Length * 100, visibleBefore, visibleAfter, ref seq);
        }
    }

    private void SetupStar(Image star, float threshold, float before, float after, ref Sequence sequence)
    {
        star.color = before >= threshold ? scoreCompleteColor : lockedColor;
		if (after >= threshold && before < threshold)
		{
			sequence.Append(star.DOColor(scoreCompleteColor, 1.5f));
			sequence.Join(star.transform.DOPunchScale(new Vector3(1, 1.2f, 1), 0.25f, 1, 0.2f).SetEase(Ease.InBack));
		}
    }

    /// <summary>
    /// Writes the first three stars directly, so difficultyStars needs at least three entries.
    /// </summary>
    private void ClearCompletionStars()
    {
        difficultyStars[0].color = difficultyStars[1].color = difficultyStars[2].color = lockedColor;
    }

    /// <summary>
    /// Shows the jackpot state after this run as progress and /goal, for example 4 and /10.
    /// </summary>
    private void UpdateCompletionFields()
    {
        difficultyJackpotTxt   .text = _conflictProgress.jackpotProgress.after.progress.ToString();
        difficultyJackpotMaxTxt.text = string.Format("/{0}", _conflictProgress.jackpotProgress.after.goal);
    }

    /// <summary>
    /// Does nothing unless there is mastery data, a valid unlocked level and a callback.
    /// </summary>
    private void OnPlayUnlockedMastery()
    {
        if(_masteryProgress == null)
        {
            return;
        }
        if (_masteryProgress.masteryUnlocked == Quest.MasteryLevel.Invalid)
        {
            return;
        }
        if(_onPlayUnlocked == null)
        {
            return;
        }

        // This function is a workaround for the confirm actions being in the quest summary portion of the
        //  controller flow, which gets destroyed on close.
        Action actionCapsule = PlayUnlockedAtMastery(_masteryProgress.masteryUnlocked, _onPlayUnlocked);
		// As with the confirm buttons, the rewards are read before Close and the delay starts
		// afterwards.
		Rewards rewards = _levelRewards;
        Close();
        StartCoroutine(OnConfirmDelay(actionCapsule, rewards, 0.5f));
    }

    /// <summary>
    /// Binds the level into a parameterless Action so it fits OnConfirmDelay.
    /// </summary>
    private Action PlayUnlockedAtMastery(Quest.MasteryLevel level, Action<Quest.MasteryLevel> callback)
    {
        return () => {
            callback(level);
        };
    }

	public void PlaySuccessAnimation()
	{
		if (successParticles != null)
		{
			successParticles.Play();
		}
		
		if (successAnimator != null)
		{
			successAnimator.Play("RewardFlare");
		}
	}

    private IEnumerator AnimateCrewDelay(float timeDelay = 0.5f)
    {
        yield return new WaitForSeconds(timeDelay);
        AnimateCrew();
    }

    /// <summary>
    /// Creates one card per crew entry under crewCardRoot and adds an XP slider only when crew XP
    /// rewards exist. Cards fade in with a 0.33 s stagger, so the third card (idx 2) starts at 0.66
    /// s, and each XP bar animates when its card's fade finishes. Null entries get a hidden card.
    /// AnimateLoot starts whether or not there is any crew.
    /// </summary>
    public void AnimateCrew()
    {
        if (_crewMembers != null)
        {
            for (int idx = 0; idx < _crewMembers.Length; idx++)
            {
                Crew member = _crewMembers[idx];

                CrewCard instance = Instantiate(crewCardPrefab) as CrewCard;
                instance.transform.SetParent(crewCardRoot);
                instance.transform.Reset();

                CrewXpSlider xpInstance = null;
                if (_rewards != null && _rewards.crew_xp != null)
                {
                    xpInstance = Instantiate(crewXpSliderPrefab) as CrewXpSlider;
                    xpInstance.transform.SetParent(instance.transform);
                    xpInstance.transform.Reset();
                }

                if (instance != null)
                {
                    instance.gameObject.SetActive(member != null);
                    if (member != null)
                    {
                        instance.crew = member;
                        // Captured per iteration, so each OnComplete animates its own slider and
                        // member.
                        var xpSlider = xpInstance;
                        var member2 = member;
                        int xpGained = _rewards != null ? _rewards.XpForCrew(member2.id) : 0;
                        instance.FindOrCreate<CanvasGroup>().DOFade(1, 0.33f).ChangeStartValue(0f).SetDelay(0.33f * idx).OnComplete(() => {
                            if (xpSlider != null)
                            {
                                AnimateCrewXp(xpSlider, member2, xpGained);
                            }
                        });
                    }
                }
            }
        }

        StartCoroutine(AnimateLoot());
    }

    /// <summary>
    /// Converts XP into bar fractions. With no level change, 70 XP after gaining 20, with 100
    /// needed for the next level, gives a start of 0.5 and an end of 0.7. For one level gained, the
    /// start divides by xpForCurrentLevel instead; for two or more levels it starts at 0. The
    /// slider receives the level before the gain and the number of levels gained.
    /// </summary>
    private void AnimateCrewXp(CrewXpSlider crewXpSlider, Crew crew, int xpGained)
    {
        int levelsGained = crew.level - crew.previousKnownLevel;
        int previousXP = crew.xp - xpGained;
        float preExperience = 0f;
        float postExperience = ((float)crew.xp) / crew.xpForNextLevel;
        if (levelsGained < 1)
        {
            preExperience = ((float)previousXP) / (float)crew.xpForNextLevel;
        }
        else if (levelsGained == 1)
        {
            preExperience = ((float)previousXP) / (float)crew.xpForCurrentLevel;
        }
        crewXpSlider.xpTxt.text = string.Format("+{0} XP", xpGained);
        StartCoroutine(crewXpSlider.AnimateIncrease(preExperience, postExperience, crew.level - levelsGained, levelsGained));
    }

    /// <summary>
    /// Splits loot into two rows. Leading currencies, plus captain XP, go to the character rewards
    /// scroller and everything else goes to the item scroller. It then schedules the special-reward
    /// popups.
    /// </summary>
    private IEnumerator AnimateLoot()
    {
        if(SkipLootAnimation())
        {
            yield break;
        }

        List<Reward> filteredRewards = new List<Reward>();
        List<Reward> charRewards = new List<Reward>();

        if (_rewards.loot != null && _rewards.loot.Count > 0)
        {
            List<Reward> copy = new List<Reward>(_rewards.loot);

            // Need to sort currencies so they appear in the standard order.
            copy.Sort((r1, r2) => {

                // Currencies come first, in StandardSortOrder; a currency missing from that array
                // gets index -1 and sorts ahead of the others. Non-currency rewards follow in
                // descending rarity.
                if (r1.type == Reward.Type.currency && r2.type == Reward.Type.currency)
                {
                    Currency curr1 = CurrencyUtils.FromString(r1.symbol);
                    Currency curr2 = CurrencyUtils.FromString(r2.symbol);

                    int index1 = Array.FindIndex(CurrencyUtils.StandardSortOrder, (x) => { return x == curr1; });
                    int index2 = Array.FindIndex(CurrencyUtils.StandardSortOrder, (x) => { return x == curr2; });
                    return index1.CompareTo(index2);
                }
                else if (r1.type == Reward.Type.currency)
                {
                    return -1;
                }
                else if (r2.type == Reward.Type.currency)
                {
                    return 1;
                }

                return r2.rarity.CompareTo(r1.rarity);
            });

            filteredRewards.AddRange(copy);

            // Because currencies are sorted first, the first non-currency index splits the list.
            // For [coins, gems, sword], splitIndex is 2, so coins and gems move to charRewards and
            // only the sword stays. With no non-currency item, splitIndex stays at Count and every
            // entry moves.
            if (filteredRewards.Count > 1)
            {
                int splitIndex = filteredRewards.Count;
                for (int idx = 0; idx < filteredRewards.Count; ++idx)
                {
                    if (filteredRewards[idx].type != Reward.Type.currency)
                    {
                        splitIndex = idx;
                        break;
                    }
                }
                charRewards = filteredRewards.GetRange(0, splitIndex);
                filteredRewards.RemoveRange(0, splitIndex);
            }
            else if (filteredRewards.Count == 1 &&
                     filteredRewards[0].type == Reward.Type.currency)
            {
                // A single currency is moved by this separate branch; a single non-currency reward
                // stays in filteredRewards.
                charRewards.Add(filteredRewards[0]);
                filteredRewards.RemoveAt(0);
            }
        }

        // Captain XP is always placed first in the character row.
        if (_rewards.character_xp > 0)
        {
            _captainXp.quantity = _rewards.character_xp;
            charRewards.Insert(0, _captainXp);
        }

        // Delay before the rows appear. The character row then gets two more seconds before the
        // item row fades in.
        yield return Yielders.Seconds(1.5f);

        if (charRewards.Count > 0)
        {
            displayObjects.characterRewards.SetActive(true);
            characterRewardGroup.DOFade(1, 0.3f).OnComplete(() => {
                characterRewards.Set(charRewards.ToArray(), true, asPreview);
            });

            yield return Yielders.Seconds(2 * 1);
        }

        // The item group fades in even when filteredRewards is empty.
        itemRewardGroup.DOFade(1, 0.3f).OnComplete(() => {
            if (rewardsScroller != null)
            {
                rewardsScroller.Set(filteredRewards.ToArray(), true, asPreview);
            }
        });

        StartCoroutine(AnimateSpecialRewards());
    }

	/// <summary>
	/// Returns true when there is nothing to list. That means no rewards, no loot with zero
	/// character XP, or a lone conflict_energy reward while the character is below the shuttle
	/// unlock level. When true, AnimateLoot ends at once and AnimateSpecialRewards never starts.
	/// </summary>
	private bool SkipLootAnimation()
	{
		int shuttleUnlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");

		if (_rewards == null ||
			((_rewards.loot == null || _rewards.loot.Count == 0) &&
			 _rewards.character_xp == 0                          ) ||
			(_rewards.loot != null                                          &&
			 _rewards.loot.Count == 1                                       &&
			 _rewards.loot[0].type == Reward.Type.conflict_energy           &&
			 Account.Instance.character.level < shuttleUnlockLevel))
		{
			return true;
		}
        
		return false;
	}

    /// <summary>
    /// Walks the unsorted loot and pops up each crew or ship reward. Each item waits 0.2 s and
    /// popup items wait 2.2 s, so [crew, coins, ship] takes 2.2 + 0.2 + 2.2 = 4.6 s.
    /// </summary>
    private IEnumerator AnimateSpecialRewards()
    {
        yield return new WaitForSeconds(INITIAL_LOOT_CALLOUT_WAIT);

        if (_rewards.loot != null && _rewards.loot.Count > 0) {
            Vector3 startPos    = new Vector3(0, 0, 0);
            Vector3 exitPos     = new Vector3(0, 0, 0);

            foreach (Reward rewardItem in _rewards.loot)
            {
                float waitTime = 0.2f;

                if (rewardItem.type == Reward.Type.crew || rewardItem.type == Reward.Type.ship)
                {
                    SpecialRewardPopup.Get().ShowReward(rewardItem, startPos, exitPos, 1f, null, false);
                    waitTime += 2;
                }

                yield return new WaitForSeconds(waitTime);
            }
        }
    }

    /// <summary>
    /// Adds one feature-unlock card under levelUpFeatureUnlockRoot, with scale set to one after
    /// SetParent. SetupPanel and OnExit clear these cards.
    /// </summary>
    private void AttachFeatureUnlock(ConfigFromServer.FeaturesUnlockConfig.GameFeature feature)
    {
        LevelRewardItem instance = Instantiate(levelUpFeatureUnlockPrefab);
        instance.transform.SetParent(levelUpFeatureUnlockRoot);
        instance.transform.localScale = Vector3.one;

        if (instance != null)
        {
            instance.gameObject.SetActive(feature != null);
            if(instance != null )
            {
                instance.gameFeature = feature;
            }
        }
    }

    /// <summary>
    /// With a dispute, the success header stays hidden and no success effects play.
    /// </summary>
    private void ShowSuccessHeader()
    {
		if (_dispute == null)
		{
			string title        = LanguageManager.instance.GetValue("Success");
			successTxt.text     = title;

			displayObjects.successHeader.SetActive(true);
			ShowSuccessEffects(true);    
		}
    }

    private void ShowFailureHeader()
    {
        ShowFailEffects(true);
        displayObjects.failureHeader.SetActive(true);
    }

    /// <summary>
    /// Level-up reuses the success header with the captain-level title.
    /// </summary>
    private void ShowLevelUpHeader()
    {
        displayObjects.successHeader.SetActive(true);
        ShowLevelUpEffects(true);
        successTxt.text = LanguageManager.Get("CaptainLevel");
    }

    /// <summary>
    /// Called from Start. The name and icon are fixed here; AnimateLoot fills in the quantity on
    /// each showing.
    /// </summary>
    private void SetupXpAndCurrencyRewards()
    {
        _captainXp = new Reward();
        _captainXp.type = Reward.Type.currency;
        _captainXp.name = LanguageManager.instance.GetValue("CaptainXP");
        _captainXp.icon = new ImageRef("/currency/captain_xp_icon");
    }

    /// <summary>
    /// Fetches the existing panel through UIMgr. Each call starts a fresh Builder with defaults:
    /// success true, no level-up, empty narrative and Invalid quest type.
    /// </summary>
    public static Builder Build()
    {
        RewardsPanel panel = UIMgr.Instance.FindPanel<RewardsPanel>();
        return new Builder(panel);
    }

    /// <summary>
    /// Collects the options for one showing; nothing touches the panel until Show. Setters can be
    /// called in any order, and the last value wins.
    /// </summary>
    public class Builder
    {
        private Action                      _onConfirm;
        private Action                      _onSecondaryConfirm;
        private Crew[]                      _crew;
        private Rewards                     _rewards;
        private Rewards                     _levelRewards;
        private bool                        _levelUp = false;
        private Dispute                     _dispute;
        private string                      _narrativeText = string.Empty;
        private bool                        _success = true;
        private Quest.QuestType             _fromQuestType = Quest.QuestType.Invalid;
        private Pvp.Results                 _pvpResults = null;
        private Quest.MasteryProgress       _masteryProgress = null;
        private Action<Quest.MasteryLevel>  _onPlayUnlocked = null;
        private Conflict.ConflictCompleteResponse   _conflictProgress = null;

        private readonly RewardsPanel    _panel;

		public Builder(RewardsPanel panel)
		{
			_panel = panel;
		}

		public Builder Crew(Crew[] crew)
		{
			_crew = crew;
			return this;
		}

		public Builder Rewards(Rewards rewards)
		{
			_rewards = rewards;
			return this;
		}

		public Builder LevelRewards(Rewards levelRewards)
		{
			_levelRewards = levelRewards;
			return this;
		}

		public Builder NarrativeText(string text)
		{
			_narrativeText = text;
			return this;
		}

		public Builder Success(bool success)
		{
			_success = success;
			return this;
		}

		public Builder FromQuestType(Quest.QuestType type)
		{
			_fromQuestType = type;
			return this;
		}

		public Builder Dispute(Dispute dispute)
		{
			_dispute = dispute;
			return this;
		}

		public Builder LevelUp(bool levelUp)
		{
			_levelUp = levelUp;
			return this;
		}

		public Builder PvpResults(Pvp.Results pvpResults)
        {
            _pvpResults = pvpResults;
            return this;
        }

		public Builder OnConfirm(Action onConfirm)
		{
			_onConfirm = onConfirm;
			return this;
		}

		public Builder OnSecondaryConfirm(Action onSecondaryConfirm)
		{
			_onSecondaryConfirm = onSecondaryConfirm;
			return this;
		}

        /// <summary>
        /// The callback runs with the unlocked level when the player presses the difficulty play
        /// button.
        /// </summary>
        public Builder MasteryProgress(Quest.MasteryProgress masteryProgress,
                                       Action<Quest.MasteryLevel> onPlayUnlocked)
        {
            _masteryProgress = masteryProgress;
            _onPlayUnlocked = onPlayUnlocked;
            return this;
        }

        public Builder ConflictProgress(Conflict.ConflictCompleteResponse conflictProgress)
        {
            _conflictProgress = conflictProgress;
            return this;
        }

        /// <summary>
        /// Consumes skipNext first, so the skip covers exactly one call.
        /// </summary>
        public void Show()
        {
            bool skip = RewardsPanel.skipNext;
            RewardsPanel.skipNext = false;

            if (!skip)
            {
                // The callbacks go onto the panel before SetupPanel runs, because SetupPanel reads
                // _onSecondaryConfirm to decide whether the secondary button shows.
                _panel._onConfirm = _onConfirm;
                _panel._onSecondaryConfirm = _onSecondaryConfirm;
                
                _panel.SetupPanel(   _crew, _rewards, _narrativeText, 
                                     _success, _levelUp, _levelRewards,
                                     _pvpResults, _fromQuestType,
                                     _masteryProgress, _onPlayUnlocked,
                                     _conflictProgress, _dispute);

                _panel.Open();
            }
            else
            {
                // A skipped showing still routes through LevelUpPanel when the level-up flag is
                // set, like OnConfirmDelay but without the delay. The flag is not cleared here.
                if (Account.Instance.character.levelUpEventHappened)
                {
                    LevelUpPanel.Build()
                        .LevelRewards(_levelRewards)
                        .OnConfirm(_onConfirm)
                        .Show();
                }
                else if (_onConfirm != null)
                {
                    _onConfirm();
                }
            }
        }
    }
}
