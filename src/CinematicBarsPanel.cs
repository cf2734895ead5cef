/*
 * Shows letterbox bars and a fast-forward button in the popup layer. Entering starts a delayed
 * letterbox on the space camera, and exiting stops the delayed letterbox and turns it off.
 * Deactivating, hiding and exiting all stop the button pulse.
 */
using UnityEngine;
using TelveVia;

public class CinematicBarsPanel : UIPanel
{
    public FastForwardButton fastForward;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

    protected override void OnDeactivate()
	{
        fastForward.StopPulse();
		base.OnDeactivate();
	}

    protected override void OnHide()
	{
        fastForward.StopPulse();
		base.OnHide();
	}

	protected override void OnExit()
    {
        fastForward.StopPulse();

        if (SpaceCamera.exists)
        {
            // Turns the letterbox off over 0.1 seconds once the delayed start is stopped.
            SpaceCamera.instance.StopCoroutine("LetterboxCameraWithDelay");
            SpaceCamera.instance.LetterboxCamera(false, 0.1f);
        }

		base.OnExit();
    }

    protected override void OnEnter()
    {
        // Fast forward is hidden while the ship is in subspace travel or warp, and shown when
        // there is no ship.
        fastForward.gameObject.SetActive(!(SpaceShip.instance != null && (SpaceShip.instance.inSubspaceTravel || SpaceShip.instance.inWarp)));

        if (SpaceCamera.exists)
        {
            SpaceCamera.instance.StopCoroutine("LetterboxCameraWithDelay");
            // The delayed letterbox runs as a coroutine on this panel, not on the camera.
            StartCoroutine( SpaceCamera.instance.LetterboxCameraWithDelay(0.1f, .8f) );
        }
    }
}
