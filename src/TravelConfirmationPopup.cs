/*
 * Shows a travel confirmation popup and sends the navigation request when the player engages.
 * Builder collects the destination, optional title and text overrides, and a completion callback.
 * It copies them onto the single panel found through UIMgr, then calls Show. Show refuses, with a
 * separate confirmation popup that reports false, if the ship is already in warp or subspace
 * travel or the destination has no display name. Otherwise it fills the texts and the ETA label
 * and opens the panel. Engage and Cancel each close the panel and report true or false once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TravelConfirmationPopup: UIPanel
{
	public override UIMgr.LayerNames Layer 
	{
		get { return UIMgr.LayerNames.PopupInner; }
	}

	public TextMeshProUGUI txtTitle;
	public TextMeshProUGUI txtInfo;
	public Button btnCancel;
	public Button btnEngage;

	public TextMeshProUGUI txtETA;

	private NavMap.Place	_destination;

	// This overrides
	private string			_title;
	private string			_text;

	/// <summary>
	/// Set by Builder.Show. The button handlers clear it before calling it, so one opening of the
	/// panel reports at most once from the buttons.
	/// </summary>
	private Action<bool> _onComplete;

	//------------------------------------------------------------------------------------

	private void Start()
	{
		btnCancel.onClick.AddListener( OnCancelButton );
		btnEngage.onClick.AddListener( OnEngageButton );
	}

	public void Show()
	{
		// If travel is already under way, the panel is not opened at all. The caller still gets
		// false once the player confirms the notice.
		if (TelveVia.SpaceShip.instance.inWarp || TelveVia.SpaceShip.instance.inSubspaceTravel)
		{
			ConfirmationPopupPanel.Build().Title(LanguageManager.Get("AlreadyEnRoute")).Message(LanguageManager.Get("CannotSetDestination")).UseBigConfirm(true).
			OnConfirm(() => { if(_onComplete != null)_onComplete(false); }).Show();
			return;
		}
		// A destination with no display name counts as undiscovered and is refused the same way.
		// This also means the empty-name branches in the two lines below are never taken.
		if( string.IsNullOrEmpty( _destination.displayName ) )
		{
			ConfirmationPopupPanel.Build().Title(LanguageManager.Get("UnknownPlace")).Message(LanguageManager.Get("CannotTravelUndiscovered")).UseBigConfirm(true).
			OnConfirm(() => { if(_onComplete != null)_onComplete(false); }).Show();
			return;
		}

		// An override wins; otherwise the name is upper-cased, so a null _title with the name
		// "Alpha" gives "ALPHA".
		txtTitle.text = _title ?? (string.IsNullOrEmpty( _destination.displayName ) ? string.Empty : _destination.displayName.ToUpper());
		txtInfo.text = _text ?? (string.IsNullOrEmpty( _destination.displayName ) ? string.Empty : string.Format(LanguageManager.Get("WantToTravel"), _destination.displayName));

		// The ETA label is shown only when the destination lies in a different system from the
		// character's current one. A CompareTo result of 0 means the systems are the same.
		if (Account.Instance.character.location.system.CompareTo(_destination.system) == 0)
			txtETA.text = string.Empty;
		else
			txtETA.text = LanguageManager.Get("ETA");

		Open();
	}

	private void OnCancelButton()
	{
		Close();

		if( _onComplete != null )
		{
			// The callback is copied and the field cleared before the call. If the callback opens
			// the popup again, the new callback it sets is not wiped afterwards.
			Action<bool> callback = _onComplete;
			_onComplete = null;
			callback( false );
		}
	}

	private void OnEngageButton()
	{
		Close();

		// The navigation request has no success callback, and failures go to the standard error
		// panel. The completion callback below fires right after sending, not when the server
		// answers.
		MissionMessages.NavigateToPlace( _destination.symbol, null, ErrorPanel.DoStandardError );

		if( _onComplete != null )
		{
			Action<bool> callback = _onComplete;
			_onComplete = null;
			callback( true );
		}
	}

	//------------------------------------------------------------------------------------
	public static TravelConfirmationPopup.Builder Build()
	{
		return new TravelConfirmationPopup.Builder();
	}

	public class Builder
	{
		private Action<bool> _onComplete;
		private string _title;
		private string _text;
		private NavMap.Place _destination;

		public Builder()
		{

		}

		public TravelConfirmationPopup.Builder Destination(NavMap.Place destination)
		{
			_destination = destination;
			return this;
		}

		public TravelConfirmationPopup.Builder Text( string text )
		{
			_text = text;
			return this;
		}

		public TravelConfirmationPopup.Builder TText( string textKey, params object[] args )
		{
			_text = LanguageManager.Get( textKey, args );
			return this;
		}

		public TravelConfirmationPopup.Builder Title( string title )
		{
			_title = title;
			return this;
		}

		public TravelConfirmationPopup.Builder TTitle( string titleKey, params object[] args )
		{
			_title = LanguageManager.Get( titleKey, args );
			return this;
		}

		public TravelConfirmationPopup.Builder OnComplete( Action<bool> onComplete )
		{
			_onComplete = onComplete;
			return this;
		}

		public void Show()
		{
			// The existing panel is reused. All four fields are overwritten, nulls included, so
			// overrides from an earlier run do not carry over.
			TravelConfirmationPopup panel = UIMgr.Instance.FindPanel<TravelConfirmationPopup>();
			panel._destination		= _destination;
			panel._title			= _title;
			panel._text				= _text;
			panel._onComplete 		= _onComplete;
			panel.Show();
		}
	}
}
