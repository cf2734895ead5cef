/*
 * Base for every screen. On Awake it sets its canvas sorting order to its layer number, registers
 * with UIMgr and parents itself under the shared UIRoot; two frames later it deactivates its
 * children if it has not been entered. Open and Close go through UIMgr so layer slots and activity
 * stay consistent, and escape either clicks EscapeButton or asks whether to quit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public abstract class UIPanel : UIReactionRoot {

	public abstract UIMgr.LayerNames Layer {
		get;
	}

	[Tooltip("If true, this layer blocks clicks on objects in the world (even in areas where the UI isn't!)")]
	public bool BlockWorld = true;

	[Tooltip("When false, this panel will not replace other panels on the layer")]
	public bool ExclusiveToLayer = true;

	[Tooltip("Does this cover the majority of the screen? If so, games can potentially optimize battery use by not rendering the scene behind it")]
	public bool CoversScreen = true;

	[Tooltip("Camera for display of UIParticle Layer")]
	public Camera ParticleCamera;

	public Button EscapeButton;

	public UIPanel GotoPanel( Type t ) {
		return UIMgr.Instance.GotoPanel( t );
	}

	/// <summary>
	/// UIMgr calls this only for the topmost exclusive panel. Without an EscapeButton it shows a
	/// quit confirmation, and Application.Quit does nothing in the editor.
	/// </summary>
	public virtual void OnEscapePressed() {
        if ( EscapeButton != null ) {
			EscapeButton.onClick.Invoke();
		}
        else
        {
            ConfirmationPopupPanel
                            .Build()
                            .UseBigConfirm(true)
                            .Title("Disrupt the Timelines?")
                            .Message("Are you sure you wish to quit the game?")
                            .OnConfirm(new Action(() => {
                                Application.Quit();
                            }))
                            .Show();
        }
	}

	public void Close() {
		// For an entered exclusive panel, CloseLayer clears this layer's slot, which holds this
		// panel because GotoPanel un-enters any previous holder.
		if( ExclusiveToLayer && Entered ) {
			UIMgr.Instance.CloseLayer( Layer );
		}
		else {
			// may already be closed, but this ensures it's fully hidden
			Entered = false;
		}
	}

	public void Open() {
		UIMgr.Instance.GotoPanel( GetType() );
	}

	public override void Awake() {
		base.Awake();

		// The sorting order equals the layer number, so higher layers draw on top; the canvas's
		// enabled state is saved and restored around the change.
		if( mCanvas != null ) {
			bool b = mCanvas.enabled;
			mCanvas.enabled = false;
			mCanvas.sortingOrder = (int)Layer;
			mCanvas.enabled = b;
		}

		UIMgr.Instance.Register( this );

		if( transform.parent == null ) {
			var uigo = GameObject.Find("/UIRoot");
			if( uigo == null ) {
				uigo = new GameObject( "UIRoot" );
			}
			transform.SetParent( uigo.transform );
		}

		StartCoroutine( InitState() );
	}

	public bool isInitialized {
		get; private set;
	}

	private IEnumerator InitState() {
		// need an extra cycle, because the interactions are assigned after Awake()
		yield return Yielders.EndOfFrame;
		yield return Yielders.EndOfFrame;

		// A panel entered during the wait keeps its children active.
		if( !Entered ) {
			for( int i = 0; i < transform.childCount; i++ ) {
				transform.GetChild( i ).gameObject.SetActive( false );
			}
		}

		isInitialized = true;
	}

	protected override void OnDestroy() {
		// Pairs with Register in Awake, so UIMgr does not keep a destroyed panel.
		UIMgr.Instance.Unregister(this);
		base.OnDestroy();
	}
}
