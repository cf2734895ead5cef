/*
 * Base of every screen and sub-screen. Entered opens or closes it: entering activates the object
 * and its children, calls OnEnter, starts the UIReactions below it and raises OnEntered; leaving
 * calls OnExit, raises OnExited and deactivates the children. UIMgr sets Shown (hidden by a panel
 * above, which turns the canvas off: OnShow/OnHide) and Active (false while a higher panel takes
 * input: OnDeactivate). Each setter acts only when the value changes.
 */
using System;
using UnityEngine;

public class UIReactionRoot : MonoBehaviour {

	protected Canvas mCanvas;

	private bool _entered;
	private bool _shown = true;
	private bool _active = true;

	public event Action OnEntered;
	public event Action OnExited;

	public bool Entered {
		get { return _entered; }
		set {
			if (_entered == value) {
				return;
			}
			_entered = value;
			if (value) {
				gameObject.SetActive(true);
				SetChildrenActive(true);
				OnEnter();
				foreach (var reaction in GetComponentsInChildren<UIReaction>()) {
					reaction.React();
				}
				if (OnEntered != null) {
					OnEntered();
				}
			}
			else {
				OnExit();
				if (OnExited != null) {
					OnExited();
				}
				SetChildrenActive(false);
			}
		}
	}

	public bool Shown {
		get { return _shown; }
		set {
			if (_shown == value) {
				return;
			}
			_shown = value;
			if (mCanvas != null) {
				mCanvas.enabled = value;
			}
			if (value) {
				OnShow();
			}
			else {
				OnHide();
			}
		}
	}

	public bool Active {
		get { return _active; }
		set {
			if (_active == value) {
				return;
			}
			_active = value;
			var group = GetComponent<CanvasGroup>();
			if (group != null) {
				group.interactable = value;
				group.blocksRaycasts = value;
			}
			if (!value) {
				OnDeactivate();
			}
		}
	}

	public virtual void Awake() {
		mCanvas = GetComponent<Canvas>();
	}

	protected virtual void OnDestroy() {
		OnEntered = null;
		OnExited = null;
	}

	protected virtual void OnEnter() {
	}

	protected virtual void OnExit() {
	}

	protected virtual void OnShow() {
	}

	protected virtual void OnHide() {
	}

	protected virtual void OnDeactivate() {
	}

	private void SetChildrenActive(bool active) {
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(active);
		}
	}
}
