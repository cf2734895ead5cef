/*
 * Tracks every registered UIPanel and gives each of the fifteen layers at most one exclusive panel
 * slot, indexed by layer number. GotoPanel and CloseLayer change those slots and then call
 * SetTopLayerActive. That method scans from the top layer down to recompute which panels are
 * active and shown, using each layer's LayerMask, and whether the screen is covered. Escape
 * handling, world blocking and closing the top layer all read the same slots from the top down.
 * Locking the UI deactivates every panel until it is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIMgr {

	public enum LayerNames {
		HudHideable		= 0,
		GalaxyMap		= 1,
		Hud				= 2,
		HudPanel		= 3,
		Panel			= 4,
		SubPanel		= 5,
		Fullscreen		= 6,
		Store			= 7,
		Popup			= 8,
		PopupInner		= 9,
		TutorialMask	= 10,
		TutorialTooltip = 11,
		TutorialReset	= 12,
		Confirmations	= 13,
		Error			= 14,
		kNumLayers		= 15
	}

	private static UIMgr instance;

	/// <summary>
	/// Equals the enum's count entry, so arrays sized by it hold one element per real layer, 0 to
	/// 14.
	/// </summary>
	public static int kNumLayers = (int)LayerNames.kNumLayers;

	private List<UIPanel> allPanels = new List<UIPanel>();

	public LayerMask[] masks = new LayerMask[kNumLayers];

	private bool mUILocked;

	public event Action<bool> OnUILockedChanged;

	/// <summary>
	/// Holds one exclusive panel per layer at index (int)Layer. Panels with ExclusiveToLayer false
	/// are never stored here, so they take no part in masks, escape handling or world blocking.
	/// </summary>
	private UIPanel[] activePanels = new UIPanel[kNumLayers];

	public delegate void CoveredChangedHandler(bool newValue);
	public event CoveredChangedHandler OnCoveredChanged;

	public UIMgr() {
		CreateMasks();
	}

	/// <summary>
	/// Created on first access; the constructor builds the masks.
	/// </summary>
	public static UIMgr Instance {
		get {
			if( instance == null ) {
				instance = new UIMgr();
			}
			return instance;
		}
	}

	/// <summary>
	/// Is the UI potentially covering the full screen in such a way that there's no need to draw the scene behind?
	/// </summary>
	/// <value><c>true</c> if this instance is covering world; otherwise, <c>false</c>.</value>
	public bool isCoveringWorld {
		get;
		private set;
	}

	#region register/unregister

	public void Register( UIPanel s ) {
		allPanels.Add( s );
	}

	public void Unregister( UIPanel s ) {
		allPanels.Remove( s );
		// The slot is cleared only if it holds this panel, so later top-down scans can't reach a
		// destroyed panel.
		if( activePanels[(int)s.Layer] == s ) {
			activePanels[(int)s.Layer] = null;
			SetTopLayerActive();
		}
	}

	public T FindPanel<T>() where T:UIPanel {
		return FindPanel( typeof(T) ) as T;
	}

	public UIPanel FindPanel( Type t ) {
		for( int i = 0; i < allPanels.Count; i++ ) {
			// Matches the exact runtime type, not subclasses, and returns the first registered
			// match.
			if( allPanels[i].GetType() == t ) {
				return allPanels[i];
			}
		}
		return null;
	}

	public UIPanel FindPanelByName( string typeName ) {
		for( int i = 0; i < allPanels.Count; i++ ) {
			if( allPanels[i].GetType().Name == typeName ) {
				return allPanels[i];
			}
		}
		return null;
	}

	#endregion

	public bool IsUILocked {
		get { return mUILocked; }
		set {
			if( mUILocked != value ) {
				mUILocked = value;
				// Recomputing before raising the event means panels are already deactivated or
				// reactivated when listeners hear the change.
				SetTopLayerActive();
				if( OnUILockedChanged != null ) {
					OnUILockedChanged( value );
				}
			}
		}
	}

	/// <summary>
	/// Same as setting IsUILocked to true but without raising OnUILockedChanged; unlocking still
	/// goes through the setter.
	/// </summary>
	public void LockUIQuiet() {
		if (!mUILocked) {
			mUILocked = true;
			SetTopLayerActive();
		}
	}

	public void OnEscapeKeyPressed() {
		if( IsUILocked ) {
			return;
		}

		// Only the panel on the highest occupied layer receives escape.
		for( int i = kNumLayers - 1; i >= 0; i-- ) {
			if( activePanels[i] != null ) {
				activePanels[i].OnEscapePressed();
				return;
			}
		}
	}

	public class LayerMask {

		/// <summary>
		/// Bit i set hides the panel on layer i. Masks accumulate downward during the scan, so 1
		/// &lt;&lt; 2 in the mask of any layer at or above Hud hides the Hud panel.
		/// </summary>
		public int hideFlags;
		public bool disableLowerLayers;

		public LayerMask(int hides, bool disableLower) {
			hideFlags = hides;
			disableLowerLayers = disableLower;
		}

	}

	private void CreateMasks() {

		// Entries are matched to layers by array position, so this list must keep exactly
		// kNumLayers entries in LayerNames order.
		masks = new LayerMask[] {
			// HudHideable
			new LayerMask( 0, false),

			// GalaxyMap
			new LayerMask( 0, false),

			// HUD
			new LayerMask( 0, false),

			// HUDPANEL
			new LayerMask( 0, false),

			// PANEL
			new LayerMask( 0xb, false),

			// SUBPANEL
			new LayerMask( 0, false),

			// FULL SCREEN (eg QuestLogPanel)
			new LayerMask( 0x1f, true),

			// STORE
			new LayerMask( 0x5f, true),

			// POPUP
			new LayerMask( 0x4, true),

			// POPUP INNER
			new LayerMask( 0, false),
			new LayerMask( 0, false),
			new LayerMask( 0, false),
			new LayerMask( 0, false),
			new LayerMask( 0, false),
			new LayerMask( 0x4, true),

		};

	}

	private void SetTopLayerActive() {

		bool foundTop = false;
		int disableBelow = -1;

		// When locked, every exclusive panel is inactive from the start, and disableBelow lies
		// past the last layer, so every entered non-exclusive panel goes inactive too.
		if( IsUILocked ) {
			disableBelow = kNumLayers;
			foundTop=true;
		}

		bool foundCoversScreen = false;

		int hideMask = 0;
		for( int i = kNumLayers - 1; i >= 0; i-- ) {
			UIPanel s = activePanels[i];
			if( s != null ) {
				// The panel is active unless a higher panel disabled lower layers; the panel whose
				// mask disables lower layers stays active itself because foundTop is updated after
				// this line.
				s.Active = !foundTop;
				hideMask |= masks[i].hideFlags;
				// The accumulated mask includes this layer's own mask and those of occupied layers
				// above. Example: if a panel on layer 7 has a mask with bit 4 set, the layer 4
				// panel found later in the scan is not shown.
				s.Shown = ( hideMask & ( 1 << i ) ) == 0;
				if( s.CoversScreen && s.Shown ) {
					foundCoversScreen = true;
				}
				if( !foundTop ) {
					foundTop = masks[i].disableLowerLayers;
				}
				// Records the highest layer at which lower layers became disabled; non-exclusive
				// panels below it go inactive.
				if( foundTop && i > disableBelow ) {
					disableBelow = i;
				}
			}
		}

		// ALL: deactivate panels on the non-topmost window
		for( int i = 0; i < allPanels.Count; i++ ) {
			// Example: unlocked, with exclusive panels on layers 4 and 8 and layer 8's mask
			// disabling lower layers. disableBelow becomes 8, so an entered non-exclusive panel on
			// layer 9 stays active and one on layer 3 goes inactive. Non-exclusive panels that
			// were not entered are left unchanged.
			UIPanel s = allPanels[i];
			if( !s.ExclusiveToLayer && s.Entered ) {
				s.Active = (int)s.Layer >= disableBelow;
			}
		}
			
		// Only covering panels in the exclusive slots count, and the event fires only when the
		// value changes.
		if( isCoveringWorld != foundCoversScreen ) {
			isCoveringWorld = foundCoversScreen;
			// check if null anyway just in case a listener removes themselves after triggering
			if( OnCoveredChanged != null ) {
				OnCoveredChanged( isCoveringWorld );
			}
		}
	}

	public bool IsWorldBlocked() {
		// While the UI is locked, the world is reported as not blocked.
		if( IsUILocked ) {
			return false;
		}
		for( int i = kNumLayers - 1; i >= 0; i-- ) {
			if( activePanels[i] != null && activePanels[i].BlockWorld ) {
				return true;
			}
		}
		return false;
	}

	public UIPanel GotoPanel( Type type ) {

		var panel = FindPanel( type );
		if( panel == null ) {
			return null;
		}

		// An exclusive panel replaces the slot's holder, and the old holder is un-entered first;
		// going to the current holder again only re-enters it and recomputes.
		if ( panel.ExclusiveToLayer ) {
			int layer = (int)panel.Layer;
			if( activePanels[layer] == panel ) {
				panel.Entered = true;
				SetTopLayerActive();
				return panel;
			}

			if( activePanels[layer] != null ) {
				activePanels[layer].Entered = false;
			}

			activePanels[layer] = panel;
			panel.Entered = true;

			SetTopLayerActive();
			return panel;
		}
		else {
			// Non-exclusive panels are only marked entered; they get no slot.
			panel.Entered = true;
			SetTopLayerActive();
			return panel;
		}
	}

	#region active ui panel checkers

	// is this panel the highest shown panel?
	public bool IsPanelHighestShown( UIPanel panel ) {

		UIPanel highest = null;
		for( int i = 0; i < allPanels.Count; i++ ) {
			var p = allPanels[i];
			if( p.Shown ) {
				// The comparison is strictly greater, so among shown panels on the same layer the
				// first registered wins; the method returns false when nothing is shown.
				if( highest == null || (int)p.Layer > (int)highest.Layer ) {
					highest = p;
				}
			}
		}
		if( highest == null ) {
			return false;
		}

		return panel == highest;
	}

	#endregion

	#region show/hide

	public void TogglePanel( Type type ) {

		var panel = FindPanel( type );
		if( panel == null ) {
			return;
		}

		// The toggle is decided by Entered, so an entered panel that is hidden or inactive still
		// gets closed.
		if( panel.Entered ) {
			panel.Close();
		}
		else {
			panel.Open();
		}
	}

	/// <summary>
	/// Close a panel
	/// </summary>
	public void ClosePanel<T>() where T:UIPanel {
		var p = FindPanel<T>();
		if( p != null ) {
			p.Close();
		}
	}

	/// <summary>
	/// Close the panel on a specific layer
	/// </summary>
	public void CloseLayer( LayerNames layer ) {
		int i = (int)layer;
		// The slot is cleared before Entered is set false, and the recompute runs even if the
		// layer was already empty.
		if( activePanels[i] != null ) {
			var panel = activePanels[i];
			activePanels[i] = null;
			panel.Entered = false;
		}
		SetTopLayerActive();
	}

	public void CloseTopLayer() {
		for( int i = kNumLayers - 1; i >= 0; i-- ) {
			var panel = activePanels[i];
			// Skips only the Hud layer; the panel's own Close decides how it is removed.
			if( panel != null && i != (int)LayerNames.Hud ) {
				panel.Close();
				return;
			}
		}
	}

	#endregion

	#region util

	public CanvasGroup GetRootCanvasGroup() {
		// Uses the same root that UIPanel.Awake parents orphan panels to, creating it here if it
		// is missing.
		var uigo = GameObject.Find( "/UIRoot" );
		if( uigo == null ) {
			uigo = new GameObject( "UIRoot" );
		}
		return uigo.FindOrCreate<CanvasGroup>();
	}

	#endregion

}
