/// <summary>
/// Load operation that also hands back the loaded object through GetAsset.
/// </summary>
public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
{
	public abstract UnityEngine.Object GetAsset();

	public T GetAsset<T>() where T : UnityEngine.Object
	{
		return GetAsset() as T;
	}
}
