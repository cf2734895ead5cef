/*
 * One piece of a segmented bar. It stores its own capacity, sets its layout width in proportion to
 * that capacity, and places the fill and the change overlay by anchor fractions of it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleBarSegment : MonoBehaviour {
    public RectTransform fill;
    public Image fillImg;
    public RectTransform bg;
    public Image bgImg;
    public RectTransform deltaFill;
    public Image deltaFillImg;
    

    public LayoutElement _layout { get; private set; }
    public float _defaultWidth { get; private set; }

    void Awake()
    {
        _layout = GetComponent<LayoutElement>();
        // The prefab's preferred width is cached here. SetMax scales from it, so SetMax must be
        // called after Awake has run.
        _defaultWidth = _layout.preferredWidth;
    }

    int _max;

    public int Max { get { return _max; } }

    public void SetColor(Color c)
    {
        fillImg.color = c;
    }

    public void SetMax(int max, int potentialMax)
    {
        this._max = max;
        // A segment holding 50 of a possible 100 is laid out at half the default width.
        _layout.preferredWidth = _defaultWidth * ((float)max/(float)potentialMax);
    }

    public void SetCurrent(int current)
    {
        fill.anchorMax = new Vector2((float)current / _max, 1f);
    }
    public void SetDeltaColor(Color c)
    {
        deltaFillImg.color = c;
    }

    public void SetDelta(int min, int max)
    {
        // An empty or reversed range collapses the overlay to zero width at the left edge.
        if (min >= max)
        {
            deltaFill.anchorMin = new Vector2(0f, 0f);
            deltaFill.anchorMax = new Vector2(0f, 1f);
            return;
        }

        deltaFill.anchorMin = new Vector2((float)min / _max, 0f);
        deltaFill.anchorMax = new Vector2((float)max / _max, 1f);
    }
}
