/*
 * Plays a spin sequence for a purchased item bundle: two spinners turn while a row of preview
 * rewards fills in, and pressing stop reveals the obtained reward enlarged. OnEnter resets the
 * visuals, closes the store and calls StartPurchaseDisplay, which starts the spinners and the
 * DisplayResults coroutine. That coroutine waits until the stop button clears _waitingOnUser.
 * earnSpinBtn buys another bundle through PurchaseItemAgain, which fills obtainedReward and
 * previewRewards from two server responses and then restarts the display. OnContinue either runs a
 * one-shot callback or returns to the crew store layout.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using MiniJSON;
using DG.Tweening;

public class DaboWheelPanel : UIPanel
{
    public CanvasGroup itemGroup;
    public CanvasGroup spinAgainGroup;
    public CanvasGroup stopGroup;
    public CanvasGroup bigItemGroup;

    public WebSprite leftPortrait;
    public WebSprite rightPortrait;

    public RectTransform itemListRoot;
    /// <summary>
    /// Reset to true by OnExit and forced to false by DisplayResults when purchaseCost is null.
    /// </summary>
    [HideInInspector]
    public bool showRePurchaseButton = true;
    public ItemDisplay rewardItem;
    public ItemDisplay bigRewardItem;

    public string parentLayoutName;

    public BuyButton earnSpinBtn;
    public UnityEngine.UI.Button spinAgainBtn;
    public UnityEngine.UI.Button stopBtn;

    /// <summary>
    /// DisplayResults polls this once per frame; the stop button sets it to false and
    /// StartPurchaseDisplay sets it back to true.
    /// </summary>
    private bool _waitingOnUser = true;
    /// <summary>
    /// Kept so that OnExit can stop a sequence that is still running.
    /// </summary>
    private Coroutine _displayResultsRoutine;

    public Reward obtainedReward = null;
    /// <summary>
    /// DisplayResults reads one entry for each slot in rewardList, so the list needs at least
    /// rewardList.Count entries.
    /// </summary>
    public List<Reward> previewRewards = null;
    public List<ItemDisplay> rewardList;

    public override UIMgr.LayerNames Layer
    {
        get
        {
            return UIMgr.LayerNames.Store;
        }
    }

    public string purchaseSymbol = null;
    /// <summary>
    /// Used by PurchaseItemAgain for another purchase; a null cost hides the repurchase button.
    /// </summary>
    public Cost purchaseCost = null;

    public AudioClip[] uiSounds;
    public AudioClip selectJackpotSound;

    public Spinner daboWheel;
    public Spinner itemsDisplay;
    public TopHudBar topHudBar;

    [HideInInspector]
    public System.Action onContinue;

    IEnumerator DisplayResults()
    {
        itemGroup.SetVisible(true);

        bigRewardItem.itemCanvas.alpha = 0f;
        bigRewardItem.transform.DOScale(0.1f, 0.01f);
        bigRewardItem.Set(obtainedReward, null);
        // Every step after preparing the hidden big item runs only when preview rewards are set.
        if (previewRewards != null)
        {
            int j = 0;
            // Reveals one preview every 0.1 s; for example, 8 slots take 0.8 s to fill.
            while (j < rewardList.Count)
            {
                ItemDisplay display = rewardList[j];
                display.Set(previewRewards[j], null);
                rewardList[j].gameObject.SetActive(true);

                yield return Yielders.Seconds(0.1f);

                j++;
            }

            while (_waitingOnUser)
            {
                yield return null;
            }

            itemsDisplay.StopSpin(2f);
            daboWheel.StopSpin(2f);

            // The item row fades out while the big reward fades in and grows to 1.5x after a 0.5 s
            // delay; the 2.5 s wait outlasts that delay plus the 1 s grow.
            itemGroup.DOFade(0f, 1.2f).SetDelay(0.3f).SetEase(Ease.OutSine);
            bigRewardItem.transform.DOScale(0.1f, 0.01f);
            bigItemGroup.DOFade(1, 1f).SetDelay(0.5f).SetEase(Ease.InSine);
            bigRewardItem.transform.DOScale(1.5f, 1f).SetDelay(0.5f).SetEase(Ease.InSine);

            yield return Yielders.Seconds(2.5f);

            // The group is enabled at zero alpha and then tweened to full over 0.3 s.
            spinAgainGroup.alpha = 0;
            spinAgainGroup.interactable = true;
            spinAgainGroup.blocksRaycasts = true;
            DOTween.To(() => spinAgainGroup.alpha, x => spinAgainGroup.alpha = x, 1, 0.3f)
                .SetEase(Ease.Linear);

            if (this.purchaseCost == null)
            {
                showRePurchaseButton = false;
            }
            topHudBar.Open(true);
            topHudBar.overlayGroup.SetVisible(true);
            earnSpinBtn.gameObject.SetActive(showRePurchaseButton);
        }
    }

    void StartPurchaseDisplay()
    {
        topHudBar.Close();

        // Must be reset before the coroutine starts, or a restarted sequence would skip waiting
        // for a new stop press.
        _waitingOnUser = true;
        earnSpinBtn.Set("Spin Again", purchaseCost);
        itemGroup.SetVisible(true);
        spinAgainGroup.SetVisible(false);
        stopGroup.SetVisible(true);

        Vector3 ZEROVEC = new Vector3(0f, 0f, -400f);
        Vector3 AXISVEC = new Vector3(0f, 0f, 400f);
        itemsDisplay.StartSpin(AXISVEC, 2f);
        daboWheel.StartSpin(ZEROVEC, 2f);
        _displayResultsRoutine = StartCoroutine(DisplayResults());
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        leftPortrait.ImageCom.color = Color.white;
        rightPortrait.ImageCom.color = Color.white;
        // Portraits are loaded from image paths here and released again in OnExit.
        leftPortrait.ImageRef = new ImageRef("/crew_full_body/cm_grandnagusbrunt_full.png");
        rightPortrait.ImageRef = new ImageRef("/crew_full_body/cm_quarkbartender_full.png");

        daboWheel.transform.DORotate(Vector3.zero, 0.1f, RotateMode.Fast);
        bigItemGroup.alpha = 0f;
        bigRewardItem.transform.DOScale(0.1f, 0.01f);

        itemGroup.DOFade(1, 0.2f).SetEase(Ease.InSine);
        UIMgr.Instance.ClosePanel<StoreFront>();
        StartPurchaseDisplay();
    }

    protected override void OnExit()
    {
        base.OnExit();
        leftPortrait.ImageRef = null;
        rightPortrait.ImageRef = null;
        leftPortrait.ImageCom.color = Color.clear;
        rightPortrait.ImageCom.color = Color.clear;
        topHudBar.Close();

        daboWheel.StopSpin(0.01f);
        itemsDisplay.StopSpin(0.01f);
        bigItemGroup.alpha = 0f;
        bigRewardItem.transform.DOScale(0.1f, 0.01f);
        daboWheel.transform.DORotate(Vector3.zero, 0.1f, RotateMode.Fast);

        // Stopping the coroutine keeps a closed panel from continuing to wait on _waitingOnUser.
        if (_displayResultsRoutine != null)
        {
            StopCoroutine(_displayResultsRoutine);
            _displayResultsRoutine = null;
        }
        previewRewards = null;
        showRePurchaseButton = true;
    }

    public void Start()
    {
        // Stop ends the wait in DisplayResults and fades out the stop group, disabling its input.
        stopBtn.onClick.AddListener(() =>
               {
                   _waitingOnUser = false;
                   stopGroup.blocksRaycasts = false;
                   stopGroup.interactable = false;
                   DOTween.To(() => stopGroup.alpha, x => stopGroup.alpha = x, 0, 0.5f)
                       .SetEase(Ease.Linear);
               });
        spinAgainBtn.onClick.AddListener(OnContinue);
        earnSpinBtn.button.onClick.AddListener(() => { PurchaseItemAgain(); });
    }

    /// <summary>
    /// Set after the purchase popup completes and cleared when the purchase response or error
    /// arrives, so a second request cannot start while one is pending.
    /// </summary>
    private bool inPurchase = false;
    public string stuffType;

    void PurchaseItemAgain()
    {
        if (inPurchase)
        {
            return;
        }
        Cost cost = this.purchaseCost;
        PurchasePopupPanel.Build()
            .Cost(cost)
            .OnCompletion(() =>
            {
                inPurchase = true;
                // Only the "item_bundle" type triggers a purchase; any other value does nothing
                // after the popup.
                if (stuffType == "item_bundle")
                {
                    CommerceMessages.ExecuteItemBundlePurchase(this.purchaseSymbol, false, this.parentLayoutName, (response) =>
                    {
                        UIMgr.Instance.IsUILocked = false;
                        Rewards.EphemeralResponse ephemeralResponse = new Rewards.EphemeralResponse();
                        response.DeserializeInto(ephemeralResponse);
                        // The first loot entry of the purchase response becomes the revealed
                        // reward.
                        obtainedReward = ephemeralResponse.rewards.loot[0];
                        DaboWheelPanel panel = UIMgr.Instance.FindPanel<DaboWheelPanel>();
                        string itemSymbol = obtainedReward.symbol;
                        // Asks for one preview fewer than the number of slots because the obtained
                        // reward fills the last one. Example: 8 slots request 7 previews, the
                        // reward is added to make 8, and shuffling places it at a random position.
                        int rewardsSize = panel.rewardList.Count - 1;
                        LootMessages.GetDaboPreviewLoot(this.purchaseSymbol, itemSymbol, rewardsSize, delegate (NetMsg.Response success)
                        {
                            Rewards.EphemeralResponse ephemeralResponse2 = new Rewards.EphemeralResponse();
                            success.DeserializeInto(ephemeralResponse2);
                            this.previewRewards.Clear();
                            this.previewRewards = ephemeralResponse2.rewards.loot;
                            this.previewRewards.Add(obtainedReward);
                            this.previewRewards.Shuffle<Reward>();

                            bigItemGroup.DOFade(0, 1).SetEase(Ease.OutSine);
                            bigRewardItem.transform.DOScale(0.1f, 1.0f);

                            // The display restarts only after the item row has faded back in.
                            itemGroup.DOFade(1, 1f).SetEase(Ease.InSine).OnComplete(() =>
                            {
                                StartPurchaseDisplay();
                            });
                        }, ErrorPanel.DoStandardErrorUnlockUI);
                        // Cleared as soon as the purchase response returns, before the preview
                        // loot response arrives.
                        inPurchase = false;
                    }, (error) =>
                     {
                         TalreRia.PurchaseFailResponse failResponse = new TalreRia.PurchaseFailResponse();
                         IDictionary<string, object> errdict = Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                         JsonSerializable.Deserialize(failResponse, errdict, JsonSerializable.ListMode.kMerge);
                         // Error code 300 from the failure body is shown as a dilithium shortage;
                         // the currency store is offered only when RmtEnabled is true, and every
                         // other code shows a generic failure popup.
                         if (failResponse.ecode == 300)
                         {
                             string message = Account.Instance.RmtEnabled() ? "Out of Dilithium! Get more?" : LanguageManager.Get("DilithiumShortageBetaMessage");
                             ConfirmationPopupPanel.Build()
                                 .TTitle("DilithiumShortage")
                                 .Message(message)
                                 .UseBigConfirm(true)
                                 .ConfirmText(LanguageManager.Get("Okay"))
                                 .OnConfirm(() =>
                                     {
                                         if (Account.Instance.RmtEnabled())
                                         {
                                             CurrencyStorePanel.OpenCurrency();
                                         }
                                     })
                                 .Show();
                         }
                         else
                         {
                             ConfirmationPopupPanel.Build()
                                                   .Title("Purchase Failed")
                                                   .TMessage("PurchaseFailureUnknown")
                                                   .UseBigConfirm(true)
                                                   .Show();
                         }
                         inPurchase = false;
                     });
                }
            }).Show();
    }

    public void OnContinue()
    {
        if (onContinue != null)
        {
            // The callback is copied and cleared before Close and invoked afterwards, so it fires
            // only once.
            Action cb = onContinue;
            onContinue = null;
            Close();
            cb();
        }
        else
        {
            UIMgr.Instance.FindPanel<StoreFront>().layoutName = "crew";
            UIMgr.Instance.GotoPanel(typeof(StoreFront));
            Close();
        }
    }
}
