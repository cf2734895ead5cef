using System;
using System.Linq;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// The dialogue popup of missions: a speaker's portrait, name and line, the rewards at stake and
/// one response button that closes it and runs the context's onConfirm. The line's voice over
/// plays while it is open.
/// </summary>
public class MissionResponsePanel : UIPanel
{
    public class ConfirmContext
    {
        public ImageRef speakerImage;
        public string speakerName;
        public string text;
        public string confirmText;
        public Reward[] rewards;
        public Action onConfirm;
        public string voiceOverBundle;
    }

    public WebSprite speakerImage;
    public TextMeshProUGUI speakerNameTxt;
    public TextMeshProUGUI messageTxt;
    public Button confirmBtn;
    public TextMeshProUGUI confirmBtnTxt;
    public RewardScrollView rewardsScroller;

    private ConfirmContext _context;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

    private void Start()
    {
        confirmBtn.onClick.AddListener(OnConfirmClick);
    }

    private void OnConfirmClick()
    {
        var onConfirm = _context.onConfirm;
        Close();
        if (onConfirm != null)
        {
            onConfirm();
        }
    }

    protected override void OnEnter()
    {
        if (!string.IsNullOrEmpty(_context.voiceOverBundle))
        {
            UISoundMgr.PlayExclusive(_context.voiceOverBundle, UISoundMgr.ExclusiveChannel.VoiceOver);
        }
    }

    protected override void OnExit()
    {
        if (!string.IsNullOrEmpty(_context.voiceOverBundle))
        {
            UISoundMgr.StopExclusive(UISoundMgr.ExclusiveChannel.VoiceOver);
        }
        speakerImage.ImageRef = null;
    }

    public static void ShowConfirm(ConfirmContext context)
    {
        var panel = UIMgr.Instance.FindPanel<MissionResponsePanel>();
        // A popup already open is closed first so its voice over stops and OnEnter plays the new one
        panel.Close();
        panel._context = context;
        panel.speakerImage.ImageRef = context.speakerImage;
        panel.speakerNameTxt.text = context.speakerName;
        panel.messageTxt.text = context.text;
        panel.confirmBtnTxt.text = context.confirmText ?? LanguageManager.Get("Engage");
        panel.rewardsScroller.gameObject.SetActive(context.rewards != null && context.rewards.Length > 0);
        if (context.rewards != null && context.rewards.Length > 0)
        {
            panel.rewardsScroller.Set(context.rewards, false, true);
        }
        panel.Open();
    }

    /// <summary>
    /// Shows the narrative quest's current screen, answered by its first response.
    /// </summary>
    public static void ShowNarrative(Quest.NarrativeQuest quest)
    {
        var screen = quest.GetQuestScreenById(quest.GetCurrentQuestScreenId());
        var response = screen.responses.Count > 0 ? screen.responses[0] : null;
        ShowConfirm(new ConfirmContext {
            speakerImage = screen.speaker_image,
            speakerName = screen.speaker_name,
            text = screen.text,
            confirmText = response != null ? response.paraphrase : null,
            rewards = response != null && response.rewards != null ? response.rewards.ToArray() : null,
            voiceOverBundle = screen.voice_over_bundle,
            onConfirm = quest.Continue
        });
    }
}
