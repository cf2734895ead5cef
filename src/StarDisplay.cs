using UnityEngine;

/// <summary>
/// One mastery star, shown earned or not.
/// </summary>
public class StarDisplay : MonoBehaviour
{
    public GameObject earned;
    public GameObject unearned;

    public void SetActive(bool active)
    {
        earned.SetActive(active);
        if (unearned != null)
        {
            unearned.SetActive(!active);
        }
    }
}
