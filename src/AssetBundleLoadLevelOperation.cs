/*
 * Loads a scene from a bundle the AssetBundleManager downloads: each update asks the manager for
 * the bundle until it is loaded (or failed), then starts the scene load once, additive or not.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
{
	protected string m_AssetBundleName;
	protected string m_LevelName;
	protected bool m_IsAdditive;
	protected string m_DownloadingError;
	protected AsyncOperation m_Request;

	public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
	{
		m_AssetBundleName = assetbundleName;
		m_LevelName = levelName;
		m_IsAdditive = isAdditive;
	}

	public override bool Update()
	{
		if (m_Request != null)
		{
			return false;
		}
		LoadedAssetBundle bundle = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance
			.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError, false);
		if (bundle != null)
		{
			m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			return false;
		}
		return true;
	}

	public override bool IsDone()
	{
		if (m_Request == null && !string.IsNullOrEmpty(m_DownloadingError))
		{
			Debug.LogError(m_DownloadingError);
			return true;
		}
		return m_Request != null && m_Request.isDone;
	}

	public override string PrintState()
	{
		return string.Format("{0}/{1} request={2} error={3}", m_AssetBundleName, m_LevelName, m_Request != null, m_DownloadingError);
	}

	public override string bundleName
	{
		get { return m_AssetBundleName; }
	}
}
