/*
 * Runs one purchase popup that lets the player confirm a payment or exchange one currency for
 * another. When they can't pay, it sends them to the store, the VIP screen or daily missions.
 * Callers go through Build and the nested Builder. Its Show either runs the completion callback at
 * once when nothing needs asking, or copies its settings into the panel's public fields and opens
 * it. OnEnter reads those fields to pick one mode, and each mode sets the text and replaces
 * _onConfirm. The confirm button is wired once to OnConfirmClick, which runs whatever _onConfirm
 * currently holds, so modes and follow-up steps change behaviour just by reassigning it.
 */
using System;
using System.Text;
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchasePopupPanel : UIPanel
{
    // ReSharper disable InconsistentNaming
    public TextMeshProUGUI titleTxt;
    public TextMeshProUGUI timerTxt;
    public TextMeshProUGUI initialTxt;
    public GameObject contentObj;
    public CanvasGroup contentGroup;
    public TextMeshProUGUI obtainCountTxt;
    public WebSprite targetCurrencyImg;
    public BuyButton confirmBtn;
    public Button cancelBtn;
    // ReSharper restore InconsistentNaming

    public Currency exchangeCurrency = Currency.Invalid;
    public Cost originalCost;
    /// <summary>
    /// The default completion only logs, so a caller that never sets OnCompletion gets a log line
    /// rather than a null delegate call.
    /// </summary>
    public System.Action onCompletion = () => { NullOnCompletion(); };
    public bool vipLimitHit = false;
    public TextMeshProUGUI exchangeLimitTxt;

    /// <summary>
    /// Handler for the confirm button. OnEnter resets it to Close each time, so a handler from an
    /// earlier showing is never reused.
    /// </summary>
    private System.Action _onConfirm;
    /// <summary>
    /// Reused buffer for composed messages, cleared by setting Length to 0 before each use.
    /// </summary>
    private readonly StringBuilder _stringBuilder = new StringBuilder();

    /// <summary>
    /// A null or empty value hides the timer label; any other text shows it.
    /// </summary>
    public string TimerText
    {
        set
        {
            if(string.IsNullOrEmpty(value))
            {
                timerTxt.gameObject.SetActive(false);
            }
            else
            {
                timerTxt.gameObject.SetActive(true);
                timerTxt.text = value;
            }
        }
    }
    
    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.PopupInner; }
    }

    /// <summary>
    /// Listeners are added once for the panel's life. The behaviour for each mode lives in
    /// _onConfirm, not in these listeners.
    /// </summary>
    private void Start()
    {
        cancelBtn.onClick.AddListener(OnCancelClick);
        confirmBtn.button.onClick.AddListener(OnConfirmClick);
    }
    
    /// <summary>
    /// Shortcut for a direct exchange of the given currency with an optional message. When currency
    /// is not Invalid, Show skips its early return and always opens the panel.
    /// </summary>
    public static void OpenExchange(Currency currency, string extraMessage = "")
    {
        Build()
            .Exchange(currency)
            .Message(extraMessage)
            .Show();
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        
        _onConfirm = new System.Action(Close);

        // Order matters. A VIP limit outranks an exchange request. A non-empty message, copied in
        // by Show, means a confirmation step that still checks funds on confirm. An empty message
        // falls to the shortfall path.
        if (vipLimitHit)
        {
            ShowVipLimitMessage(LanguageManager.Get("VipLimitTitle"), initialTxt.text);
        }
        else if (exchangeCurrency != Currency.Invalid)
        {
            HandleDirectExchange();
        }
        else if (initialTxt.text != string.Empty)
        {
            HandleConfirmation();
        }
        else
        {
            HandleInsufficientFunds();
        }
    }

    private void OnConfirmClick()
    {
        if(_onConfirm != null)
            _onConfirm();
    }

    private void OnCancelClick()
    {
        Close();
    }

    private void ToggleContent(bool isShown = true)
    {
        contentGroup.gameObject.SetActive(isShown);
    }

    private void GotoVIPBenefits()
    {
        Close();
        UIMgr.Instance.GotoPanel(typeof(VipPanel));
    }

    private void HandleDirectExchange()
    {
        Account account = Account.Instance;
        CurrencyExchange.Prediction prediction;
        // Asks for the rate of a single exchange. The prediction carries the source cost, the
        // target amount and the daily limit state.
        account.ExchangeRate(exchangeCurrency, 1, out prediction);

        if (prediction.OverLimit)
        {
            ShowExchangeLimitMessage(prediction);
        }
        else
        {
            ToggleContent();
            titleTxt.text = LanguageManager.Get("PurchaseConfirm");
            DisplayExchange(prediction);
            // On confirm, pays only if the source cost can be covered; otherwise the popup
            // switches to the store message instead of closing.
            _onConfirm = delegate
            {
                if (account.CanPay(prediction.source))
                {
                    // Runs one exchange with no callback and closes right away, without waiting
                    // for the result.
                    account.ExecuteExchange(prediction.source.Currency, prediction.target.Currency, 1, null);
                    Close();
                }
                else
                {
                    DisplayStoreMessage(prediction.source);   
                }
            };
        }
    }

    
    /// <summary>
    /// Wraps the caller's message with the price; for example, a cost of 50 becomes "50" followed
    /// by the currency's localized name as the second format argument. Funds are checked again on
    /// confirm, and if they have fallen short, the shortfall path runs instead of Close and
    /// onCompletion.
    /// </summary>
    private void HandleConfirmation()
    {
        ToggleContent(false);
        string formatTemplate = LanguageManager.Get("PremiumPurchaseConfirm");
        string costAmountString = string.Format("{0} {1}", originalCost.Amount, originalCost.CurrencyLocalizedName);
        initialTxt.text = string.Format(formatTemplate, initialTxt.text, costAmountString);
        _onConfirm = delegate
        {
            if (Account.Instance.CanPay(originalCost))
            {
                Close();
                onCompletion();
            }
            else
            {
                HandleInsufficientFunds();
            }
        };
    }

    /// <summary>
    /// The shortfall is the cost minus the held amount; for example, a cost of 500 with 320 held
    /// shows 180. content decides whether the content group stays visible.
    /// </summary>
    private void DisplayInsufficientFunds(Cost cost, bool content)
    {
        ToggleContent(content);
        int capped = cost.Amount - Account.Instance.GetCurrency(cost.Currency);
        titleTxt.text = LanguageManager.Get("InsufficientCurrencyTitle", cost.CurrencyLocalizedShortName);
        initialTxt.text = LanguageManager.Get("InsufficientCurrencyMessage", capped, cost.CurrencyLocalizedName);
    }

    /// <summary>
    /// Builds the body from the current message, then a blank line if that message is non-empty,
    /// then the exchange prompt. The limit line shows exchangesToday against exchangeLimit only
    /// when the prediction has a limit. The confirm button shows the source cost to be spent.
    /// </summary>
    private void DisplayExchange(CurrencyExchange.Prediction prediction)
    {
        _stringBuilder.Length = 0;
        _stringBuilder.Append(initialTxt.text);
        if (_stringBuilder.Length > 0)
            _stringBuilder.Append("\n\n");

        if (prediction.HasLimit)
        {
            exchangeLimitTxt.gameObject.SetActive(true);
            exchangeLimitTxt.text = LanguageManager.Get("CurrencyExchangesToday", prediction.exchangesToday,
                prediction.exchangeLimit);
        }
        else
        {
            exchangeLimitTxt.gameObject.SetActive(false);
        }

        _stringBuilder.Append(LanguageManager.Get("CurrencyExchangePrompt"));
        initialTxt.text = _stringBuilder.ToString();

        Cost target = prediction.target;
        Cost source = prediction.source;

        obtainCountTxt.text = "x" + target.Amount;
        targetCurrencyImg.ImageRef = target.CurrencyIconRef;
        confirmBtn.Set(LanguageManager.Get("purchPopupforTxt"), source);
    }

    /// <summary>
    /// These two are toggled against each other: DisplayStoreMessage swaps the confirm view for the
    /// store offer, and Show switches them back.
    /// </summary>
    public GameObject offerObj;
    public GameObject confirmObj;

    /// <summary>
    /// Layout and grid settings used to show a store bundle when real-money purchase is enabled.
    /// </summary>
    public LayoutInsert storeLayout;
    public Vector2 gridSize;
    public int gutterSize;

    /// <summary>
    /// With real-money purchase enabled, the content and confirm areas give way to a store layout.
    /// It holds the first bundle the commerce config finds adequate for the amount, named with a
    /// "standalone_" prefix. Otherwise confirm becomes a two-step: the first click shows a shortage
    /// message and an Okay button, and the second closes the popup.
    /// </summary>
    private void DisplayStoreMessage(Cost cost)
    {
        DisplayInsufficientFunds(cost, false);
        if (Account.Instance.RmtEnabled())
        {
            contentObj.SetActive(false);
            offerObj.SetActive(true);
            confirmObj.SetActive(false);

            var bundle = ConfigFromServer.Instance.platform.commerce.FirstAdequateBundle(cost.Amount);
            storeLayout.Set("standalone_"+bundle.symbol, gridSize, gutterSize, null, null);
            storeLayout.Open();
            
        }
        else
        {
            confirmBtn.Set(LanguageManager.Get("GetMoreCurrency"), null);
            _onConfirm = () => {
                ToggleContent(false);
                initialTxt.text = LanguageManager.Get("DilithiumShortageBetaMessage");
                confirmBtn.Set(LanguageManager.Get("Okay"), null);
                _onConfirm = new System.Action(Close);
            };
        }
    }
    
    private void ShowExchangeLimitMessage(CurrencyExchange.Prediction prediction)
    {
        // Builds the title and message from the target currency, then reuses the VIP prompt so
        // confirm leads to the VIP panel.
        Cost cost = prediction.target;

        string title = LanguageManager.Get("CurrencyExchangeAtLimitTitle", cost.CurrencyLocalizedShortName);
        string message = LanguageManager.Get("CurrencyExchangeAtLimitMessage",
            cost.CurrencyLocalizedName, prediction.exchangeLimit);

        ShowVipLimitMessage(title, message);
    }

    /// <summary>
    /// Appends the VIP prompt after a blank line, hides the content group and sends confirm to the
    /// VIP benefits panel.
    /// </summary>
    private void ShowVipLimitMessage(string title, string message)
    {
        _stringBuilder.Length = 0;
        _stringBuilder.Append(message);
        _stringBuilder.Append("\n\n");
        _stringBuilder.Append(LanguageManager.Get("VipLimitPrompt"));

        ToggleContent(false);
        titleTxt.text = title;
        initialTxt.text = _stringBuilder.ToString();
        confirmBtn.Set(LanguageManager.Get("GoToVip"), null);
        _onConfirm = GotoVIPBenefits;
    }
    
    /// <summary>
    /// When the cost can be reached by exchanging, shows the shortfall plus an exchange offer,
    /// unless the exchange would pass the daily limit, in which case the VIP message is shown.
    /// Confirm runs exchangesNeeded exchanges and closes only inside the exchange callback. Without
    /// an exchange route, earnable premium currency points to daily missions and purchasable
    /// premium currency to the store.
    /// </summary>
    private void HandleInsufficientFunds()
    {
        CurrencyExchange.Prediction prediction;
        Account account = Account.Instance;

        if (Account.Instance.CanExchange(originalCost, out prediction))
        {
            if (prediction.OverLimit)
            {
                ShowExchangeLimitMessage(prediction);
                return;
            }

            DisplayInsufficientFunds(originalCost, true);
            DisplayExchange(prediction);
            _onConfirm = delegate
            {
                if (account.CanPay(prediction.source))
                {
                    account.ExecuteExchange(prediction.source.Currency, prediction.target.Currency, prediction.exchangesNeeded, delegate { Close(); });
                }
                else
                {
                    DisplayStoreMessage(prediction.source);   
                }
            };
        }
        else
        {
            switch (originalCost.Currency)
            {
                case Currency.PremiumEarnable:
                    ToggleContent(false);
                    initialTxt.text = LanguageManager.Get("CurrencyShortageBegin", originalCost.CurrencyLocalizedName) +
                                      "\n\n" + LanguageManager.Get("MeritAcquisition");
                    confirmBtn.Set(LanguageManager.Get("GoToDailyMissions"), null);
                    _onConfirm = GotoDailyMissions;
                    break;
                case Currency.PremiumPurchasable:
                    DisplayStoreMessage(originalCost);
                    break;
            }
        }
    }

    /// <summary>
    /// Closes first, then opens the daily activity panel found through UIMgr.
    /// </summary>
    private void GotoDailyMissions()
    {
        Close();
        DailyActivityPanel dap = UIMgr.Instance.FindPanel<DailyActivityPanel>();
        dap.Open();
    }

    public static void NullOnCompletion()
    {
        Debug.Log("OnCompletion not set!");
    }

    /// <summary>
    /// Every builder targets the PurchasePopupPanel that UIMgr finds, so each Show overwrites the
    /// settings left by the previous one.
    /// </summary>
    public static PurchasePopupPanel.Builder Build()
    {
        PurchasePopupPanel purchasePopup = UIMgr.Instance.FindPanel<PurchasePopupPanel>();
        return new Builder(purchasePopup);
    }
    
    /// <summary>
    /// Collects settings through chained calls; the panel is not touched until Show.
    /// </summary>
    public class Builder
    {
        private Cost _cost;
        private string _message = string.Empty;
        private bool _vipLimitHit;
        private string _limitMessage = string.Empty;
        private System.Action _onCompletion = () => { NullOnCompletion(); };
        private Currency _exchangeCurrency = Currency.Invalid;
        private readonly PurchasePopupPanel _panel;

        public Builder(PurchasePopupPanel panel)
        {
            _panel = panel;
        }
        
        public Builder Cost(Cost cost)
        {
            _cost = cost;
            return this;
        }

        public Builder OnCompletion(System.Action onCompletion)
        {
            _onCompletion = onCompletion;
            return this;
        }
        
        public Builder Message(string message)
        {
            _message = message;
            return this;
        }

        public Builder LimitMessage(string limitMessage)
        {
            _limitMessage = limitMessage;
            return this;
        }

        /// <summary>
        /// Each TMessage overload looks up a localized string, formats it with the given arguments
        /// and replaces any earlier message.
        /// </summary>
        public Builder TMessage(string messageKey)
        {
            _message = LanguageManager.Get(messageKey);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1)
        {
            _message = LanguageManager.Get(messageKey, arg1);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1, object arg2)
        {
            _message = LanguageManager.Get(messageKey, arg1, arg2);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1, object arg2, object arg3)
        {
            _message = LanguageManager.Get(messageKey, arg1, arg2, arg3);
            return this;
        }

        public Builder TMessage(string messageKey, params object[] args)
        {
            _message = LanguageManager.Get(messageKey, args);
            return this;
        }
        
        public Builder Exchange(Currency currency)
        {
            _exchangeCurrency = currency;
            return this;
        }

        public Builder VipLimitHit()
        {
            _vipLimitHit = true;
            return this;
        }

        public void Show()
        {
            // Without an exchange or VIP limit, the popup is skipped and the completion runs at
            // once when there is no cost, or when the cost is affordable and no message was given,
            // since && binds before ||. Example: an affordable cost with a message still opens for
            // confirmation.
            if (_exchangeCurrency == Currency.Invalid && !_vipLimitHit)
            {
                if (_cost == null || Account.Instance.CanPay(_cost) && _message == string.Empty)
                {
                    _onCompletion();
                    return;
                }
            }

            // Hidden on every show, so TimerText must be set after Show for a timer to appear.
            _panel.timerTxt.gameObject.SetActive(false);

            _panel.initialTxt.text = _message;

            if (_limitMessage == string.Empty)
            {
                _panel.exchangeLimitTxt.gameObject.SetActive(false);
            }
            else
            {
                _panel.exchangeLimitTxt.gameObject.SetActive(true);
                _panel.exchangeLimitTxt.text = _limitMessage;
            }

            // OnEnter reads these fields to pick its mode.
            _panel.originalCost = _cost;
            _panel.onCompletion = _onCompletion;

            _panel.exchangeCurrency = _exchangeCurrency;
            _panel.vipLimitHit = _vipLimitHit;
            _panel.cancelBtn.gameObject.SetActive(true);
            
            // Restores the confirm view that DisplayStoreMessage may have swapped for the store
            // offer during an earlier showing.
            _panel.contentObj.SetActive(true);
            _panel.offerObj.SetActive(false);
            _panel.confirmObj.SetActive(true);
            _panel.confirmBtn.Set(LanguageManager.Get("Okay"), null);

            _panel.Open();
        }
    }
}
