/*
 * Draws a value as a row of segments, each holding segmentSize units, with an overlay that marks
 * the change between a previous and a current value. SetMax builds the segment children,
 * SetCurrent fills them in order, and SetPrevious paints the overlay span between the two values.
 * Setting value moves both numbers at once, so no overlay shows. SetCurrent or AnimateTo leaves
 * previous behind, and Update then eases previous toward current each frame so the overlay shrinks
 * away. SetMax has to run first, because the other methods walk the _segments list it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleBar : MonoBehaviour {
    public Color tintColor = Color.white;
    public bool showPercent = true;
    public int segmentSize = 100;
    public int maxBars = 20;

    public Image barImg;
    public Image barImg2;
    public RectTransform segmentRoot;
    public BattleBarSegment segmentPrefab;
    public TMPro.TextMeshProUGUI txtPercent;

    int _max;
    int _previous;
    int _current;
    /// <summary>
    /// Filled in Awake from segmentRoot's width and used by SetAbsoluteMax as the full-width
    /// baseline.
    /// </summary>
    float _defaultBarWidth = 0f;

    private void Awake()
    {
        _defaultBarWidth = segmentRoot.sizeDelta.x;
    }

    List<BattleBarSegment> _segments = new List<BattleBarSegment>();

    public int value
    {
        get { return _current; }
        set { SetCurrent(value); SetPrevious(value); }
    }
    public int previousValue
    {
        get { return _previous; }
        set { SetPrevious(value); }
    }

    public void SetSegmented(int segSize, int max)
    {
        this.segmentSize = segSize;
        SetMax(max);
    }

    public void SetAbsoluteMax(int max)
    {
        // The full width stands for maxBars * segmentSize units. With 20 bars of 100, a max of 500
        // gives scale 0.25, a quarter of the default width.
        float scale = max / ((float)maxBars * (float)segmentSize);
        segmentRoot.sizeDelta = new Vector2(_defaultBarWidth * scale, segmentRoot.sizeDelta.y);
    }

    public void SetMax(int max)
    {
        // An unchanged max skips the rebuild. Because _max starts at 0, a first call with 0
        // creates no segments.
        if (_max == max) return;
        _max = max;
        segmentRoot.ClearChildren();
        _segments.Clear();
        // Set up segments
        for (var segs = _max; segs > 0;)
        {
            // Splits max into full segments plus a remainder. A max of 250 with segmentSize 100
            // gives segments of 100, 100 and 50, and the last one is drawn half width through
            // SetMax(segMax, segmentSize).
            var segMax = Mathf.Min(segs, segmentSize);
            var seg = Instantiate(segmentPrefab);
            seg.SetMax(segMax, segmentSize);
            seg.transform.SetParent(segmentRoot, false);
            seg.fillImg.color = new Color(tintColor.r, tintColor.g, tintColor.b, 0.8039216f);
            _segments.Add(seg);
            segs -= segMax;
        }

        if(barImg != null)
        {
            barImg.color = tintColor;
        }
        if(barImg2 != null)
        {
            barImg2.color = tintColor;
        }
        if(!showPercent && txtPercent != null)
        {
            txtPercent.color = UIConfig.UIColor.Transparent; 
        }
    }

    public void SetCurrent(int current)
    {
        _current = current;
        var segCount = _segments.Count;
        var v = _current;
        for (int i = 0; i < segCount; i++)
        {
            var seg = _segments[i];
            // Pours the value into segments from left to right. A current of 130 over segments of
            // 100, 100 and 50 fills them with 100, 30 and 0.
            var segV = Mathf.Min(v, seg.Max);
            seg.SetCurrent(segV);
            seg.fillImg.color = new Color(tintColor.r, tintColor.g, tintColor.b, 0.8039216f);
            v -=  segV;
        }
        if (txtPercent != null)
        {
            // Percent is taken of the whole max, not of one segment. For example, 130 of 250 shows
            // "52%".
            float percent = ((float)_current / _max * 100f);
            txtPercent.text = string.Format("{0}%", Mathf.Round(percent));
        }
    }

    public void SetPrevious(int previous)
    {
        _previous = previous;
        int min;
        int max;
        Color color;
        // A current below previous is a loss and is drawn in the red colour over the lost span.
        // Otherwise the gained span is drawn in blue.
        if (_current < _previous)
        {
            min = _current;
            max = _previous;
            color = UIConfig.UIColor.RedIncomplete;
        }
        else
        {
            min = _previous;
            max = _current;
            color = UIConfig.UIColor.BlueHighlight;
        }

        var charCount = _segments.Count;
        for (int i = 0; i < charCount; i++)
        {
            var seg = _segments[i];
            // Each end is clamped to the segment's size, then the used part is subtracted. For
            // previous 130 and current 80 on segments of 100, segment 0 gets an overlay from 80 to
            // 100, leaving 0 and 30. Segment 1 then gets 0 to 30, and any later segment gets an
            // empty span.
            var sMin = Mathf.Clamp(min, 0, seg.Max);
            var sMax = Mathf.Clamp(max, 0, seg.Max);
            seg.SetDeltaColor(color);
            seg.SetDelta(sMin, sMax);
            min -= sMin;
            max -= sMax;
        }
    }

    public void AnimateTo(int target)
    {
        SetCurrent(target);
        // Re-applies the unchanged previous so the overlay now spans from the old value to the new
        // target. Update then shrinks that span.
        SetPrevious(_previous);
    }

    void Update()
    {
        if (_previous != _current)
        {
            // Lerp moves a fraction of deltaTime*2 of the gap, and the int cast truncates. From 80
            // toward 90 at a deltaTime of 0.016, the lerp gives 80.32 and truncates back to 80. In
            // that case MoveTowards steps exactly 1, to 81, so small gaps still close.
            int next = (int)Mathf.Lerp(_previous, _current, Time.deltaTime * 2);
            if (next == _previous) next = (int)Mathf.MoveTowards(_previous, _current, 1f);
            SetPrevious(next);
        }
    }
}
