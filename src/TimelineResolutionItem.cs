using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A faction's way to resolve a dispute: its name, how far along it is, and the button that
/// resolves it when that is allowed.
/// </summary>
public class TimelineResolutionItem : MonoBehaviour
{
    public Button btn;
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI percentTxt;

    public void Set(string factionName, int percentComplete, bool canResolve)
    {
        gameObject.SetActive(true);
        nameTxt.text = factionName;
        percentTxt.text = percentComplete + "%";
        btn.interactable = canResolve;
    }
}
