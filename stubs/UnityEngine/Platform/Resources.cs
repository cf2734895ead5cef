// Stand-in for Unity's UnityEngine.Resources and TextAsset (see README): text files from the Resources folder
// beside the game's assembly; other assets are placeholders.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] content;
        public TextAsset() : this(Array.Empty<byte>()) { }
        internal TextAsset(byte[] content) { this.content = content; }
        public string text => Encoding.UTF8.GetString(content);
        public byte[] bytes => content;
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // A text file (.txt/.json/.bytes...) at the path loads as a TextAsset; any other asked type is a
        // placeholder (a GameObject carrying the game's component of the asset's name where one exists).
        public static Object Load(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => textExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                : null;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && !(systemTypeInstance == typeof(Object) && file == null))
            {
                if (file == null) return null;
                var asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = Path.GetFileName(path);
                return asset;
            }
            return Placeholder.Create(systemTypeInstance, path);
        }

        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
