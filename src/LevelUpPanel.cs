/*
 * Shows a level-up reward screen: a header with effects, the new level, each game feature whose
 * unlock level equals the character's current level, and the loot from the supplied rewards.
 * Callers get a Builder from Build, set rewards and a confirm callback, then call Show, which
 * configures the panel before opening it. The primary button closes the panel and then runs the
 * confirm callback. A secondary button linking to the shuttle bay appears only when the
 * "gf_shuttleadventures" feature unlocks at this level, and OnExit stops effects and coroutines
 * and removes the spawned reward entries.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpPanel : UIPanel
{
    [Serializable]
    public class DisplayObjects
    {
        [Header("Headers")]
        public GameObject successHeader;

        [Header("Rewards")]
        public GameObject middleGroup;
        public GameObject levelUpRewards;

        [Header("Extras")]
        public GameObject buttons;
        public GameObject levelUpInfo;

        /// <summary>
        /// Blanks the panel before SetupPanel turns on the parts it needs.
        /// </summary>
        public void HideAll()
        {
            levelUpInfo.SetActive(false);
            successHeader.SetActive(false);
            levelUpRewards.SetActive(false);
            buttons.SetActive(false);
        }
    }

    [Header("Objects for Show/Hide")]
    public DisplayObjects displayObjects;

    [Header("Buttons")]
    public Button levelActionBtn;
    public TextMeshProUGUI levelActionTxt;
    public Button levelSecondaryBtn;
    public TextMeshProUGUI levelSecondaryTxt;

    [Header("Success")]
    public TextMeshProUGUI successTxt;
    public ParticleSystem successParticles;
    public GameObject successEffects;
    public Animation successAnimator;

    [Header("Level Up")]
    public CanvasGroup levelUpRewardGroup;

    public LevelRewardItem levelUpFeatureUnlockPrefab;
    public RectTransform levelUpFeatureUnlockRoot;

    public ParticleSystem levelUpParticles;
    public TextMeshProUGUI levelUpNumber;
    public CanvasGroup shuttleUnlockGroup;
    public ItemDisplay rewardItemPrefab;

    [Header("Sounds")]
    public AudioClip successSound;
    public AudioClip failureSound;
    public AudioClip levelUpSound;

    private Rewards _levelRewards;
    /// <summary>
    /// Set by Builder.Show and cleared in OnExit.
    /// </summary>
    private Action _onConfirm;

    private void Start()
    {
        ShowLevelUpEffects(false);

        levelActionBtn.onClick.AddListener(delegate
        {
            // Copied before Close, because OnExit sets _onConfirm to null and the field could be
            // empty by the time it is read.
            var action = _onConfirm;
            Close();
            if (action != null)
                action();
        });

        ShowSuccessEffects(false);
    }

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.HudPanel; } }

    protected override void OnEnter()
    {
        base.OnEnter();
    }

    protected override void OnExit()
    {
        base.OnExit();
        _onConfirm = null;
        ShowSuccessEffects(false);
        // Removes both feature-unlock and loot entries, since both are parented under this root.
        levelUpFeatureUnlockRoot.ClearChildren();
        ShowSuccessEffects(false);
        ShowLevelUpEffects(false);

        if (successParticles != null) { successParticles.Stop(); }
        if (successAnimator != null) { successAnimator.Stop(); }
        if (levelUpParticles != null) { levelUpParticles.Stop(); }

        base.StopAllCoroutines();
    }

    private void ShowSuccessEffects(bool show)
    {
        if (successEffects != null) { successEffects.SetActive(show); }
    }

    /// <summary>
    /// Level-up effects also switch the success effects object.
    /// </summary>
    private void ShowLevelUpEffects(bool show)
    {
        ShowSuccessEffects(show);
        if (levelUpParticles != null) { if (show) levelUpParticles.Play(); else levelUpParticles.Stop(); }
    }

    //Setup ui for displaying rewards
    private void SetupPanel(Rewards levelRewards)
    {
        displayObjects.HideAll(); //Hide all panels
        _levelRewards = levelRewards;

        displayObjects.buttons.SetActive(true);
        UISoundMgr.PlayClip(levelUpSound);
        Character character = Account.Instance.character;
        // Clears the character's pending level-up flag as soon as the panel is set up.
        character.levelUpEventHappened = false;
        ShowLevelUpHeader();

        displayObjects.levelUpInfo.SetActive(true);
        levelUpNumber.text = Account.Instance.character.level.ToString();
        displayObjects.levelUpRewards.SetActive(true);

        levelUpFeatureUnlockRoot.ClearChildren();

        Dictionary<string, ConfigFromServer.FeaturesUnlockConfig.GameFeature> gameFeatures = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
        List<string> keys = new List<string>(gameFeatures.Keys);
        foreach (String key in keys)
        {
            ConfigFromServer.FeaturesUnlockConfig.GameFeature value = gameFeatures[key];
            // Only exact matches are listed, so a feature appears on the one level-up that reaches
            // its unlock level.
            if (value.characterUnlockLevel == Account.Instance.character.level)
            {
                AttachFeatureUnlock(value);
            }
        }

        // Loot is sorted before entries are spawned, so the display follows SortLoot's order.
        if (_levelRewards != null && _levelRewards.loot != null)
        {
            SortLoot();

            for (int i = 0; i < _levelRewards.loot.Count; ++i)
            {
                AttachRewards(_levelRewards.loot[i]);
            }
        }

        levelActionBtn.gameObject.SetActive(true);
        SetupSecondaryLevelActionButton();
    }

    private void SetupSecondaryLevelActionButton()
    {
        // Hidden and stripped of listeners first, so repeated setups don't stack click handlers
        // and the button stays hidden unless the shuttle feature matches.
        levelSecondaryBtn.gameObject.SetActive(false);
        levelSecondaryBtn.onClick.RemoveAllListeners();
        shuttleUnlockGroup.alpha = 0;

        Dictionary<string, ConfigFromServer.FeaturesUnlockConfig.GameFeature> gameFeatures = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
        List<string> keys = new List<string>(gameFeatures.Keys);

        foreach (String key in keys)
        {
            ConfigFromServer.FeaturesUnlockConfig.GameFeature value = gameFeatures[key];
            if (value.characterUnlockLevel == Account.Instance.character.level && value.symbol == "gf_shuttleadventures")
            {
                SecondaryLevelactionButtonShuttles();
                shuttleUnlockGroup.alpha = 1;
            }
        }
    }

    private void SecondaryLevelactionButtonShuttles()
    {
        levelSecondaryBtn.gameObject.SetActive(true);
        string text = LanguageManager.instance.GetValue("RewardsVisitFactionMissions");

        levelSecondaryTxt.text = text;
        levelSecondaryBtn.onClick.AddListener(delegate
        {
            Close();
            UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
            shuttleUnlockGroup.alpha = 0;
        });
    }

    public void PlaySuccessAnimation()
    {
        if (successParticles != null) { successParticles.Play(); }
        if (successAnimator != null) { successAnimator.Play("RewardFlare"); }
    }

    /// <summary>
    /// Currency rewards go first, ordered by their position in CurrencyUtils.StandardSortOrder; a
    /// currency missing from that array gets index -1 and sorts ahead of the listed ones. Other
    /// rewards follow, higher rarity first. The sorted copy replaces loot.
    /// </summary>
    private void SortLoot()
    {
        if (_levelRewards.loot != null && _levelRewards.loot.Count > 0)
        {
            List<Reward> rewards = new List<Reward>(_levelRewards.loot);
            rewards.Sort((r1, r2) =>
            {
                if (r1.type == Reward.Type.currency && r2.type == Reward.Type.currency)
                {
                    Currency c1 = CurrencyUtils.FromString(r1.symbol);
                    Currency c2 = CurrencyUtils.FromString(r2.symbol);
                    int o1 = Array.FindIndex(CurrencyUtils.StandardSortOrder, (Currency x) => { return x == c1; });
                    int o2 = Array.FindIndex(CurrencyUtils.StandardSortOrder, (Currency x) => { return x == c2; });

                    return o1.CompareTo(o2);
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
            _levelRewards.loot = rewards;
        }
    }

    private void AttachFeatureUnlock(ConfigFromServer.FeaturesUnlockConfig.GameFeature feature)
    {
        // SetParent keeps world scale by default, so localScale is reset to one to undo any
        // scaling from the new parent.
        LevelRewardItem rewardItem = Instantiate(levelUpFeatureUnlockPrefab);
        rewardItem.transform.SetParent(levelUpFeatureUnlockRoot);
        rewardItem.transform.localScale = Vector3.one;

        if (rewardItem != null)
        {
            // An entry for a null feature stays inactive.
            rewardItem.gameObject.SetActive(feature != null);
            if (rewardItem != null)
            {
                rewardItem.gameFeature = feature;
            }
        }
    }

    private void AttachRewards(Reward reward)
    {
        ItemDisplay rewardItem = Instantiate(rewardItemPrefab);
        rewardItem.transform.SetParent(levelUpFeatureUnlockRoot);
        rewardItem.transform.localScale = Vector3.one;
        // Loot entries share the feature-unlock root, after the features.
        rewardItem.Set(reward, null);
    }

    private void ShowLevelUpHeader()
    {
        displayObjects.successHeader.SetActive(true);
        ShowLevelUpEffects(true);
        successTxt.text = LanguageManager.Get("CaptainLevel");
    }

    /// <summary>
    /// Collects options; Show copies them into the panel and runs SetupPanel before Open, so the
    /// content is ready when the panel appears.
    /// </summary>
    public class Builder
    {
        private readonly LevelUpPanel _panel;

        private System.Action _onConfirm;
        private Rewards _levelRewards;

        public Builder(LevelUpPanel panel)
        {
            _panel = panel;
        }

        public Builder LevelRewards(Rewards levelRewards) { _levelRewards = levelRewards; return this; }
        public Builder OnConfirm(System.Action onConfirm) { _onConfirm = onConfirm; return this; }

        public void Show()
        {
            _panel._onConfirm = _onConfirm;
            _panel.SetupPanel(_levelRewards);
            _panel.Open();
        }
    }

    public static LevelUpPanel.Builder Build()
    {
        LevelUpPanel panel = UIMgr.Instance.FindPanel<LevelUpPanel>();

        return new LevelUpPanel.Builder(panel);
    }
}
