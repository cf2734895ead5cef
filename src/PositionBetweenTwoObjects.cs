/*
 * Places a detached object on the line between a near and a far transform, and moves it toward the
 * far end as the two move apart. It can also fade a ProFlare on that object by distance. Start
 * unparents the object and caches the flare's starting scale. LateUpdate repositions the object
 * every frame, and OnDestroy destroys the moved object together with this component.
 */
using UnityEngine;

public class PositionBetweenTwoObjects : MonoBehaviour {

    public Transform nearTarget;
    public bool isSpaceCamera;
    public Transform farTarget;
    public Transform objectToMove;
    [Range(0, 1)]
    public float center = 0.9f;
    private ProFlare proFlare;
    public bool isFlare;
    public float FadeDistanceMin, FadeDistanceMax;

    public float startLerp = 1000, endLerp = 40000;
    private float currentDistance, startScale;

    // Use this for initialization
    void Start() {
        // Detached so only LateUpdate sets its world position; for the same reason OnDestroy has
        // to destroy it explicitly.
        objectToMove.parent = null;
        if(isFlare) {
            proFlare = objectToMove.gameObject.GetComponent<ProFlare>();
            startScale = proFlare.GlobalScale;
        }
        if(isSpaceCamera && SpaceCamera.exists) {
            nearTarget = SpaceCamera.instance.transform;
        }
        
    }

    void OnDestroy() {
        if(objectToMove != null) {
            GameObject.DestroyObject(objectToMove.gameObject);
        }
    }

    // Update is called once per frame
    void LateUpdate() {
        // For a space camera the near target is re-fetched whenever it has gone missing.
        if(isSpaceCamera && nearTarget == null && SpaceCamera.exists) {
            nearTarget = SpaceCamera.instance.transform;
        }
        if(nearTarget == null) {
            return;
        }
        currentDistance = Vector3.Distance(nearTarget.position, farTarget.position);
        // endLerp is a span beyond startLerp, not an end distance: with 1000 and 40000, a distance
        // of 21000 gives (21000-1000)/40000 = 0.5, and center 0.9 places the object 45% of the way
        // to the far target.
        float perc = Mathf.Clamp01(Mathf.Max(0, currentDistance - startLerp) / endLerp);

        objectToMove.position = Vector3.Lerp(nearTarget.position, farTarget.position, perc * center);
        if(isFlare) {
            FlareBrightness();
        }
        
    }

    void FlareBrightness() {
        // The flare scale goes from 0 at FadeDistanceMin to full at FadeDistanceMin +
        // FadeDistanceMax, so FadeDistanceMax is also a span.
        proFlare.GlobalScale = Mathf.Lerp(0, startScale, Mathf.Clamp01((currentDistance-FadeDistanceMin) / FadeDistanceMax));
    }
}
