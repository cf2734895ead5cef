/*
 * Toggles the mini chat open and closed from one button by firing the matching Animator trigger.
 * The open flag flips after each click, so the next click fires the other trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SocialHUD : MonoBehaviour
{

    public Button expandButton;

    private bool isOpen = false;
    private Animator ani;

    void Start()
    {
        this.expandButton.onClick.AddListener(OnExpandClick);
        this.ani = GetComponent<Animator>();

    }

    void OnExpandClick()
    {
        if (this.isOpen)
        {
            CloseMiniChat();
        }
        else
        {
            OpenMiniChat();
        }
        this.isOpen = !this.isOpen;
    }

    void OpenMiniChat()
    {
        this.ani.SetTrigger("openMiniChat");
    }

    void CloseMiniChat()
    {
        this.ani.SetTrigger("closeMiniChat");
    }
}
