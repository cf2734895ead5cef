using TMPro;
using UnityEngine;

/// <summary>
/// The captain's name and level in the top bar, read each time it is shown; the name follows a rename, the level a level-up.
/// </summary>
public class PlayerInfoContainer : MonoBehaviour
{
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI levelTxt;

    Character _character;

    private void OnEnable()
    {
        _character = Account.Instance.character;
        if (_character == null)
        {
            return;
        }
        OnDisplayNameChanged();
        OnLevelChanged();
        _character.DisplayNameChanged += OnDisplayNameChanged;
        _character.LevelChanged += OnLevelChanged;
    }

    private void OnDisable()
    {
        if (_character != null)
        {
            _character.DisplayNameChanged -= OnDisplayNameChanged;
            _character.LevelChanged -= OnLevelChanged;
        }
    }

    private void OnDisplayNameChanged()
    {
        nameTxt.text = _character.display_name;
    }

    private void OnLevelChanged()
    {
        levelTxt.text = _character.level.ToString();
    }
}
