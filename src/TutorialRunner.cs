using UnityEngine;

/// <summary>
/// Holds the tutorial queue while the UI is locked (a transition or a server wait), so no command
/// points at screens that are not taking input yet; it goes on when the UI unlocks.
/// </summary>
public class TutorialRunner : SingletonMonoBehaviour<TutorialRunner, CreateOnRequest>
{
    private void Start()
    {
        UIMgr.Instance.OnUILockedChanged += OnUILockedChanged;
    }

    public override void OnDestroy()
    {
        UIMgr.Instance.OnUILockedChanged -= OnUILockedChanged;
        base.OnDestroy();
    }

    private void OnUILockedChanged(bool locked)
    {
        if (TutorialManager.exists)
        {
            TutorialManager.instance.Pause(locked);
        }
    }
}
