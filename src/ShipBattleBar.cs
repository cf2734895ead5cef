/*
 * Horizontal bar that shows a value out of a maximum by stretching its anchors. A second delta
 * strip covers the range between the previous and current values, and Update shrinks that strip
 * each frame until previous catches up with current. Anchors are fractions of _max, so SetMax
 * needs to run before values are set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleBar : MonoBehaviour
{
    public Image barImg;
    public Image deltaImg;
    public Color tintColor = Color.white;

    private RectTransform _barRect;
    private RectTransform _deltaRect;

    private int _max = 0;
    private int _previous = 0;
    private int _current = 0;

    /// <summary>
    /// Setting value moves both current and previous, so no delta strip appears; previousValue
    /// moves only the previous value.
    /// </summary>
    public int value { get { return _current; } set { SetCurrent(value); SetPrevious(value); } }
    public int previousValue { get { return _previous; } set { SetPrevious(value); } }

    private void Awake()
    {
        _barRect = barImg.gameObject.GetComponent<RectTransform>();
        _deltaRect = deltaImg.gameObject.GetComponent<RectTransform>();
    }

    public void SetMax(int max)
    {
        if (_max == max) return;

        _max = max;

        if (barImg != null)
            barImg.color = tintColor;
        if (deltaImg != null)
            deltaImg.color = tintColor;
    }

    public void SetCurrent(int current)
    {
        _current = current;
        _barRect.anchorMax = new Vector2(current / (float)_max, 1);
    }

    public void SetPrevious(int previous)
    {
        _previous = previous;

        int from, to;
        Color color;

        // A drop shows a red strip from the new value up to the old one, and a rise shows a blue
        // strip from the old value up to the new one.
        if (_current < _previous)
        {
            from = _current;
            to = _previous;
            color = UIConfig.UIColor.RedIncomplete;
        }
        else
        {
            from = _previous;
            to = _current;
            color = UIConfig.UIColor.BlueHighlight;
        }

        deltaImg.color = color;

        // Equal values collapse the strip to zero width at the left edge.
        if (from >= to)
        {
            _deltaRect.anchorMin = new Vector2(0, 0);
            _deltaRect.anchorMax = new Vector2(0, 1);
        }
        else
        {
            // For example, with a maximum of 100, a current value of 40 and a previous value of
            // 70, the strip spans 0.4 to 0.7.
            _deltaRect.anchorMin = new Vector2(from / (float)_max, 0);
            _deltaRect.anchorMax = new Vector2(to / (float)_max, 1);
        }
    }

    public void AnimateTo(int target)
    {
        // Current changes at once while previous is kept, leaving a strip for Update to close.
        SetCurrent(target);
        SetPrevious(_previous);
    }

    private void Update()
    {
        if (_previous != _current)
        {
            // Lerps by deltaTime * 2 and truncates to an int; if that makes no progress, it steps
            // 1 toward current, so it always converges. With previous 70, current 40 and a
            // deltaTime of 0.016, 70 - 30 * 0.032 = 69.04 becomes 69.
            int next = (int)Mathf.Lerp(_previous, _current, Time.deltaTime * 2);
            if (next == _previous)
                next += Math.Sign(_current - _previous);
            SetPrevious(next);
        }
    }
}
