// Stand-in for Unity's immediate-mode GUI (see README): nothing is drawn and no control is ever clicked.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(float width) { this.width = width; }
        internal readonly float width;
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// No control here ever sets this, whereas Unity's controls set it when the user changes a
        /// value.
        /// </summary>
        public static bool changed { get; set; }

        public static void Box(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(width);

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static string TextArea(string text, params GUILayoutOption[] options) => text;
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
    }
}
