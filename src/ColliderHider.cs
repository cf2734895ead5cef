/*
 * At startup, when GameInit.isFullGame is set, removes this object's RaycastClickable component.
 */
using UnityEngine;

public class ColliderHider : MonoBehaviour
{
    public Collider myCollider;

    void Start()
    {
        if (GameInit.isFullGame)
        {
            var click = this.GetComponent<RaycastClickable>();
            if (click != null)
            {
                Destroy(click, 0.0f);
            }
        }
    }
}
