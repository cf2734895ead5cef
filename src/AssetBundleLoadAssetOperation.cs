/// <summary>
/// Load operation that also hands back the loaded object through GetAsset.
/// </summary>
public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
{
	public abstract UnityEngine.Object GetAsset();
}
