/*
 * Shows one tutorial message, either as a character dialog or as a tooltip placed on screen. Build
 * finds the panel through the UI manager and wraps it in a Builder. Chained calls only record
 * options; Show writes them onto the panel and opens it. In dialog mode the background blocker is
 * active, and the continue button or a background click closes the panel and then runs the stored
 * callback. Voice-over set with PlayVO starts on enter and stops on exit.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTooltipPanel : UIPanel
{
	public class Builder
	{
		private bool _isDialog;

		private ImageRef _image;

		private Action _onContinue;

		private string _vo_bundle = null;

		private string _music_bundle = null;

		private string _tooltipMsg = string.Empty;

		private string _tooltipInstruction = string.Empty;

		private Vector2 _tooltipPosition = Vector3.zero;

		private string _characterName = string.Empty;

		private readonly TutorialTooltipPanel _panel;

		public Builder(TutorialTooltipPanel panel)
		{
			_panel = panel;
		}

		public Builder UseDialog()
		{
			_isDialog = true;
			return this;
		}

		public Builder PlayVO(string bundle)
		{
			_vo_bundle = bundle;
			return this;
		}

		public Builder PlayMusic(string bundle)
		{
			_music_bundle = bundle;
			return this;
		}

		public Builder Message(string message)
		{
			// Null becomes empty, so the text fields never receive null.
			_tooltipMsg = (message ?? string.Empty);
			return this;
		}

		public Builder Instruction(string instruction)
		{
			_tooltipInstruction = (instruction ?? string.Empty);
			return this;
		}

		public Builder Position(Vector2 position)
		{
			_tooltipPosition = position;
			return this;
		}

		public Builder CharacterName(string characterName)
		{
			_characterName = characterName;
			return this;
		}

		public Builder CharacterPortrait(ImageRef characterPortrait)
		{
			_image = characterPortrait;
			return this;
		}

		public Builder OnContinue(Action onContinue)
		{
			_onContinue = onContinue;
			return this;
		}

		public void Show()
		{
			_panel.characterGroup.SetVisible(_isDialog);
			// Exactly one of the two groups is visible, chosen by the dialog flag.
			_panel.tooltipGroup.SetVisible(!_isDialog);
			_panel.backgroundBlocker.SetActive(_isDialog);
			_panel.vo_bundle = _vo_bundle;
			_panel.music_bundle = _music_bundle;
			if (_isDialog)
			{
				_panel.BlockWorld = true;
				_panel.characterNameTxt.text = _characterName;
				_panel.characterTxt.text = _tooltipMsg;
				_panel.characterImage.ImageRef = _image;
				_panel._onContinue = _onContinue;
			}
			else
			{
				_panel.BlockWorld = false;
				// The position is a normalized pivot and anchor in the parent. For example, (1,0)
				// pins the tooltip's bottom-right to the parent's bottom-right.
				_panel.tooltipRect.pivot = _tooltipPosition;
				_panel.tooltipRect.anchorMax = (_panel.tooltipRect.anchorMin = _tooltipPosition);
				// Padding pushes the tooltip inward from the edge it is pinned to. For (1,0) the
				// multiplier is (-1,1), so padding (20,30) gives (-20,30). A middle coordinate
				// such as 0.5 gives no offset on that axis.
				_panel.tooltipRect.anchoredPosition = Vector2.Scale(_panel.padding, GetPaddingMultiplier(_tooltipPosition));
				_panel.tooltipTxt.text = _tooltipMsg;
				// The instruction line is hidden when empty; Instruction turns null into empty.
				_panel.tooltipIntructionTxt.gameObject.SetActive(!string.IsNullOrEmpty(_tooltipInstruction));
				_panel.tooltipIntructionTxt.text = _tooltipInstruction;
			}
			_panel.Open();
		}

		private Vector2 GetPaddingMultiplier(Vector2 pos)
		{
			float x = 1f;
			if (pos.x >= 1f)
			{
				x = -1f;
			}
			else if (pos.x > 0f)
			{
				x = 0f;
			}
			float y = 1f;
			if (pos.y >= 1f)
			{
				y = -1f;
			}
			else if (pos.y > 0f)
			{
				y = 0f;
			}
			return new Vector2(x, y);
		}
	}

	public CanvasGroup tooltipGroup;

	public RectTransform tooltipRect;

	public TextMeshProUGUI tooltipTxt;

	public TextMeshProUGUI tooltipIntructionTxt;

	public CanvasGroup characterGroup;

	public Button characterContinueBtn;

	public TextMeshProUGUI characterTxt;

	public TextMeshProUGUI characterNameTxt;

	public WebSprite characterImage;

	public GameObject backgroundBlocker;

	public Button backgroundButton;

	private Action _onContinue;

	public Vector2 padding = new Vector2(0f, 0f);

	public string vo_bundle
	{
		get;
		set;
	}

	public string music_bundle
	{
		get;
		set;
	}

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.TutorialTooltip;

	private void Start()
	{
		if (characterContinueBtn != null)
		{
			characterContinueBtn.onClick.AddListener(OnContinue);
		}
		if (backgroundButton != null && characterContinueBtn != null)
		{
			backgroundButton.onClick.AddListener(delegate
			{
				// Background clicks count as continue only while the blocker is active. They go
				// through the continue button, so both paths share OnContinue.
				if (backgroundBlocker.activeInHierarchy)
				{
					characterContinueBtn.onClick.Invoke();
				}
			});
		}
	}

	private void OnContinue()
	{
		// Closing first means a callback that shows this panel again is not undone by the close.
		Close();
		if (_onContinue != null)
		{
			_onContinue();
		}
	}

	protected override void OnEnter()
	{
		if (!string.IsNullOrEmpty(vo_bundle))
		{
			UISoundMgr.PlayExclusive(vo_bundle, UISoundMgr.ExclusiveChannel.VoiceOver);
		}
	}

	protected override void OnExit()
	{
		if (!string.IsNullOrEmpty(vo_bundle))
		{
			UISoundMgr.StopExclusive(UISoundMgr.ExclusiveChannel.VoiceOver);
		}
		// Clears the portrait so the next dialog does not show it before its own is set.
		characterImage.ImageRef = null;
	}

	public static Builder Build()
	{
		// The panel is not created here; whatever FindPanel returns is wrapped.
		TutorialTooltipPanel panel = UIMgr.Instance.FindPanel<TutorialTooltipPanel>();
		return new Builder(panel);
	}
}
