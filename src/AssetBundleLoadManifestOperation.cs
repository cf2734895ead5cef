/*
 * Loads the bundle manifest asset and, once the request is done, stores it on the
 * AssetBundleManager instance. Update returns true while more updates are needed and false once
 * the manifest is stored.
 */
using System;
using UnityEngine;

public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
{
	public AssetBundleLoadManifestOperation(string bundleName, string assetName) : base(bundleName, assetName)
	{
	}

	public override bool Update()
	{
		this.DoUpdate(true);
		if (this.m_Request != null && this.m_Request.isDone)
		{
			UnityEngine.Object asset = this.GetAsset();
			// A null or non-manifest asset records m_DownloadingError, logs it, and keeps Update
			// returning true.
			if (asset == null)
			{
				this.m_DownloadingError = "Asset Bundle Manifest was null object!";
				UnityEngine.Debug.LogError("Asset Bundle Manifest was null object!");
				return true;
			}
			AssetBundleManifest assetBundleManifest = asset as AssetBundleManifest;
			if (assetBundleManifest == null)
			{
				this.m_DownloadingError = "Asset Bundle Manifest was not null, but was not manifest " + asset;
				UnityEngine.Debug.LogError("Asset Bundle Manifest was not null, but was not manifest " + asset);
				return true;
			}
			SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.assetBundleManifest = assetBundleManifest;
			return false;
		}
		return true;
	}
}
