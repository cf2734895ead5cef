// Stand-in for Unity's UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode (see README).
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour keys and alpha keys over 0..1, each blended linearly (or stepped in Fixed mode).</summary>
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_Color.Clone();
            // The stub keeps any number of keys, while a Unity gradient holds at most eight colour
            // keys and eight alpha keys.
            set { m_Color = (GradientColorKey[])value.Clone(); Array.Sort(m_Color, (a, b) => a.time.CompareTo(b.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_Alpha.Clone();
            set { m_Alpha = (GradientAlphaKey[])value.Clone(); Array.Sort(m_Alpha, (a, b) => a.time.CompareTo(b.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Blend(m_Color.Length, i => m_Color[i].time, i => (Vector4)m_Color[i].color, time);
            c.a = Blend(m_Alpha.Length, i => m_Alpha[i].time, i => new Vector4(m_Alpha[i].alpha, 0f, 0f, 0f), time).x;
            return c;
        }

        Vector4 Blend(int n, Func<int, float> timeAt, Func<int, Vector4> valueAt, float t)
        {
            if (n == 0) return Vector4.one;
            if (t <= timeAt(0)) return valueAt(0);
            for (int i = 1; i < n; i++)
            {
                if (t > timeAt(i)) continue;
                if (mode == GradientMode.Fixed) return valueAt(i);
                float span = timeAt(i) - timeAt(i - 1);
                float f = span > 0f ? (t - timeAt(i - 1)) / span : 1f;
                return valueAt(i - 1) + (valueAt(i) - valueAt(i - 1)) * f;
            }
            return valueAt(n - 1);
        }
    }
}
