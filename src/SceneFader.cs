/*
 * Covers the view with a single full-screen Image on an overlay canvas and fades it by tweening
 * the alpha of the object's CanvasGroup, while the Image colour sets the fade colour. Awake builds
 * the fader and leaves the canvas off. FadeIn and FadeOut start FadeCoroutine, which switches the
 * canvas on, tweens with DOTween, then sets the final on or off state and calls an optional
 * callback. While paused, requests go into a shared queue that SetPaused resolves on unpause.
 * DrawColor and StopDrawing show or hide a fixed colour with no tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

/// <summary> 
/// A simple Fade Screen script, used for fading the screen from a color or to a color.
/// It draws a full screen Image on an overlay canvas of this gameobject.
/// To fade from a color, call <b>FadeIn(fadeTime, color)</b>; to fade to a color, call <b>FadeOut(fadeTime, color)</b>.
/// </summary>
[RequireComponent(typeof(CanvasScaler))]
[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(CanvasGroup))]
public class SceneFader : SingletonMonoBehaviour<SceneFader, CreateOnRequest> 
{
	private Canvas SceneFaderCanvas;
	private CanvasGroup sfCanvasGroup;
	private Image sfImage;
	/// <summary>
	/// Null means not paused; any list, even an empty one, makes FadeIn and FadeOut queue their
	/// requests here instead of starting them.
	/// </summary>
	private List<DelayedFade> fadeQueue = null;

	public override void Awake()
	{
        base.Awake();

		CreateFader();

		//we do not want to have the fader on unless there is something to fade
		SceneFaderCanvas.enabled = false;
	}
	
	public void CreateFader()
	{		// use the canvas on this object so that it fully covers the game's view.
		var drawQuadObject = gameObject;
		drawQuadObject.name = "SceneFader";

		SceneFaderCanvas = drawQuadObject.gameObject.GetComponent(typeof( Canvas )) as Canvas; //borrow the unity canvas already on the drawQuadObject
		SceneFaderCanvas.renderMode = RenderMode.ScreenSpaceOverlay; // puts the canvas over everything in the UI
		// Among overlay canvases a higher sorting order draws later, so 100 keeps the fader above
		// UI canvases with lower orders.
		SceneFaderCanvas.sortingOrder = 100;

		sfCanvasGroup = drawQuadObject.GetComponent<CanvasGroup>();
		// Fades are driven by this group alpha, not by the Image colour's alpha. Not blocking
		// raycasts lets input reach the UI beneath.
		sfCanvasGroup.alpha = 0.0f;
		sfCanvasGroup.interactable = false;
		sfCanvasGroup.blocksRaycasts = false;

		// Add an Image component to the canvas to represent the screen
		sfImage = drawQuadObject.AddComponent<Image>();
		sfImage.color = Color.black; // set the screen to be drawn with this color as the default
	}

        public override void OnDestroy()
        {
	}

	/// <summary>
	/// The start alpha is applied at once, then tweened to targetIntensity. After fadeTime
	/// (WaitForSeconds follows Time.timeScale) the canvas stays on only if stayEnabled is true, and
	/// then a runs. FadeIn passes 1 to 0 and FadeOut passes 0 to 1.
	/// </summary>
	public IEnumerator FadeCoroutine( float fadeTime, Color color, float startIntensity, float targetIntensity, bool stayEnabled = false, Ease ease = Ease.InOutCubic, Action a = null )
	{
		if ( SceneFaderCanvas == null || sfCanvasGroup == null || sfImage == null )
		{
			Debug.LogError( "SpaceCamera does not have Scene Fader components" );
			yield break;
		}
		instance.sfImage.color = color;
		instance.SceneFaderCanvas.enabled = true;
		instance.sfCanvasGroup.alpha = startIntensity;
		
		DOTween.To(()=>instance.sfCanvasGroup.alpha, x=> instance.sfCanvasGroup.alpha = x, targetIntensity, fadeTime).SetEase(ease);
		
		yield return new WaitForSeconds ( fadeTime );
		instance.SceneFaderCanvas.enabled = stayEnabled;
		if( a != null ) 
		{
			a();
		}
	}


	/// <summary>
	/// Fades from the color to clear...
	/// </summary>
	/// <param name="fadeTime">Fade time.</param>
	/// <param name="color">Color.</param>
	public static void FadeIn( float fadeTime, Color color, Ease ease = Ease.InOutCubic, Action a = null  )
	{
		if( instance.fadeQueue != null )
		{
			instance.fadeQueue.Add( new DelayedFade( fadeTime, color, 1.0f, 0.0f, false, ease, a ) );
		} 
		else
		{
			instance.StartCoroutine( instance.FadeCoroutine( fadeTime, color, 1.0f, 0.0f, false, ease, a ) );
		}
	}

	/// <summary>
	/// Fades the screen out...
	/// </summary>
	/// <param name="fadeTime">Fade time.</param>
	/// <param name="color">Color.</param>
	public static void FadeOut( float fadeTime, Color color, Ease ease = Ease.InOutCubic, Action a = null  )
	{
		if( instance.fadeQueue != null )
		{
			instance.fadeQueue.Add( new DelayedFade( fadeTime, color, 0.0f, 1.0f, true, ease, a ) );
		} 
		else
		{
			instance.StartCoroutine( instance.FadeCoroutine( fadeTime, color, 0.0f, 1.0f, true, ease, a ) );
		}
	}

	/// <summary>
	/// Stores the arguments of a fade requested while paused. Run plays it later, and Skip only
	/// invokes its callback.
	/// </summary>
	private class DelayedFade
	{
		private float _fadeTime; 
		private UnityEngine.Color _color; 
		private float _startIntensity; 
		private float _targetIntensity; 
		private bool _stayEnabled;
		private Ease _ease;
		private Action _action;
		public DelayedFade( float fadeTime, Color color, float startIntensity, float targetIntensity, bool stayEnabled, Ease ease, Action action )
		{
			_fadeTime = fadeTime;
			_color = color;
			_startIntensity = startIntensity;
			_targetIntensity = targetIntensity; 
			_stayEnabled = stayEnabled;
			_ease = ease;
			_action = action;
		}

		public void Skip()
		{
			if( _action != null )
			{
				_action();
			}
		}
		public void Run()
		{
			instance.StartCoroutine( instance.FadeCoroutine( _fadeTime, _color, _startIntensity, _targetIntensity, _stayEnabled, _ease, _action ) );
		}
	}

	/// <summary>
	/// Repeated pauses keep the existing queue. Unpausing plays only the last queued fade and
	/// immediately calls the callbacks of the earlier ones in order, so queued FadeOut(a) then
	/// FadeIn(b) calls a and then fades in with b.
	/// </summary>
	public static void SetPaused( bool paused )
	{
		if( paused && instance.fadeQueue == null ) 
			instance.fadeQueue = new List<DelayedFade>();

		else if( !paused  && instance.fadeQueue != null )
		{
			// Count is reread on each pass and the queue stays set while callbacks run. A fade
			// requested from a skipped callback is therefore appended and becomes the one that
			// plays.
			for( var i = 0; i < instance.fadeQueue.Count; ++i )
			{
				if( i == instance.fadeQueue.Count - 1 ) 
					instance.fadeQueue[i].Run();
				
				else instance.fadeQueue[i].Skip();
			}
			instance.fadeQueue = null; 
		}
	}

	/// <summary>
	/// Called by another script, requires a color and an alpha,
	/// and will display whatever color you want the screen to look like.
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="alpha">Alpha.</param>
	public static void DrawColor( Color color, float alpha = 1.0f)
	{
		if( instance.SceneFaderCanvas == null )
		{
			Debug.LogError("SceneFaderCanvas is null");
		}else{
			instance.sfImage.color = color;
			instance.sfCanvasGroup.alpha = alpha;
			instance.SceneFaderCanvas.enabled = true;
		}
	}

	public static void StopDrawing()
	{
		instance.SceneFaderCanvas.enabled = false;
	}

}
