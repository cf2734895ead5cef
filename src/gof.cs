/*
 * Drives a portal effect. PortalReset, which Start also calls, turns the camera off, poses the
 * default animation at its start, zeroes _PortalIntensity and stops particles. PortalOpen reverses
 * this, tweening the intensity to 1 over 1.3 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class gof : MonoBehaviour
{
	public Camera gofCam;
	public Animation anim;
	public Material sceneMat;
	public ParticleSystem part;
	public ParticleSystem jackpot, buyAgain;

	void Start()
	{
		PortalReset();
		UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration vac = gofCam.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
		LensDirtiness ld = gofCam.GetComponent<LensDirtiness>();
		vac.enabled = false;
		ld.enabled = false;
	}

	public void PortalOpen()
	{
		gofCam.enabled = true;
		anim.Play();
		sceneMat.DOFloat(1.0f, "_PortalIntensity", 1.3f);
		part.Play();
	}

	public void Jackpot()
	{
		jackpot.Play();
	}

	public void BuyAgain()
	{
		buyAgain.Play();
	}

	public void PortalReset()
	{
		gofCam.enabled = false;
		anim.Stop();
		// Play, Sample, then Stop poses the object at the default clip's first frame without it
		// running.
		anim.Play();
		anim.Sample();
		anim.Stop();
		part.Stop();
		jackpot.Stop();
		sceneMat.SetFloat("_PortalIntensity", 0.0f);
	}
}
