/*
 * A shared confirmation popup, set up through a fluent Builder. Build finds the panel through
 * UIMgr, and the chained calls store title, message, callbacks, button layout and rewards in the
 * builder. Show copies them onto the panel and opens it. Either button closes the panel first and
 * then runs its stored callback, if any. Because the panel is shared, each Show overwrites the
 * texts and callbacks left by the previous one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;

public class ConfirmationPopupPanel : UIPanel
{
    /// <summary>
    /// One button layout; Show turns on either the normal or the big variant through obj.
    /// </summary>
    [Serializable]
    public class PopupConfirm
    {
        public Button confirmBtn;
        public Button cancelBtn;
        public TextMeshProUGUI confirmBtnTxt;
        public TextMeshProUGUI cancelBtnTxt;
        public GameObject obj;
    }

    public TextMeshProUGUI titleTxt;
    public TextMeshProUGUI messageTxt;
    
    public PopupConfirm normalConfirm;
    public PopupConfirm bigConfirm;

    public RewardScrollView rewardsScroller;

    private Action _onConfirm;
    private Action _onCancel;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Confirmations; } }

    /// <summary>
    /// Listeners are added once, and both layouts go to the same handlers, which read whatever
    /// callbacks the latest Show stored.
    /// </summary>
    private void Start()
    {
        bigConfirm.cancelBtn.onClick.AddListener(OnCancelClick);
        normalConfirm.cancelBtn.onClick.AddListener(OnCancelClick);
        bigConfirm.confirmBtn.onClick.AddListener(OnConfirmClick);
        normalConfirm.confirmBtn.onClick.AddListener(OnConfirmClick);
    }

    private void OnConfirmClick()
    {
        // Closing before the callback means a callback that shows this popup again is not closed
        // right after.
        Close();

        if (_onConfirm != null)
        {
            _onConfirm();
        }
    }

    private void OnCancelClick()
    {
        Close();

        if (_onCancel != null)
        {
            _onCancel();
        }
    }

    public static Builder Build()
    {
        var panel = UIMgr.Instance.FindPanel<ConfirmationPopupPanel>();
        return new Builder(panel);
    }

    public class Builder
    {
        /// <summary>
        /// Title defaults to empty. Message has no default, so Show writes null if neither Message
        /// nor TMessage was called.
        /// </summary>
        private string _title = string.Empty;
        private string _message;
        private Action _onConfirm;
        private Action _onCancel;
        private bool _useBigConfirm;
        private bool _hideConfirm;

        /// <summary>
        /// Button labels are looked up when the builder is created; ConfirmText and CancelText
        /// replace them.
        /// </summary>
        private string _confirmStr = LanguageManager.Get("Confirm");
        private string _cancelStr = LanguageManager.Get("Cancel");

        private List<Reward> _rewards;
        private bool _treatRewardsAsPreview;

        private readonly ConfirmationPopupPanel _panel;

        public Builder(ConfirmationPopupPanel panel)
        {
            _panel = panel;
        }

        public Builder Message(string message)
        {
            _message = message;
            return this;
        }

        /// <summary>
        /// The TMessage and TTitle variants take a localization key and format arguments instead of
        /// final text. Each call replaces any earlier message or title.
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

        public Builder Title(string title)
        {
            _title = title;
            return this;
        }

        public Builder TTitle(string titleKey)
        {
            _title = LanguageManager.Get(titleKey);
            return this;
        }

        public Builder TTitle(string titleKey, params object[] args)
        {
            _title = LanguageManager.Get(titleKey, args);
            return this;
        }

        public Builder OnConfirm(Action onConfirm)
        {
            _onConfirm = onConfirm;
            return this;
        }

        public Builder OnCancel(Action onCancel)
        {
            _onCancel = onCancel;
            return this;
        }

        public Builder UseBigConfirm(bool useBigConfirm = true)
        {
            _useBigConfirm = useBigConfirm;
            return this;
        }

        /// <summary>
        /// Takes effect only in the big layout, where Show hides the confirm button.
        /// </summary>
        public Builder HideConfirmHacky(bool hideConfirm)
        {
            _hideConfirm = hideConfirm;
            return this;
        }

        public Builder ConfirmText(string confirmStr)
        {
            _confirmStr = confirmStr;
            return this;
        }

        public Builder CancelText(string cancelText)
        {
            _cancelStr = cancelText;
            return this;
        }

        /// <summary>
        /// asPreview is passed on to the reward scroller. Without a Rewards call the scroller is
        /// hidden.
        /// </summary>
        public Builder Rewards(List<Reward> rewards, bool asPreview = false)
        {
            _rewards = rewards;
            _treatRewardsAsPreview = asPreview;
            return this;
        }

        public void Show()
        {
            _panel.messageTxt.text = _message;
            _panel.titleTxt.text = _title;
            _panel._onConfirm = _onConfirm;
            _panel._onCancel = _onCancel;
            // Exactly one layout is shown. The big layout's cancel button is toggled as well, and
            // the cancel label is set only for the normal layout.
            _panel.bigConfirm.obj.SetActive(_useBigConfirm);
            _panel.normalConfirm.obj.SetActive(!_useBigConfirm);
            _panel.bigConfirm.cancelBtn.gameObject.SetActive(_useBigConfirm);

            if (_useBigConfirm)
            {
                _panel.bigConfirm.confirmBtnTxt.text = _confirmStr;
                _panel.bigConfirm.confirmBtn.gameObject.SetActive(!_hideConfirm);
            }
            else
            {
                _panel.normalConfirm.confirmBtnTxt.text = _confirmStr;
                _panel.normalConfirm.cancelBtnTxt.text = _cancelStr;
            }

            if (_rewards != null)
            {
                _panel.rewardsScroller.gameObject.SetActive(true);
                // The rewards are passed as an array built from the list.
                _panel.rewardsScroller.Set(_rewards.ToArray(), false, _treatRewardsAsPreview);
            }
            else
            {
                _panel.rewardsScroller.gameObject.SetActive(false);
            }

            _panel.Open();
        }
    }
}
