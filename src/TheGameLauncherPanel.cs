/*
 * Runs a mini-game inside a fullscreen panel. Entering loads the game's asset bundle level
 * asynchronously, finds the game object it brings in and reports level-ups beyond the saved level
 * to the server. Exiting destroys that object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DisruptorGame;

public class TheGameLauncherPanel : UIPanel 
{
	public Button btnClose;
	public Button btnToggleCamera;

	private TheGame theGame;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

	void Start() 
	{
		btnClose.onClick.AddListener(Close);
		btnToggleCamera.onClick.AddListener(ToggleCamera);
	}

	protected override void OnEnter()
	{
		base.OnEnter();

		// A new load starts on every entry, and OnExit removes the previous instance.
		StartCoroutine(LoadTheGame());
	}

	protected override void OnExit()
	{
		if(theGame != null) {
			// Destroyed immediately, so the game object is gone before the base exit logic runs.
			DestroyImmediate(theGame.gameObject);
		}
		base.OnExit();
	}

	private IEnumerator LoadTheGame()
	{
		// load the the game asset bundle - this must be instantiated once with our ui game object so
		// it can load up properly!
		AssetBundleLoadOperation op = AssetBundleManager.instance.LoadLevelAsync("thegame", "TheGame", true);
		// Polls once per frame until the bundle level has loaded.
		while(!op.IsDone()) {
			yield return null;
		}

		theGame = FindObjectOfType<TheGame>();
		if (theGame != null) {
			theGame.OnLevelUp += delegate (int level)
			{
				// Only levels above the stored one are sent. For example, with 3 stored, reaching
				// 3 is ignored and reaching 4 is reported. Errors go to the standard error popup.
				if (level > Account.Instance.character.tng_the_game_level)
				{
					LoginMessages.CompleteTNGTheGameLevel(level, null, ErrorPanel.DoStandardError);
				}
			};
		}

		// A stored level of 0 means the game has never been launched, so level 1 is recorded. This
		// check runs even when no game object was found.
		if ( Account.Instance.character.tng_the_game_level == 0 )
		{
			LoginMessages.CompleteTNGTheGameLevel(1, null, ErrorPanel.DoStandardError);
		}
	}

	public void ToggleCamera()
	{
		if(theGame != null)
			theGame.ToggleCamera();
	}
}
