/*
 * Builds one DOTween sequence, created on first use and paused, that pulses any mix of scale,
 * Image or RawImage colour, and a material float or colour, then loops forever. Every enabled
 * effect is inserted at time zero so they all run together, and a pause follows each cycle.
 * StartPulse restarts the sequence. StopPulse either pauses at once or sets a flag that the
 * per-cycle callback uses to pause at the end of the current cycle. StopImmediate, or destruction,
 * kills the sequence. Settings are read only when the sequence is built.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script handles the pulsing effect on our buttons. You can different pulses for each property.
/// </summary>
public class UIPulse : MonoBehaviour {

	[Serializable]
	public class ScaleSettings {
		public bool active;
		public Vector3 min = Vector3.one;
		public Vector3 max = Vector3.one;
	}

	[Serializable]
	public class ImageSettings {
		public bool active;
		public Image target;
		public RawImage rawTarget;
		public Color min = Color.white;
		public Color max = Color.white;
	}

	[Serializable]
	public class MaterialFloatSettings {
		public bool active;
		public string name;
		public Vector2 minMax;
	}

	[Serializable]
	public class MaterialColorSettings {
		public bool active;
		public string name;
		public Color min = Color.white;
		public Color max = Color.white;
	}

	public ScaleSettings scale;
	public ImageSettings image;
	public MaterialFloatSettings materialFloat;
	public MaterialColorSettings materialColor;
	public bool beginOnStart;

	public float speed = 1;
	public float delayBetweenPulses;
	public Ease easeIn = Ease.InCubic;
	public Ease easeOut = Ease.OutCubic;
	public bool ignoreTimeScale;
	public LoopType loopType;

	private Sequence _masterSequence;
	private bool needsKill;

	private void Start() {
		if(beginOnStart)
			StartPulse();
	}

	private void OnDestroy()
	{
		StopImmediate();
	}

	public Sequence MasterSequence {
		get {
			if( _masterSequence == null ) {
				BuildSequence();
			}
			return _masterSequence;
		}
	}

	public void BuildSequence() {

		// Each effect spends half of speed going to max and half coming back, so speed is the
		// length of one pulse in seconds: speed 1 gives 0.5 s up and 0.5 s down.
		float interval = speed * .5f;

		if( _masterSequence != null ) {
			// Kill(false) leaves targets at their current values instead of jumping them to the
			// end.
			_masterSequence.Kill( false );
			_masterSequence = null;
		}

		_masterSequence = DOTween.Sequence();
		_masterSequence.SetUpdate( ignoreTimeScale );


		if(scale.active == true)
		{
			Sequence seqChild = DOTween.Sequence();

			// Scales from the current scale to max, then to min.
			seqChild.Append(transform.DOScale(scale.max, interval).SetEase(easeIn));
			seqChild.Append(transform.DOScale(scale.min, interval).SetEase(easeOut));

			// INSERT the sequence so it starts with the master sequence
			_masterSequence.Insert(0,seqChild);
		}

		if(image.active == true)
		{
			if(image.target != null)
			{
				Sequence seqChild = DOTween.Sequence();

				// Image and RawImage share one min and max, and either or both can be pulsed.
				seqChild.Append(image.target.DOColor(image.max, interval).SetEase(easeIn));
				seqChild.Append(image.target.DOColor(image.min, interval).SetEase(easeOut));

				// INSERT the sequence so it starts with the master sequence
				_masterSequence.Insert(0,seqChild);
			}

			if(image.rawTarget != null)
			{
				Sequence seqChild = DOTween.Sequence();

				seqChild.Append(image.rawTarget.DOColor(image.max, interval).SetEase(easeIn));
				seqChild.Append(image.rawTarget.DOColor(image.min, interval).SetEase(easeOut));

				// INSERT the sequence so it starts with the master sequence
				_masterSequence.Insert(0,seqChild);
			}
		}

		if(materialFloat.active == true)
		{
			Sequence seqChild = DOTween.Sequence();

			// Needs a Renderer on this object; Renderer.material gives this renderer its own
			// material copy.
			Material mat = GetComponent<Renderer>().material;

			// minMax.y is the peak value and minMax.x the resting value.
			seqChild.Append(mat.DOFloat(materialFloat.minMax.y, materialFloat.name, interval).SetEase(easeIn));
			seqChild.Append(mat.DOFloat(materialFloat.minMax.x, materialFloat.name, interval).SetEase(easeOut));

			// INSERT the sequence so it starts with the master sequence
			_masterSequence.Insert(0,seqChild);
		}


		if(materialColor.active == true)
		{
			Sequence seqChild = DOTween.Sequence();
			seqChild.SetUpdate( ignoreTimeScale );

			Material mat = GetComponent<Renderer>().material;

			seqChild.Append(mat.DOColor(materialColor.max, materialColor.name, interval).SetEase(easeIn));
			seqChild.Append(mat.DOColor(materialColor.min, materialColor.name, interval).SetEase(easeOut));

			// INSERT the sequence so it starts with the master sequence
			_masterSequence.Insert(0,seqChild);
		}


		// *******************
		// YOU MUST hold off the loop til the end so that it loops the entire pulse instead of each effect. Thus the extra interval.

		_masterSequence.AppendInterval(delayBetweenPulses);

		// APPLY the loops to the whole sequence
		_masterSequence.SetLoops(-1, loopType);
		// Runs after each loop. A pending StopPulse(true) pauses here, so the pulse ends on a
		// whole cycle; the flag is cleared either way.
		_masterSequence.OnStepComplete( delegate() {
			if( needsKill ) {
				_masterSequence.Pause();
			}
			needsKill = false;
		} );
		// The sequence is built paused so nothing plays until StartPulse.
		_masterSequence.Pause();
	}

	/// <summary>
	/// Play this pulse
	/// </summary>
	public void StartPulse() {
		// Cancels a pending end-of-cycle stop; a sequence that is already playing carries on
		// rather than restarting.
		needsKill = false;
		if( !MasterSequence.IsPlaying() ) {
			MasterSequence.Restart( false );
		}
	}


	/// <summary>
	/// Stop this pulse
	/// </summary>
	public void StopPulse( bool waitUntilComplete = true ) {
		if( waitUntilComplete ) {
			needsKill = true;
		}
		else {
			// Pauses mid-cycle, leaving properties at their current values.
			MasterSequence.Pause();
		}
	}

	/// <summary>
	/// Stop this pulse
	/// </summary>
	public void StopImmediate() {
		if( _masterSequence != null ) {
			_masterSequence.Kill( false );
			_masterSequence = null;
		}
	}

	/// <summary>
	/// is the pulse playing?
	/// </summary>
	public bool IsPlaying() {
		bool b = false;
		// Returns false when the sequence was never built or has been killed.
		if( _masterSequence != null ) {
			b = _masterSequence.IsPlaying();
		}
		return b;
	}
}
