/*
 * Loads one asset from a bundle the AssetBundleManager downloads: each update asks the manager for
 * the bundle until it is loaded (or failed), then starts the asset request once; GetAsset returns
 * the asset when the request is done.
 */
using UnityEngine;

public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
{
	protected string m_AssetBundleName;
	protected string m_AssetName;
	protected string m_DownloadingError;
	protected AssetBundleRequest m_Request = null;

	public AssetBundleLoadAssetOperationFull(string bundleName, string assetName)
	{
		this.m_AssetBundleName = bundleName;
		this.m_AssetName = assetName;
	}

	public override UnityEngine.Object GetAsset()
	{
		if (this.m_Request != null && this.m_Request.isDone)
		{
			return this.m_Request.asset;
		}
		return null;
	}

	public override bool Update()
	{
		return this.DoUpdate(false);
	}

	/// <summary>
	/// Returns true while more updates are needed: until the asset request is started.
	/// </summary>
	protected bool DoUpdate(bool isManifest)
	{
		if (this.m_Request != null)
		{
			return false;
		}
		LoadedAssetBundle bundle = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance
			.GetLoadedAssetBundle(this.m_AssetBundleName, out this.m_DownloadingError, isManifest);
		if (bundle != null)
		{
			this.m_Request = bundle.m_AssetBundle.LoadAssetAsync(this.m_AssetName, typeof(UnityEngine.Object));
			return false;
		}
		return true;
	}

	public override bool IsDone()
	{
		if (this.m_Request == null && !string.IsNullOrEmpty(this.m_DownloadingError))
		{
			Debug.LogError(this.m_DownloadingError);
			return true;
		}
		return this.m_Request != null && this.m_Request.isDone;
	}

	public override string PrintState()
	{
		return string.Format("{0}/{1} request={2} error={3}", this.m_AssetBundleName, this.m_AssetName,
			this.m_Request != null, this.m_DownloadingError);
	}

	public override string bundleName
	{
		get
		{
			return this.m_AssetBundleName;
		}
	}
}
