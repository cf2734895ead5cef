using System;
using UnityEngine.UI;

/// <summary>
/// The main menu the HUD toggles: each entry's button opens the panel of the named type.
/// </summary>
public class MenuPanel : UIPanel
{
    [Serializable]
    public class Entry
    {
        public Button button;
        public string panel;
    }

    public Entry[] entries;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

    private void Start()
    {
        for (int i = 0; i < entries.Length; i++)
        {
            var entry = entries[i];
            entry.button.onClick.AddListener(() => {
                var panel = UIMgr.Instance.FindPanelByName(entry.panel);
                if (panel != null)
                {
                    Close();
                    panel.Open();
                }
            });
        }
    }
}
