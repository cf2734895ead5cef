/*
 * Popup that shows the name of one reward and closes itself after autoCloseDelay seconds or when
 * the close button is pressed. Set stores the reward and a ConflictChallengeResult, whose Outtro
 * runs when the panel exits.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// For showing a single item as a reward type, whether an item, title, or ship type
/// </summary>
public class SingleRewardsPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

    public TextMeshProUGUI rewardName;
    public Image itemImage;
    public Image itemBg;
    public Button closeBtn;
    public Image glowEffect;

    public GameObject itemHolder;
    public GameObject rewardsHolder;

    public CanvasGroup rewardGroup;

    public float autoCloseDelay;

    private Reward reward;
    private ConflictChallengeResult callOnClose;

    private void Start()
    {
        closeBtn.onClick.AddListener(() =>
        {
            Close();
        });
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        // The auto-close timer starts each time the panel enters, so autoCloseDelay counts from
        // entry.
        StartCoroutine( CloseSelf() );
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    IEnumerator CloseSelf()
    {
        yield return new WaitForSeconds( autoCloseDelay );

        Close();
        //Outtro is called on exit, no need here
    }

    protected override void OnExit()
    {
        base.OnExit();

        // The reference is cleared after use, so Outtro runs at most once for each Set call.
        if ( callOnClose != null )
        {
            callOnClose.Outtro();
            callOnClose = null;
        }
    }

    public void Set( Reward rewardObj, ConflictChallengeResult onClosePanel )
    {
        reward = rewardObj;

        rewardName.text = reward.name;

        callOnClose = onClosePanel;
    }

}
