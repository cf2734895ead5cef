/*
 * Starts preloading each named asset bundle that exists, logs a warning for each one that does
 * not, and calls the callback right after the loop.
 */
using UnityEngine;

public class PreloadAssetBundleCommand : TutorialCommand
{
    public string[] bundle_names;

    public PreloadAssetBundleCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.SerializeArray("bundle_names", ref bundle_names);
    }

    public override void Execute(System.Action callback)
    {
        // bundle_names must be set, because the loop reads its Length directly.
        for (int i = 0; i < bundle_names.Length; i++)
        {
            if (AssetBundleManager.instance.AssetBundleExists(bundle_names[i]))
            {
                AssetBundleManager.instance.PreloadBundle(bundle_names[i], false);
            }
            else
            {
                Debug.LogWarning("Tutorial Preload: Missing Asset bundle " + bundle_names[i]);
            }
        }
        callback();
    }
}
