/*
 * Resets account state when the scene starts, signs in again, loads the Navigation scene on
 * success, and sends errors to the standard error panel.
 */
using UnityEngine;
public class ContinueFromReset : MonoBehaviour {
    void Start()
    {
        Account.Reset();
        LoginMessages.Player(OnSigninSuccess, ErrorPanel.DoStandardError);
    }

    private void OnSigninSuccess(NetMsg.Response response)
    {
        Application.LoadLevelAsync("Navigation");
    }
}
