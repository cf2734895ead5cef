/*
 * Spins a set of transforms by accumulating per-axis Euler rates, in degrees per second, into one
 * shared angle each frame. StartSpin and StopSpin use DOTween to ease the rates up from zero or
 * down to zero.
 */
using UnityEngine;
using DG.Tweening;

public class Spinner : MonoBehaviour 
{
	public Transform[] stuffToSpin;
	public float Xrate;
	public float Yrate;
	public float Zrate;
	public bool spinOnStart = true;

	private bool _isSpinning; 
	private Vector3 _rot = Vector3.zero;

	public void StartSpin(Vector3 targetRate, float time)
	{
		DOTween.Kill(this);
		Xrate = 0;
		Yrate = 0;
		Zrate = 0;
		_isSpinning = true;
		
		// InSine eases in, so the spin starts slowly and speeds up to targetRate.
		DOTween.To(()=> Xrate, x=> Xrate = x, targetRate.x, time).SetEase(Ease.InSine);
		DOTween.To(()=> Yrate, y=> Yrate = y, targetRate.y, time).SetEase(Ease.InSine);
		DOTween.To(()=> Zrate, z=> Zrate = z, targetRate.z, time).SetEase(Ease.InSine);
	}

	public void StopSpin(float time)
	{
		DOTween.To(()=> Xrate, x=> Xrate = x, 0f, time).SetEase(Ease.OutSine).SetTarget(this);
		DOTween.To(()=> Yrate, y=> Yrate = y, 0f, time).SetEase(Ease.OutSine).SetTarget(this);
		// All three tweens have the same duration, so clearing _isSpinning when the Z tween
		// completes stops all axes together.
		DOTween.To(()=> Zrate, z=> Zrate = z, 0f, time).SetEase(Ease.OutSine).SetTarget(this).OnComplete( () => {
			Xrate = 0;
			Yrate = 0;
			Zrate = 0;
			_isSpinning = false;
			});
	}

	void Start()
	{
		_isSpinning = spinOnStart;
	}
	
	void Update ()
	{
		if( _isSpinning )
		{
			// _rot is never reset, so a new spin continues from the last angle.
			_rot.x += Time.smoothDeltaTime * Xrate;
			_rot.y += Time.smoothDeltaTime * Yrate;
			_rot.z += Time.smoothDeltaTime * Zrate;
			
			for( int i=0 ; i<stuffToSpin.Length; ++i )
			{
				if( stuffToSpin[i] != null )
					stuffToSpin[i].localRotation = Quaternion.Euler(_rot);
			}
		}
	}
}
