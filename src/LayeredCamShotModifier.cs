/*
 * Base for components that change CamData. On enable, a modifier registers itself with a
 * LayeredCamShot or LayeredCamMgr on the same GameObject, and it unregisters on disable.
 * Subclasses supply Modify and GetPriority; lower priorities run first.
 */
using UnityEngine;

public abstract class LayeredCamShotModifier : MonoBehaviour
{
    public virtual void OnEnable()
    {
        // Only components on this GameObject are found.
        LayeredCamShot shot = this.GetComponent<LayeredCamShot>();
        LayeredCamMgr mgr = this.GetComponent<LayeredCamMgr>();

        if(shot != null)
        {
            shot.AddModifier(this);
        }

        if(mgr != null)
        {
            mgr.AddModifier(this);
        }
    }

    public virtual void OnDisable()
    {
        LayeredCamShot shot = this.GetComponent<LayeredCamShot>();
        LayeredCamMgr mgr = this.GetComponent<LayeredCamMgr>();

        if(shot != null)
        {
            shot.RemoveModifier(this);
        }

        if (mgr != null)
        {
            mgr.RemoveModifier(this);
        }
    }
    public abstract void Modify(ref LayeredCamMgr.CamData data);
	public abstract int GetPriority();

}
