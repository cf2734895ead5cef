/*
 * Shows the rewards of a store purchase one at a time and lets the player buy the same thing
 * again. Entering the panel starts a coroutine that flies a large preview into each reward slot in
 * turn. Crew and ship rewards get a popup, while a pack reward opens a pick-three screen and waits
 * until a card is chosen. The coroutine and its per-slot step hand off through two wait flags.
 * purchaseResults is shared by both of them and by the re-purchase callbacks, which replace it and
 * restart the display; exiting stops the coroutine and clears the per-purchase state.
 */
using DG.Tweening;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseResultsPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Store; } }

    public CanvasGroup displayItem;
    public CanvasGroup pickThreeCanvas;
    public CanvasGroup displayPurchaseBtn;
    public RectTransform itemListRoot;
    public ItemDisplay rewardItem;
    public ItemDisplay bigRewardItem;

    public BuyButton summonAgainBtn;

    public Button continueBtn;
    public string parentLayoutName;

    /// <summary>
    /// Counts down by one on each successful re-purchase, and the Buy Again button shows only while
    /// it is above 1. Starting at 3, the first display shows the button, a buy drops it to 2 and
    /// the button shows again, and a second buy drops it to 1, which hides it.
    /// </summary>
    public int purchasesAvailable = 1;
    public List<Reward> purchaseResults;
    public List<ItemDisplay> rewardList;

    public String purchaseSymbol;
    public TextMeshProUGUI offerPrice;
    public Cost purchaseCost;
    public Sprite[] currencySprite;
    public Image offerCurrencyImg;

    /// <summary>
    /// Set only after the purchase popup completes and cleared in every result path, so it blocks a
    /// second server request while one is in flight.
    /// </summary>
    private bool inPurchase = false;

    [Serializable]
    public class CrewChoice
    {
        public WebSprite crewImage;
        public TextMeshProUGUI crewName;
        public WebSprite crewIcon;

        public CanvasGroup crewCanvas;
        public SkillDisplay[] crewSkills;
        public RarityDisplay crewRarity;
        public ParticleSystem crewParticles;

        public int index;

        public Button selectionBtn;

        private OpenPack _pack;

        /// <summary>
        /// Fades the button at once and shrinks the card to near zero over one second, with
        /// particles marking its exit.
        /// </summary>
        public void HideUnselected()
        {
            selectionBtn.image.DOFade(0.0f, .02f);
            crewCanvas.DOFade(0, 1.0f).SetEase(Ease.OutSine);
            crewCanvas.transform.DOScale(.01f, 1).SetEase(Ease.OutSine);
            crewParticles.Play();
        }

        /// <summary>
        /// The card starts faded and tiny from SetCrewInfo, and this grows it back to full size
        /// after the given delay, so callers can stagger the cards.
        /// </summary>
        public void Show(float delay = 0.0f)
        {
            crewCanvas.DOFade(1, .3f).SetEase(Ease.InSine).SetDelay(delay);
            crewCanvas.transform.DOScale(1, .3f).SetEase(Ease.InSine).SetDelay(delay).OnComplete(() =>
           {
               crewParticles.Play();
           });
        }
    }

    /// <summary>
    /// Home position of the large preview, taken in Start and used to reset it before each reward
    /// flies out.
    /// </summary>
    private Vector3 bigRewardPos;

    private OpenPack pack;
    /// <summary>
    /// Slot in rewardList and purchaseResults that holds the pack now being chosen from.
    /// </summary>
    private int packRewardIndex;

    public AudioClip[] uiSounds;
    public AudioClip selectJackpotSound;
    public AudioClip itemSound;

    public Sprite mysteryImg;

    public TopHudBar topHudBar;

    [HideInInspector]
    public Action onContinue = null;
    public string stuffType;
    public gof gofScript;

    public CrewChoice[] crewChoices;
    private float _initialWait;

    /// <summary>
    /// Handshake flags: DisplayResults sets _waitingOnAnim and spins until AnimateResults clears
    /// it, and AnimateResults spins on _waitingOnUser until ShowSelected clears it.
    /// </summary>
    private bool _waitingOnAnim = true;
    private bool _waitingOnUser = false;

    private Coroutine _displayRoutine;

    public FastForwardButton fastForward;

    [HideInInspector]
    public bool showRePurchaseButton = true;

    /// <summary>
    /// Skill widgets past the reward's skillEntries are hidden, so a reward with two skills on a
    /// three-slot card shows only the first two. It ends by snapping the card to faded and tiny so
    /// Show can grow it in.
    /// </summary>
    public void SetCrewInfo(CrewChoice choice, Reward reward)
    {
        if (reward.fullBody != null)
        {
            choice.crewImage.ImageRef = reward.fullBody;
        }

        choice.crewName.text = reward.name;

        for (int i = 0; i < choice.crewSkills.Length; ++i)
        {
            if (i < reward.skillEntries.Length)
            {
                choice.crewSkills[i].gameObject.SetActive(true);

                SkillEntry entry = reward.skillEntries[i];
                choice.crewSkills[i].Set(entry);
            }
            else
            {
                choice.crewSkills[i].gameObject.SetActive(false);
            }
        }

        choice.crewRarity.SetRarity(1, reward.rarity);

        choice.selectionBtn.image.DOFade(1.0f, .1f);
        choice.crewCanvas.DOFade(0, .01f);
        choice.crewCanvas.transform.DOScale(.02f, .01f);
    }

    /// <summary>
    /// purchaseResults at packRewardIndex has already been replaced by the chosen reward in
    /// OnSelected, so the popup flies that reward from the card to its slot. Clearing
    /// _waitingOnUser lets AnimateResults go on.
    /// </summary>
    public void ShowSelected(CrewChoice choice)
    {

        choice.selectionBtn.image.DOFade(0.0f, .02f);
        choice.crewCanvas.DOFade(0, .5f).SetEase(Ease.OutSine);

        Vector3 source = choice.crewCanvas.transform.position;
        Vector3 dest = rewardList[packRewardIndex].transform.position;

        SpecialRewardPopup.Get().ShowReward(purchaseResults[packRewardIndex], source, dest, 1.0f, null, false);
        _waitingOnUser = false;
    }

    /// <summary>
    /// Interaction is turned off before the fade starts, so clicks can't land on a canvas that is
    /// still fading.
    /// </summary>
    private void FadeOutCanvas(CanvasGroup canvas, float fadeTime = .5f)
    {
        canvas.interactable = false;
        canvas.blocksRaycasts = false;
        DOTween.To(() => canvas.alpha, x => canvas.alpha = x, 0f, fadeTime).SetEase(Ease.Linear);
    }

    private void FadeInCanvas(CanvasGroup canvas, float fadeTime = .5f)
    {
        // Alpha is reset to 0 first so the tween always starts from fully transparent.
        canvas.alpha = 0;
        canvas.interactable = true;
        canvas.blocksRaycasts = true;
        DOTween.To(() => canvas.alpha, x => canvas.alpha = x, 1f, fadeTime).SetEase(Ease.Linear);
    }

    /// <summary>
    /// index is the card position bound by SetChoiceBtn. The choice is sent to the server, and the
    /// pack entry in purchaseResults is swapped for the chosen reward so the slot later shows it.
    /// </summary>
    public void OnSelected(int index)
    {
        PackMessages.Choose(this.pack.id, index, null, null);
        // Only crew rewards give a non-null crew, and only those play a voice clip.
        var crew = pack.choices[index].instance.GetCrew();
        if (crew != null)
        {
            crew.PlayVOClip("hero");
        }
        purchaseResults[packRewardIndex] = pack.choices[index];
        for (int i = 0; i < crewChoices.Length; i++)
        {
            if (i != index)
            {
                crewChoices[i].HideUnselected();
            }
            else
            {
                ShowSelected(crewChoices[i]);
            }
        }
    }

    /// <summary>
    /// Reveals slot i after the preview has landed there, then clears _waitingOnAnim so
    /// DisplayResults moves to the next slot.
    /// </summary>
    IEnumerator AnimateResults(int i)
    {
        // Sends the preview back home at small scale, ready for the next reward.
        bigRewardItem.transform.DOScale(.1f, .01f);
        bigRewardItem.transform.DOMove(bigRewardPos, .1f);

        // Hides the amount until Set fills in the final reward.
        rewardList[i].amountObj.alpha = 0;
        rewardList[i].itemCanvas.SetVisible(true);
        UISoundMgr.PlayClip(itemSound);
        if (purchaseResults[i].type == Reward.Type.crew || purchaseResults[i].type == Reward.Type.ship)
        {
            Vector3 source = rewardList[i].transform.position;
            Vector3 dest = rewardList[i].transform.position;
            SpecialRewardPopup.Get().ShowReward(purchaseResults[i], source, dest, 1.0f, null, false);
            // Gives the popup time to play before the slot is filled.
            yield return Yielders.Seconds(2.2f);
        }
        else if (purchaseResults[i].type == Reward.Type.pack)
        {
            // A pack reward becomes a choice: the coroutine waits here each frame until a card is
            // picked.
            _waitingOnUser = true;
            DisplayChoice(i);
            while (_waitingOnUser)
            {
                yield return null;
            }

            // All card particles stop once a choice is made, including those of the chosen card.
            for (int j = 0; j < crewChoices.Length; j++)
            {
                crewChoices[j].crewParticles.Stop();
            }

            yield return Yielders.Seconds(.30f);
            pickThreeCanvas.SetVisible(false);

            yield return Yielders.Seconds(1.8f);
        }

        // For a pack this is the chosen reward, since OnSelected replaced the entry.
        rewardList[i].Set(purchaseResults[i]);

        _waitingOnAnim = false;
    }

    IEnumerator DisplayResults()
    {
        pickThreeCanvas.SetVisible(false);
        displayItem.SetVisible(true);

        bigRewardItem.itemCanvas.alpha = 0;
        bigRewardItem.transform.DOScale(.1f, .01f);

        // Preset and hide the items
        if (purchaseResults != null)
        {
            // Always walks indexes 0 to 9, so rewardList needs at least ten entries. Slots at or
            // past purchaseResults.Count are switched off.
            for (int i = 0; i < 10; i++)
            {
                rewardList[i].gameObject.SetActive(i < purchaseResults.Count);
            }

            // 1.3 seconds on first entry and 0.5 after a re-purchase.
            yield return new WaitForSeconds(_initialWait);
            for (int i = 0; i < purchaseResults.Count; i++)
            {
                rewardList[i].gameObject.SetActive(true);
                rewardList[i].imgReward.ImageCom.sprite = mysteryImg;
                // Filling the preview from the reward also gives the amount that is copied to the
                // slot below.
                bigRewardItem.Set(purchaseResults[i]);
                bigRewardItem.itemCanvas.alpha = 0f;

                bigRewardItem.transform.DOScale(.1f, .01f);
                bigRewardItem.transform.DOMove(bigRewardPos, .01f);

                rewardList[i].amount = bigRewardItem.amount;

                _waitingOnAnim = true;
                // The preview fades in and is snapped back to transparent on complete, so it
                // flashes as it flies to the slot.
                bigRewardItem.itemCanvas.DOFade(1.0f, .2f).SetEase(Ease.OutSine).OnComplete(() => { bigRewardItem.itemCanvas.alpha = 0; });

                bigRewardItem.transform.DOMove(rewardList[i].transform.position, .2f).SetEase(Ease.OutSine);
                // The lambda reads i when the tween completes. The loop does not advance until
                // AnimateResults clears _waitingOnAnim, so i still names this slot.
                bigRewardItem.transform.DOScale(1.4f, .18f).SetEase(Ease.OutSine).OnComplete(() => { StartCoroutine(AnimateResults(i)); });

                while (_waitingOnAnim)
                {
                    yield return null;
                }

                yield return Yielders.Seconds(.3f);
            }

            // The purchase buttons fade in only after every reward has been revealed.
            displayPurchaseBtn.alpha = 0;
            displayPurchaseBtn.interactable = true;
            displayPurchaseBtn.blocksRaycasts = true;
            DOTween.To(() => displayPurchaseBtn.alpha, x => displayPurchaseBtn.alpha = x, 1f, .3f).SetEase(Ease.Linear);

            // The Buy Again button needs a known cost and at least one more purchase left.
            if (purchaseCost == null || purchasesAvailable <= 1)
            {
                showRePurchaseButton = false;
            }

            fastForward.StopPulse();
            fastForward.gameObject.SetActive(false);
            topHudBar.Open(true);
            topHudBar.overlayGroup.SetVisible(true);
            summonAgainBtn.gameObject.SetActive(showRePurchaseButton);
        }
    }

    /// <summary>
    /// Opens the pick-three screen for the pack in slot i. It grows from the slot's position to the
    /// world origin, and when that ends the cards appear in the order 1, 2, 0. It needs at least
    /// three crewChoices and no more pack choices than cards.
    /// </summary>
    private void DisplayChoice(int i)
    {
        gofScript.Jackpot();
        pickThreeCanvas.transform.DOMove(rewardList[i].transform.position, .01f);
        pickThreeCanvas.transform.DOScale(.01f, .01f);

        // Stored for OnSelected, which reads the choices and pack id from it.
        pack = purchaseResults[i].instance.GetOpenPack();
        packRewardIndex = i;

        rewardList[i].imgReward.ImageCom.sprite = mysteryImg;

        // Crew rewards pass 1 as the first rarity argument, and every other type passes its own
        // rarity twice.
        switch (purchaseResults[i].type)
        {
            case Reward.Type.crew:
                rewardList[i].SetRarity(1, purchaseResults[i].rarity);
                break;
            default:
                rewardList[i].SetRarity(purchaseResults[i].rarity, purchaseResults[i].rarity);
                break;
        }

        pickThreeCanvas.alpha = 0f;
        pickThreeCanvas.interactable = true;
        pickThreeCanvas.blocksRaycasts = true;

        for (int j = 0; j < pack.choices.Length; j++)
        {
            SetCrewInfo(crewChoices[j], pack.choices[j]);
        }

        UISoundMgr.PlayClip(selectJackpotSound);

        pickThreeCanvas.DOFade(1, .4f).SetEase(Ease.OutSine);
        pickThreeCanvas.transform.DOScale(1, 0.67f).SetEase(Ease.OutSine);
        pickThreeCanvas.transform.DOMove(Vector3.zero, 0.67f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            crewChoices[1].Show(.3f);
            crewChoices[2].Show(.4f);
            crewChoices[0].Show(.5f);
            UISoundMgr.PlayClip(uiSounds[0]);
        });
    }

    /// <summary>
    /// Old listeners are removed first, so repeated display runs don't stack duplicate OnSelected
    /// calls.
    /// </summary>
    private void SetChoiceBtn(Button choiceBtn, int index)
    {
        choiceBtn.onClick.RemoveAllListeners();
        choiceBtn.onClick.AddListener(() => { OnSelected(index); });
    }

    /// <summary>
    /// Runs on entry and after each successful re-purchase. It rebinds the card buttons, hides
    /// every slot, and starts the reveal coroutine, keeping a handle so OnExit can stop it.
    /// </summary>
    private void StartPurchaseDisplay()
    {
        topHudBar.Close();
        for (int i = 0; i < crewChoices.Length; i++)
        {
            SetChoiceBtn(crewChoices[i].selectionBtn, i);
        }

        summonAgainBtn.Set("Buy Again", purchaseCost);

        //hidden by default
        for (int i = 0; i < rewardList.Count; i++)
        {
            rewardList[i].itemCanvas.SetVisible(false);
        }

        displayItem.SetVisible(true);
        displayPurchaseBtn.SetVisible(false);
        // Fast forward is offered only when there is more than one reward to step through.
        fastForward.gameObject.SetActive(purchaseResults.Count > 1);
        _displayRoutine = StartCoroutine(DisplayResults());
    }

    protected override void OnDeactivate()
    {
        fastForward.StopPulse();
        base.OnDeactivate();
    }

    protected override void OnHide()
    {
        fastForward.StopPulse();
        base.OnHide();
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        // The store front is closed while results show, and OnContinue returns to it when no
        // callback is set.
        UIMgr.Instance.ClosePanel<StoreFront>();
        gofScript.PortalOpen();
        _initialWait = 1.3f;
        StartPurchaseDisplay();
    }

    protected override void OnExit()
    {
        fastForward.StopPulse();
        base.OnExit();
        // Card listeners and image references are dropped so the UnloadUnusedAssets call below can
        // release their images.
        for (int i = 0; i < crewChoices.Length; i++)
        {
            crewChoices[i].selectionBtn.onClick.RemoveAllListeners();
            crewChoices[i].crewIcon.ImageRef = null;
            crewChoices[i].crewImage.ImageRef = null;
        }

        topHudBar.Close();
        if (_displayRoutine != null)
        {
            StopCoroutine(_displayRoutine);
            _displayRoutine = null;
        }
        gofScript.PortalReset();
        pack = null;
        purchaseResults = null;
        // Restores the default that DisplayResults may have set to false.
        showRePurchaseButton = true;
        Resources.UnloadUnusedAssets();
    }

    public void Start()
    {
        // Taken in Start, before any tween moves the preview.
        bigRewardPos = bigRewardItem.transform.position;
        continueBtn.onClick.AddListener(OnContinue);
        // The button notifies gofScript first and then runs the re-purchase flow.
        summonAgainBtn.button.onClick.AddListener(() => { gofScript.BuyAgain(); PurchaseItemAgain(); });
    }

    /// <summary>
    /// Re-buys the same thing after the player confirms the cost. stuffType picks one of three
    /// server calls, each given the same symbol and layout name. A success replaces
    /// purchaseResults, uses one of the purchases left and restarts the display with a shorter
    /// wait. A failure parses the error and shows a popup.
    /// </summary>
    private void PurchaseItemAgain()
    {
        if (inPurchase)
        {
            return;
        }
        // purchaseCost is read once, when the popup is built.
        var capturedCost = purchaseCost;
        PurchasePopupPanel.Build().Cost(capturedCost).OnCompletion(() =>
        {
            inPurchase = true;

            if (stuffType == "item_bundle")
            {
                CommerceMessages.ExecuteItemBundlePurchase(purchaseSymbol, false, parentLayoutName, (response) =>
                {
                    // The server reply is read into an EphemeralResponse, and its loot becomes the
                    // new list to reveal.
                    var result = new Rewards.EphemeralResponse();
                    response.DeserializeInto(result);

                    this.purchaseResults = result.rewards.loot;
                    purchasesAvailable -= 1;

                    this._initialWait = 0.5f;
                    StartPurchaseDisplay();
                    inPurchase = false;
                }, (error) =>
                {
                    // The raw response text is parsed as a JSON object and read into a
                    // PurchaseFailResponse to get its ecode.
                    var errorResponse = new TalreRia.PurchaseFailResponse();
                    IDictionary<string, object> jsonDict = (Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>);
                    JsonSerializable.Deserialize(errorResponse, jsonDict);

                    // ecode 300 gets the popup titled by the DilithiumShortage key, and any other
                    // code gets the generic failure popup.
                    if (errorResponse.ecode == 300)
                    {
                        // With RmtEnabled the message is a literal string that offers more
                        // currency, and confirming opens the currency store. Without it, a
                        // localized message shows and confirming does nothing more.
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
                    // Cleared after the popup so another Buy Again press can start a new request.
                    inPurchase = false;
                });
            }
            else if (stuffType == "offer")
            {
                // Same success and failure handling as the item_bundle branch, through the direct
                // offer call.
                CommerceMessages.ExecuteDirectOfferPurchase(purchaseSymbol, false, parentLayoutName, (response) =>
                {
                    var result = new Rewards.EphemeralResponse();
                    response.DeserializeInto(result);

                    this.purchaseResults = result.rewards.loot;
                    purchasesAvailable -= 1;

                    this._initialWait = 0.5f;
                    StartPurchaseDisplay();
                    inPurchase = false;
                }, (error) =>
                {
                    var errorResponse = new TalreRia.PurchaseFailResponse();
                    IDictionary<string, object> jsonDict = (Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>);
                    JsonSerializable.Deserialize(errorResponse, jsonDict);

                    if (errorResponse.ecode == 300)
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
            else if (stuffType == "game_item")
            {
                // Same handling again, through the game item call.
                CommerceMessages.ExecuteGameItemPurchase(purchaseSymbol, false, parentLayoutName, (response) =>
                {
                    var result = new Rewards.EphemeralResponse();
                    response.DeserializeInto(result);

                    this.purchaseResults = result.rewards.loot;
                    purchasesAvailable -= 1;

                    this._initialWait = 0.5f;
                    StartPurchaseDisplay();
                    inPurchase = false;
                }, (error) =>
                {
                    var errorResponse = new TalreRia.PurchaseFailResponse();
                    IDictionary<string, object> jsonDict = (Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>);
                    JsonSerializable.Deserialize(errorResponse, jsonDict);

                    if (errorResponse.ecode == 300)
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
            else
            {
                // Any other stuffType makes no server call and just shows a failure popup.
                ConfirmationPopupPanel.Build()
                   .Title("Purchase Failed")
                   .TMessage("Don't know how to repurchase that")
                   .UseBigConfirm(true)
                   .Show();
                inPurchase = false;
            }
        }).Show();
    }

    /// <summary>
    /// With a callback set, the callback is cleared before Close and invoked after it, so it runs
    /// once and a new callback set during the call is kept. With none set, the panel opens the
    /// store front on its crew layout.
    /// </summary>
    public void OnContinue()
    {
        if (onContinue != null)
        {
            var call = onContinue;
            onContinue = null;
            Close();
            call();
        }
        else
        {
            StoreFront storeFront = UIMgr.Instance.FindPanel<StoreFront>();
            storeFront.layoutName = "crew";
            UIMgr.Instance.GotoPanel(typeof(StoreFront));
            Close();
        }
    }
}
