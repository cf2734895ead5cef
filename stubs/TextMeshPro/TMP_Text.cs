// Stand-in for TextMesh Pro's TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro and FontStyles (see README): a text keeps the string it was given.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;

        // The text's extent in its own space, estimated with glyphs half the font size wide (a tenth in world units for 3D text).
        public Bounds bounds
        {
            get
            {
                var lines = (text ?? "").Split('\n');
                int longest = 0;
                foreach (var l in lines) longest = Math.Max(longest, l.Length);
                float unit = this is TextMeshPro ? fontSize * 0.1f : fontSize;
                return new Bounds(Vector3.zero, new Vector3(longest * unit * 0.5f, lines.Length * unit, 0f));
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
