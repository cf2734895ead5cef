/*
 * Shares downloaded images by normalized path through reference-counted Handles. GetImage returns
 * the existing Handle with one more reference, or it creates, registers and requests a new one
 * through WebCache.LoadTexture. When a Handle's count reaches zero, it destroys its texture and
 * sprite and unregisters itself. Disabling the cache destroys every Handle.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class WebImageCache : SingletonMonoBehaviour<WebImageCache, CreateOnRequest> {

    readonly Dictionary<string, Handle> _handles = new Dictionary<string, Handle>();
    
	public Handle GetImage(string path, string version = null) {
        Handle handle = null;
        
        path = NormalizePath(path);
        if (_handles.TryGetValue(path, out handle)) {
            handle.AddReference();
            return handle;
        }

        handle = new Handle(this, path);
        _handles.Add(path, handle);
        handle.AddReference();

        handle.Request(version);

        return handle;        
	}
    
    /// <summary>
    /// "/icons/star" loses its leading slash and gains the images/ folder and a .png extension,
    /// becoming images/icons/star.png; a string containing http skips the folder prefix.
    /// </summary>
    string NormalizePath(string path) {
        if (path[0] == '/') {
            path = path.Substring(1);
        }
        if (!path.Contains("http")) {
            path = "images/" + path;
        }
        if (!path.EndsWith(".png") && !path.EndsWith(".jpg")) {
            path = path + ".png";
        }
        path = path.Replace('"', '/');
        return path;
    }
    
	void RemoveHandle(string path) {
		_handles.Remove(path);
	}
    
    void OnDisable() {
        // Handles are destroyed with removeFromCache false, because removing entries while
        // enumerating the dictionary would throw; the dictionary is cleared afterwards instead.
        foreach (Handle handle in _handles.Values) {
            handle.Destroy(false);
        }
        _handles.Clear();
    }
    
    public class Handle {
        readonly WebImageCache _cache;
        readonly string _path;

        Texture2D _texture;
        Sprite _sprite;
        int _refCount = 0;
    
        internal Handle(WebImageCache cache, string path) {
            _cache = cache;
            _path = path;
        }
        
        public bool Loaded {
            get { return _texture != null; }
        }
        
        public Texture2D Texture2D {
            get { return _texture; }
        }
        
        public Sprite Sprite {
            get { 
                if (_sprite == null && _texture != null) {
                    // Built once from the whole texture, with a bottom-left pivot and 100 pixels
                    // per unit; until loading finishes it returns null.
                    _sprite = Sprite.Create(_texture, 
                        new Rect(0, 0, _texture.width, _texture.height), 
                        new Vector2(0f, 0f), 100.0f, 0, SpriteMeshType.FullRect);
                    _sprite.name = _path;
                }
                return _sprite; 
            }
        }        
        
        internal void Request(string version) {
            // Loads the texture with clamped wrapping and without mipmaps.
            WebCache.LoadTexture(_cache, _path, OnRequestComplete, version, TextureWrapMode.Clamp, false);
        }

        void OnRequestComplete(Texture2D texture) {
            _texture = texture;
            // If every reference was released while the download ran, the new texture is freed at
            // once.
            if (_refCount <= 0) {
                Destroy();
            }
        }
        
        public void AddReference() {
            ++_refCount;
        }
        
        public void RemoveReference() {
            --_refCount;
            
            if (_refCount <= 0) {
                Destroy();
            }
        }
        
        internal void Destroy(bool removeFromCache = true) {
            if (_texture != null) {
                Object.Destroy(_texture);
                _texture = null;
            }
            if (_sprite != null) {
                Object.Destroy(_sprite);
                _sprite = null;                
            }
            Handle current;
            // Unregisters only if the cache still maps this path to this Handle, leaving a newer
            // Handle for the same path untouched.
            if (removeFromCache && _cache != null && _cache._handles.TryGetValue(_path, out current) && current == this) {
                _cache.RemoveHandle(_path);
            }
        }
    }
}
