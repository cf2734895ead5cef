using UnityEngine;

/// <summary>
/// Pans and zooms the sector map camera. The pivot moves across the map plane under the dragging
/// pointer; the zoom is the camera's distance behind the pivot, between minZoom and maxZoom, changed
/// by the scroll wheel or a two-finger pinch.
/// </summary>
public class MapCameraInputController
{
    private const float kScrollZoomSpeed = 5f;
    private const float kPinchZoomSpeed = 0.02f;

    private readonly Camera _cam;
    private readonly Transform _pivot;
    private readonly Plane _plane;
    private readonly float _minZoom;
    private readonly float _maxZoom;

    private bool _dragging;
    private Vector3 _dragPoint;
    private float _lastPinch = -1f;

    public MapCameraInputController(Camera cam, Transform pivot, Plane plane, float minZoom, float maxZoom)
    {
        _cam = cam;
        _pivot = pivot;
        _plane = plane;
        _minZoom = minZoom;
        _maxZoom = maxZoom;
    }

    public float CurrentZoom
    {
        get { return -_cam.transform.localPosition.z; }
    }

    public void SetZoom(float zoom)
    {
        Vector3 pos = _cam.transform.localPosition;
        pos.z = -Mathf.Clamp(zoom, _minZoom, _maxZoom);
        _cam.transform.localPosition = pos;
    }

    public float PercentZoomedOut
    {
        get { return (CurrentZoom - _minZoom) / (_maxZoom - _minZoom); }
        set { SetZoom(PercentZoomedOutToZoomValue(value)); }
    }

    public float PercentZoomedIn
    {
        get { return 1f - PercentZoomedOut; }
        set { PercentZoomedOut = 1f - value; }
    }

    public float PercentZoomedOutToZoomValue(float percentZoomedOut)
    {
        return Mathf.Lerp(_minZoom, _maxZoom, percentZoomedOut);
    }

    public void SetPosition(float x, float y, float z)
    {
        _pivot.position = new Vector3(x, y, z);
    }

    /// <summary>
    /// Applies this frame's pointer input; true while the map is being panned or zoomed.
    /// </summary>
    public bool ProcessInput()
    {
        if (Input.touchCount >= 2)
        {
            _dragging = false;
            float pinch = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            if (_lastPinch >= 0f)
            {
                SetZoom(CurrentZoom - (pinch - _lastPinch) * kPinchZoomSpeed);
            }
            _lastPinch = pinch;
            return true;
        }
        _lastPinch = -1f;

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0f)
        {
            SetZoom(CurrentZoom - scroll * kScrollZoomSpeed);
        }

        if (!Input.GetMouseButton(0) && Input.touchCount == 0)
        {
            _dragging = false;
            return scroll != 0f;
        }

        Vector3 point;
        if (!PointerOnPlane(out point))
        {
            return false;
        }
        if (_dragging)
        {
            // Keep the map point first grabbed under the pointer
            _pivot.position += _dragPoint - point;
        }
        else
        {
            _dragging = true;
            _dragPoint = point;
        }
        return true;
    }

    /// <summary>
    /// Ends a drag once the pointer is released, even on frames the map did not take the input.
    /// </summary>
    public void Update()
    {
        if (!Input.GetMouseButton(0) && Input.touchCount == 0)
        {
            _dragging = false;
            _lastPinch = -1f;
        }
    }

    private bool PointerOnPlane(out Vector3 point)
    {
        Ray ray = _cam.ScreenPointToRay(Input.mousePosition);
        float enter;
        if (_plane.Raycast(ray, out enter))
        {
            point = ray.GetPoint(enter);
            return true;
        }
        point = Vector3.zero;
        return false;
    }
}
