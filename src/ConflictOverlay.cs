/*
 * An otherwise empty panel whose Layer override places it on the popup layer.
 */
using UnityEngine;

public class ConflictOverlay : UIPanel {
  public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }
}
