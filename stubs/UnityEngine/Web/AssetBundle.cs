// Stand-in for Unity's asset bundles (see README): AssetBundle, AssetBundleRequest, AssetBundleManifest, Hash128,
// Caching. Bundles are plain: every asset named is a blank placeholder of the asked type.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public bool Contains(string name) => !destroyed;
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type) => Placeholder.Create(type, name);
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(LoadAsset(name, type));
        // The plain bundle lists no assets of its own.
        public Object[] LoadAllAssets() => Array.Empty<Object>();
        public AssetBundleRequest LoadAllAssetsAsync<T>() => new AssetBundleRequest(null);
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; }
        public Object asset { get; }
        public Object[] allAssets => asset != null ? new[] { asset } : Array.Empty<Object>();
    }

    // The blank manifest: no bundles listed, no dependencies, zero hashes.
    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() => Array.Empty<string>();
        public string[] GetAllAssetBundlesWithVariant() => Array.Empty<string>();
        public string[] GetAllDependencies(string assetBundleName) => Array.Empty<string>();
        public Hash128 GetAssetBundleHash(string assetBundleName) => default;
    }

    // Bundle version hash; the blank manifest gives the zero hash for every bundle.
    public struct Hash128
    {
        public override string ToString() => "00000000000000000000000000000000";
    }

    // Remembers which bundle versions LoadFromCacheOrDownload fetched in this run.
    public static class Caching
    {
        static readonly HashSet<(string, Hash128)> cached = new HashSet<(string, Hash128)>();
        public static bool IsVersionCached(string url, Hash128 hash) { lock (cached) return cached.Contains((url, hash)); }
        internal static void Store(string url, Hash128 hash) { lock (cached) cached.Add((url, hash)); }
    }
}
