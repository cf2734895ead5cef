using UnityEngine;

/// <summary>
/// The device's back key (Unity's "Cancel" input, the escape key) goes to UIMgr's escape handling
/// once per press.
/// </summary>
public class AndroidBackButton : SingletonMonoBehaviour<AndroidBackButton, CreateOnRequest>
{
    private bool _wasDown;

    private void Update()
    {
        bool down = Input.GetAxis("Cancel") > 0f;
        if (down && !_wasDown)
        {
            UIMgr.Instance.OnEscapeKeyPressed();
        }
        _wasDown = down;
    }
}
