/*
 * Plays a one-shot shuttle deploy effect as a popup. On entry it shows the shuttle object, starts
 * the flash particles and plays the animation's clip. It waits for that clip's length, then stops
 * the particles and closes itself.
 */
using System.Collections;
using UnityEngine;

public class DeployShuttlePanel : UIPanel
{
	public GameObject deployShuttleGB;
	public ParticleSystem flashParticles;
	public Animation deployShuttleAnimation;


	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

	void Start ()
	{
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		StartCoroutine (DeployEvent());
	}
		
	IEnumerator DeployEvent()
	{
		deployShuttleGB.SetActive (true);
		flashParticles.Play ();
		deployShuttleAnimation.Play (deployShuttleAnimation.clip.name);
		float temp = deployShuttleAnimation.clip.length;
		// The wait equals the clip length, so the panel closes as the animation finishes.
		yield return new WaitForSeconds (temp);
		StopShuttle ();
	}

	void StopShuttle()
	{
		flashParticles.Stop ();
		Close ();
	}
}
