/*
 * Serializable pointer to one asset in a bundle: Load starts an async load through the manager,
 * and Serialize reads or writes the names under "bundle" and "asset".
 */
using UnityEngine;
using static JsonSerializable;

[System.Serializable]
public class AssetBundleReference : ISerializable
{
	public string asset;
	public string bundle;

	private static string error;	// handle for checking single exception

	/// Starts loading the referenced asset asynchronously.
	// added queuing loading manager for memory management - loading needs to be flushed progressively,
	// so we batch up the process so not all assets load immediately
	public AssetBundleLoadOperation Load ()
	{
		return AssetBundleManager.instance.LoadAssetAsync (bundle, asset);
	}

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("bundle", ref bundle);
		s.Serialize("asset", ref asset);
	}
}
