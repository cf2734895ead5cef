using UnityEngine;
using UnityEngine.UI;

public class TopMenu : MonoBehaviour
{

    private Animator menuAnimator;

    // Start is called before the first frame update
    void Start()
    {
        this.menuAnimator = GetComponent<Animator>();
    }

    public void OpenMenu()
    {
        this.menuAnimator.SetTrigger("enter");
    }

    public void CloseMenu()
    {
        this.menuAnimator.SetTrigger("exit");
    }
}
