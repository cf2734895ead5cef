/*
 * Orbits this transform around a target at a fixed distance. A single-touch drag or a left-mouse
 * drag changes yaw and pitch. While canRot is set, the rotation follows the accumulated angles and
 * the position eases toward the orbit point. Otherwise the current rotation is kept and the
 * position only follows the target.
 */
using UnityEngine;

public class RotatingCameraScript : MonoBehaviour {
    public Transform target;
    public float rotSpeed;
    public bool canRot = true;
    private float x;
    private float y;
    private Touch touch;

    public float xSpeed = 175;
    public float ySpeed = 75;
    public float distance = 1.5f;
    // Use this for initialization
    void Start() {
        Vector3 angles = transform.eulerAngles;
        // Seeds the angles from the starting orientation so the first frame does not snap: x holds
        // yaw (Euler y) and y holds pitch (Euler x).
        x = angles.y;
        y = angles.x;
    }

    public void Toggle() {
        if(canRot == true) {
            canRot = false;
        } else {
            canRot = true;
        }
    }

    // Update is called once per frame
    void Update() {
        Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);

        if(canRot == true) {
            //mobile touch input
            if(Input.touchCount == 1) {
                if(Input.GetTouch(0).phase == TouchPhase.Moved) {
                    touch = Input.GetTouch(0);
                    // A 10-pixel touch drag with xSpeed 175 adds 10 * 175 * 0.02 = 35 degrees of
                    // yaw; pitch is not clamped.
                    x += touch.deltaPosition.x * xSpeed * 0.02f;
                    y -= touch.deltaPosition.y * ySpeed * 0.02f;
                }
            }
            //mouse input
            if(Input.GetMouseButton(0)) {
                x += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
                y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
            }

            Quaternion rotation = Quaternion.Euler(y, x, 0.0f);

            Vector3 position = (rotation * negDistance) + target.position;
            // The ease factor rotSpeed * deltaTime is 5/60 ≈ 0.083 at 60 fps, closing about 8% of
            // the gap each frame; Vector3.Lerp clamps factors above 1, which makes the move snap.
            transform.position = Vector3.Lerp(transform.position, position, rotSpeed * Time.deltaTime);
            transform.rotation = rotation;
        } else {
            Vector3 position = (transform.rotation * negDistance) + target.position;
            transform.position = Vector3.Lerp(transform.position, position, rotSpeed * Time.deltaTime);
        }
    }
}
