/*
 * Panel on the hideable HUD layer that opens itself at Start.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class HUDHideable : UIPanel
{
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.HudHideable; } }
	
	void Start()
	{
		Open();
	}
}
