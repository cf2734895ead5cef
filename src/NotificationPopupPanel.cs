/*
 * Shows queued notifications one at a time in a popup. Each one fades in over one second, holds
 * for three seconds and fades out over one second, and then the next queued item appears or the
 * panel closes. Callers fill in a Builder, and Show adds the item to the queue and opens the
 * panel. OnEnter then starts the first item, and a click runs that item's callback and moves
 * straight to the next one.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class NotificationPopupPanel : UIPanel {
	public TextMeshProUGUI titleTxt;
	public WebSprite icon;
	public Button button;
	public CanvasGroup canvas;

	Action _onClick;
	Sequence _tween;

	public override UIMgr.LayerNames Layer {
		get {
			return UIMgr.LayerNames.PopupInner;
		}
	}

	/// <summary>
	/// These are the items waiting to be shown. OpenNextNotification takes from the front, so items
	/// appear in the order Show queued them.
	/// </summary>
	readonly List<NotificationInfo> _queue = new List<NotificationInfo>();

	private void Start() {
		button.onClick.AddListener(OnClick);
	}

	protected override void OnEnter() {
		base.OnEnter();
		OpenNextNotification();
	}

	protected override void OnExit() {
		base.OnExit();
		CancelTween();
		_onClick = null;
		titleTxt.text = null;
		icon.ImageRef = null;
	}

	/// <summary>
	/// Both a finished fade sequence and a click end here. The tween reference is cleared before
	/// checking whether another item is waiting.
	/// </summary>
	void OnTweenComplete() {
		_tween = null;
		if(_queue.Count == 0) {
			Close();
		} else {
			OpenNextNotification();
		}
	}

	void OpenNextNotification() {
		var info = _queue[0];
		_queue.RemoveAt(0);

		_onClick = info.onClick;
		titleTxt.text = info.title;
		icon.ImageRef = info.icon;

		// Alpha is reset so each item starts invisible. A full cycle is 1 + 3 + 1 = 5 seconds
		// before the appended callback runs OnTweenComplete.
		canvas.alpha = 0f;
		_tween = DOTween
			.Sequence();
		_tween.Append(canvas.DOFade(1f, 1f).SetEase(Ease.InSine));
		_tween.AppendInterval(3f);
		_tween.Append(canvas.DOFade(0f, 1f).SetEase(Ease.OutSine));
		_tween.AppendCallback(OnTweenComplete);
	}

	void CancelTween() {
		if(_tween != null) {
			_tween.Kill();
			_tween = null;
		}
	}

	void OnClick() {
		// Killing the sequence first keeps its appended callback from also calling
		// OnTweenComplete, which would move through the queue twice for one item.
		CancelTween();
		if(_onClick != null) {
			_onClick();
		}
		OnTweenComplete();
	}

	public static Builder Build() {
		// The panel is null when it is not loaded. Show checks for that and logs an error instead
		// of queueing.
		var panel = UIMgr.Instance.FindPanel<NotificationPopupPanel>();
		return new Builder(panel);
	}

	void EnqueueInternal(NotificationInfo info) {
		_queue.Add(info);
		Open();
	}

	class NotificationInfo {
		public Action onClick;
		public ImageRef icon;
		public string title;
	}

	public class Builder {
		readonly NotificationPopupPanel _panel;
		readonly NotificationInfo _info = new NotificationInfo();

		public Builder(NotificationPopupPanel panel) {
			_panel = panel;
		}

		public Builder Title(string title) {
			_info.title = title;
			return this;
		}

		public Builder OnClick(Action onClick) {
			_info.onClick = onClick;
			return this;
		}

		public Builder Icon(ImageRef icon) {
			_info.icon = icon;
			return this;
		}

		public void Show() {
			if(_panel == null) {
				Debug.LogError("trying to show notification popup when it is not loaded");
				return;
			}
			_panel.EnqueueInternal(_info);
		}
	}
}
