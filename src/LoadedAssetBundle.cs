/*
 * Pairs a loaded AssetBundle with its reference count, by default one, and sets the bundle's name
 * to the given name.
 */
using UnityEngine;

public class LoadedAssetBundle
{
	public LoadedAssetBundle(string name, AssetBundle assetBundle, int refCount = 1)
	{
		this.m_AssetBundle = assetBundle;
		this.m_AssetBundle.name = name;
		this.m_ReferencedCount = refCount;
	}

	public AssetBundle m_AssetBundle;

	public int m_ReferencedCount;
}
