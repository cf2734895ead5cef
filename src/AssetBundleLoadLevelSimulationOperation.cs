/*
 * Level load operation that is finished at once: IsDone is true, Update asks for no more updates,
 * and state and bundle name are empty.
 */
using UnityEngine.SceneManagement;

public class AssetBundleLoadLevelSimulationOperation : AssetBundleLoadOperation
{
	public AssetBundleLoadLevelSimulationOperation()
	{
	}

	public override bool Update()
	{
		return false;
	}

	public override bool IsDone()
	{
		return true;
	}

	public override string PrintState()
	{
		return string.Empty;
	}

	public override string bundleName
	{
		get
		{
			return string.Empty;
		}
	}
}
