/*
 * A popup with two support actions: one opens a help-center web page, the other opens a mail draft
 * whose body carries account and device details. Those two listeners are added once in Start, and
 * only for buttons that are assigned. The close listener is added on every enter and removed on
 * exit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContactSupportPanel : UIPanel
{
    public TextMeshProUGUI supportTitleTxt;
    public TextMeshProUGUI supportDescTxt;

    public Button closeBtn;
    public Button helpfulLinkBtn; 
    public Button emailSupportBtn;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

    private void Start()
    {
        if (emailSupportBtn != null)
        {
            emailSupportBtn.onClick.AddListener(SendEmail);
        }

        if (helpfulLinkBtn != null)
        {
            helpfulLinkBtn.onClick.AddListener(HelpCenter);
        }
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        closeBtn.onClick.AddListener(Close);
    }

    protected override void OnExit()
    {
        closeBtn.onClick.RemoveAllListeners();
        base.OnExit();
    }

    private void HelpCenter()
    {
        Application.OpenURL("https://helpdesk.example/hc/en-us");
    }

    private void SendEmail()
    {
        string email = "support@helpdesk.example";
        // Subject and body are escaped with MyEscapeURL before they go into the mailto link.
        string subject = MyEscapeURL("Star Trek Timelines Support");
        // The blank lines leave room for the user's message above the marker. The lines after it
        // carry the account dbid, the platform, and the device name and model.
        string body = "\n\n\n\n-- DO NOT DELETE: FOR SUPPORT USE ONLY --";
        body += string.Format("\nDBID: {0}", Account.Instance.dbid.ToString());
        body += string.Format("\nPLATFORM: {0}", Application.platform);
        body += string.Format("\nDEVICE NAME: {0}", SystemInfo.deviceName);
        body += string.Format("\nDEVICE MODEL: {0}", SystemInfo.deviceModel);

        body = MyEscapeURL(body);

        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    private string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
