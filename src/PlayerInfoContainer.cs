using TMPro;
using UnityEngine;

/// <summary>
/// The captain's name and level in the top bar, read each time it is shown.
/// </summary>
public class PlayerInfoContainer : MonoBehaviour
{
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI levelTxt;

    private void OnEnable()
    {
        var character = Account.Instance.character;
        if (character == null)
        {
            return;
        }
        nameTxt.text = character.display_name;
        levelTxt.text = character.level.ToString();
    }
}
