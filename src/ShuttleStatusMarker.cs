using TMPro;
using UnityEngine;

/// <summary>
/// A shuttle's marker on the sector map: its name and the mark of its state (one object per
/// Shuttle.State, in order).
/// </summary>
public class ShuttleStatusMarker : MonoBehaviour
{
    public TextMeshProUGUI nameTxt;
    public GameObject[] stateMarks;

    public void Set(Shuttle shuttle)
    {
        nameTxt.text = shuttle.name;
        for (int i = 0; i < stateMarks.Length; i++)
        {
            stateMarks[i].SetActive(i == (int)shuttle.state);
        }
    }
}
