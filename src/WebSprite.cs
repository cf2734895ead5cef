/*
 * Shows a sprite in the sibling Image, loaded asynchronously from an asset bundle described by the
 * assigned ImageRef. Setting ImageRef in play mode, or enabling the component, calls LoadImage.
 * LoadImage stops any running load, releases the previous bundle, shows the loading image and
 * starts DownloadTexture. DownloadTexture derives the bundle and asset names, records the bundle
 * for delayed unloading on the next load or disable, and hands a built or copied sprite, or the
 * error image, to SetSprite. SetSprite destroys an outgoing sprite unless it is one of the two
 * placeholders, and fades in when an image replaces none.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( Image ) )]
public class WebSprite : MonoBehaviour
{
    [Tooltip( "Image to use while loading, if any" )]
    public Sprite loadingImage;
    [Tooltip( "Image to use when there is an error loading the image" )]
    public Sprite errorImage;

    private Image _imageCom;
    /// <summary>
    /// Looked up on first use and cached.
    /// </summary>
    public Image ImageCom
    {
        get
        {
            if ( _imageCom == null )
            {
                _imageCom = GetComponent<Image>();
            }

            return _imageCom;
        }
    }

	/// <summary>
	/// Unloads the texture of the current sprite; _currentSprite itself stays set.
	/// </summary>
	public void UnloadAssetNow()
	{
		if ( _currentSprite != null && _currentSprite.texture != null )
		{
			Resources.UnloadAsset(_currentSprite.texture);
		}
	}
		
    /// <summary>
    /// Either a sprite created by this component, which UnloadSprite destroys, or one of the two
    /// placeholder sprites, which are never destroyed.
    /// </summary>
    private Sprite _currentSprite;

    private string      _file;
    private ImageRef    _ref;
    /// <summary>
    /// Bundle requested by the latest download; released through SetLoadingAssetBundle.
    /// </summary>
    private string      _loadingBundleName;

    public ImageRef ImageRef
    {
        get { return _ref; }

        // Assigning null when already null does nothing, and an unchanged ref with an unchanged
        // file is also a no-op. A changed file on the same ref reloads. Null replacing a ref
        // empties _file, and LoadImage then only shows the loading image. Outside play mode only
        // the fields change.
        set
        {
            if ( _ref == value && value == null )
            {
                return;
            }

            if ( value != _ref || _file != value.file)
            {
                _ref = value;
                _file = value != null ? value.file : string.Empty;

                if ( Application.isPlaying )
                {
                    LoadImage();
                }
            }
        }
    }

    private void Awake()
    {
        // If no loading image, then hide our image
        if ( loadingImage == null )
        {
            // Alpha 0 keeps the image invisible until SetSprite fades it in.
            GetComponent<CanvasRenderer>().SetAlpha( 0.0f );
        }
    }

    /// <summary>
    /// Placeholder sprites are excluded because they are assets this component does not own.
    /// </summary>
    private void UnloadSprite()
    {
		if ( _currentSprite != null && _currentSprite != loadingImage && _currentSprite != errorImage )
		{
            DestroyImmediate( _currentSprite );
            _currentSprite = null;
        }
	}

    private void UnloadAsset()
    {
        SetLoadingAssetBundle( null );
    }

    /// <summary>
    /// A null sprite hides the image and drops the current sprite; the same sprite again is
    /// ignored. A fade happens only when nothing with a texture was shown, so going from the
    /// loading image to the loaded sprite swaps without fading.
    /// </summary>
    private void SetSprite( Sprite sprite )
    {
        if ( sprite == null )
        {
            GetComponent<CanvasRenderer>().SetAlpha( 0.0f );
            UnloadSprite();
            _currentSprite = null;
            return;
        }

        if ( sprite == _currentSprite )
        {
            return; // done already
        }

        // Only fade if we transition from no image to an image
        bool fadeIn = ( ( _currentSprite == null || _currentSprite.texture == null ) && sprite != null );

        // fadeIn was worked out above from the outgoing sprite, before UnloadSprite can null it.
        UnloadSprite();

        _currentSprite = sprite;
        ImageCom.sprite = sprite;

        // Fade In if specified
        if ( fadeIn )
        {
            // CrossFadeAlpha is told to use scaled time and would not advance while paused, so
            // alpha is set at once instead.
            if ( Time.timeScale > 0 )
            {
                ImageCom.CrossFadeAlpha( 1.0f, 0.25f, false );
            }
            else
            {
                GetComponent<CanvasRenderer>().SetAlpha( 1.0f );
            }
        }
    }

    /// <summary>
    /// In edit mode it only shows the loading image; no bundle is touched.
    /// </summary>
    private void OnEnable()
    {
        if ( Application.isPlaying )
        {
            LoadImage();
        }
        else
        {
            // Show the loading image in the views
            SetSprite( loadingImage );
        }
    }

    /// <summary>
    /// Stops a pending download so that it cannot set a sprite later, releases its bundle and
    /// destroys a sprite created here.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();

		UnloadAsset();
		UnloadSprite();
    }

    /// <summary>
    /// Stopping coroutines first keeps an older download from calling SetSprite after the new one
    /// starts. When inactive it stops after showing the loading image; OnEnable calls it again.
    /// </summary>
    public void LoadImage()
    {
        // If we are currently loading, stop
        StopAllCoroutines();

        // Unload our asset and sprite
		UnloadAsset();
		SetSprite( loadingImage );

        if ( !isActiveAndEnabled )
        {
            return;
        }

        if ( _ref != null && !string.IsNullOrEmpty( _ref.file ) )
		{
            StartCoroutine( DownloadTexture() );
		}
    }

    /// <summary>
    /// Example: file "/ui/icons/star.png" is cut at its first "." to "/ui/icons/star", giving asset
    /// "star"; stripping the leading slash and replacing slashes gives bundle
    /// "images_ui_icons_star". With spriteAtlasInfo set, both names are that value and the file
    /// picks a sprite inside it. The file needs at least one character before its first "." or the
    /// index check throws.
    /// </summary>
    private void GetAssetBundleNames( out string assetName, out string assetBundleName )
    {
        if ( string.IsNullOrEmpty( _ref.spriteAtlasInfo ) )
        {
            // Create the name of the asset cleanly
            assetBundleName = _ref.file;

            // Assets name is the file without an extension
			if ( assetBundleName.Contains( "." ) )
			{
				assetBundleName = assetBundleName.Substring(0, assetBundleName.IndexOf("."));
            }
            assetName = assetBundleName;

            // And asset is just the filename (remove any appended paths)
			if ( assetName.Contains( "/" ) )
			{
                assetName = assetName.Substring( assetName.LastIndexOf( "/" ) + 1 );
            }

            // Take out the leading directory slash
            if ( assetBundleName[0] == '/' )
            {
                assetBundleName = assetBundleName.Substring( 1 );
            }       

            // Asset bundle names do not have slashes (/) in them
            assetBundleName = assetBundleName.Replace( "/", "_" );
            assetBundleName = "images_" + assetBundleName;
        }
        else
        {
            assetName = _ref.spriteAtlasInfo;
            assetBundleName = _ref.spriteAtlasInfo;
        }
    }

    /// <summary>
    /// The outgoing bundle goes to UnloadAssetBundleDelayed only when the manager singleton exists.
    /// </summary>
    private void SetLoadingAssetBundle( string bundle )
    {
        // bundle going out
        if ( !string.IsNullOrEmpty( _loadingBundleName ) && SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.exists )
        {
            SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.UnloadAssetBundleDelayed( _loadingBundleName );
        }

        // bundle coming in
        _loadingBundleName = bundle;
    }

    /// <summary>
    /// The bundle is recorded before the wait, so a disable mid-load still releases it. Each
    /// failure logs, releases the bundle and shows the error image; on success the bundle stays
    /// recorded until the next load or disable.
    /// </summary>
    private IEnumerator DownloadTexture()
    {
        // Get the names we need for the asset and bundle
        string assetName;
        string assetBundleName;
        GetAssetBundleNames( out assetName, out assetBundleName );
        
        // Remember this bundle as to unload it when done
        SetLoadingAssetBundle( assetBundleName );
        
        // Load the asset
        AssetBundleLoadAssetOperation op = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.LoadAssetAsync(assetBundleName, assetName);
        if (op == null)
        {
            Debug.LogError("Could not find " + assetName + " in " + assetBundleName);
            UnloadAsset();
            SetSprite(errorImage);
        }
        else
        {
            // While loading, yield
            while (!op.IsDone())
                yield return null;

            // Get our asset
            Sprite sprite = null;
            if (string.IsNullOrEmpty(_ref.spriteAtlasInfo))
            {
                Texture2D tex = op.GetAsset() as Texture2D;
                if (tex == null)
                {
                    UnloadAsset();
                    SetSprite(errorImage);
                    Debug.LogError("Could not find " + assetName + " in " + assetBundleName);
                    yield break;
                }
                else
                {
                    // Create a Sprite from the texture
                    sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector3.zero, 100);
                    sprite.name = assetName;
                }
            }
            else
            {
                SpriteAtlasInfo sai = op.GetAsset() as SpriteAtlasInfo;
                if (sai != null)
                {
                    // Looks the sprite up by _ref.file, not by the derived asset name.
                    Sprite s = sai.Find(_ref.file);
                    if (s == null)
                    {
                        Debug.LogError("Could not find " + assetName + " in " + assetBundleName);
                        UnloadAsset();
                        SetSprite(errorImage);
                        yield break;
                    }
                    else
                    {
                        // A copy, so that UnloadSprite destroys it rather than the atlas's own
                        // sprite.
                        sprite = Instantiate(s);
                    }
                }
                else
                {
                    Debug.LogError("SpriteAtlasInfo not found trying to find " + assetName + " in " + assetBundleName);
                    UnloadAsset();
                    SetSprite(errorImage);
                    yield break;
                }
            }
                        
            SetSprite(sprite);
        }
    }
}
