/*
 * Full-screen panel for fusing two crew members. Open builds the selectable list with the target
 * crew first and must run before the panel is entered, because OnEnter reads that list. OnEnter
 * wires two slot pickers whose arrows cycle through the list without letting both slots hold the
 * same crew. Every change refreshes the predicted level and rarity and enables fusion only when
 * both crew are active and idle. Confirming sends the fuse request, plays a short animation, then
 * closes the panel and reopens the details of the resulting crew.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

public class FusionPanel : UIPanel {
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    public Button closeBtn;
    public BuyButton fusionBtn;

    public FusionCrew first;
    public FusionCrew second;

	public TextMeshProUGUI resultLevelText;
	public RarityDisplay resultRarityDisplay;

    /// <summary>
    /// Candidate crew with the target at index 0; null between exit and the next Open.
    /// </summary>
    private List<Crew> _elligibleCrew;
    private Crew _contextCrew;


	public ParticleSystem fusionParticle;
	public GameObject sparkleAnimation;

	public CanvasGroup[] groupsToFade;
	public RectTransform resultsBox;

    /// <summary>
    /// Captured once in Start so Open can undo the move and scale left by a previous fusion
    /// animation.
    /// </summary>
    private Vector3 resultsBoxStartPos;

    void Start () {
        resultsBoxStartPos = resultsBox.localPosition;
    }

	/// <summary>
	/// Needs at least one source crew so the list holds two entries for the two slots. The first
	/// slot starts on the target and the second on the first source.
	/// </summary>
	public void Open(Crew targetCrew, List<Crew> sourceCrew) {
        if (sourceCrew.Count < 1) {
            throw new System.Exception("No valid crew found for fusion.");
        }
        _contextCrew = targetCrew;
        _elligibleCrew = new List<Crew>(sourceCrew);
        _elligibleCrew.Insert(0, _contextCrew);

        first.listIndex = 0;
        first.card.crew = _elligibleCrew[0];
        second.listIndex = 1;
        second.card.crew = _elligibleCrew[1];

        for (int i = 0; i < groupsToFade.Length; i++) {
            groupsToFade[i].SetVisible(true);
        }

        resultsBox.localPosition = resultsBoxStartPos;
        resultsBox.localScale = Vector3.one;
	}

	protected override void OnEnter() {
		base.OnEnter();
		sparkleAnimation.SetActive (true);

        closeBtn.onClick.AddListener(OnClose);

        fusionBtn.button.interactable = true;
        fusionBtn.button.onClick.AddListener(FuseCrew);

        // With exactly two candidates, a step always lands on the other slot's crew and is then
        // skipped back to the same one. The arrows are therefore enabled only when there are three
        // or more candidates.
        first.leftBtn.interactable = _elligibleCrew.Count > 2;
        first.rightBtn.interactable = _elligibleCrew.Count > 2;
        second.leftBtn.interactable = _elligibleCrew.Count > 2;
        second.rightBtn.interactable = _elligibleCrew.Count > 2;

        first.leftBtn.onClick.AddListener(() => { OnCrewChange(first, second, -1); });
        first.rightBtn.onClick.AddListener(() => { OnCrewChange(first, second, 1); });
        first.actionBtn.onClick.AddListener(() => { OnCrewAction(first); });
        second.leftBtn.onClick.AddListener(() => { OnCrewChange(second, first, -1); });
        second.rightBtn.onClick.AddListener(() => { OnCrewChange(second, first, 1); });
        second.actionBtn.onClick.AddListener(() => { OnCrewAction(second); });
        
        // A zero step fills in each slot's status text and the result preview without moving its
        // index.
        OnCrewChange(first, second, 0);
        OnCrewChange(second, first, 0);
    }

    protected override void OnExit() {
		base.OnExit ();
        closeBtn.onClick.RemoveAllListeners();
        fusionBtn.button.onClick.RemoveAllListeners();
			
		sparkleAnimation.SetActive (false);

        first.leftBtn.onClick.RemoveAllListeners();
        first.rightBtn.onClick.RemoveAllListeners();
        first.actionBtn.onClick.RemoveAllListeners();
        first.card.crew = null;

        second.leftBtn.onClick.RemoveAllListeners();
        second.rightBtn.onClick.RemoveAllListeners();
        second.actionBtn.onClick.RemoveAllListeners();
        second.card.crew = null;

        _elligibleCrew = null;
        fusionParticle.Stop();
    }

    /// <summary>
    /// The context crew is copied and cleared before the details panel is reopened with it.
    /// </summary>
    private void OnClose() {
        Close();

        // Go back to the details (we need to make sure the details panel
        // stored the crew ahead of time).
        Crew ctx = _contextCrew;
        _contextCrew = null;
        CrewDetailsPanel.Open(ctx);
    }

	private void FuseCrew() {
        // The confirmation wording depends only on the second crew's rarity, with a separate
        // message from rarity 3 upward.
        string message = (second.card.crew.rarity < 3) ? "FuseCrewStandardMessage" : "FuseCrewHighRarityMessage";
        ConfirmationPopupPanel.Build()
        .TMessage(message, second.card.crew.name, ExpectedRarity(), second.card.crew.maxRarity, ExpectedLevel())
        .TTitle("FuseCrewTitle")
        .ConfirmText(LanguageManager.Get("FuseAction"))
        .UseBigConfirm(true)
        .OnConfirm(() => {
            fusionBtn.button.interactable = false;
            CrewMessages.Fuse(first.card.crew.id, second.card.crew.id, request => {
                StartCoroutine(AnimateFusion());
            },
            error => {
                // On failure the button is enabled again only if both crew are still active and
                // idle, the same rule AfterCrewChange uses.
                fusionBtn.button.interactable = first.card.crew.ActiveIdle && second.card.crew.ActiveIdle;
                ErrorPanel.DoStandardError(error);
            });
        })
        .Show();
    }

    private IEnumerator AnimateFusion() {
        // Looks up the first crew's id and falls back to the second's, so whichever of the two ids
        // the character still has becomes the crew whose details open afterwards.
        _contextCrew = Account.Instance.character.FindCrew(first.card.crew.id);
        _contextCrew = _contextCrew ?? Account.Instance.character.FindCrew(second.card.crew.id);

        fusionParticle.Play();
        for (int i = 0; i < groupsToFade.Length; i++) {
            groupsToFade[i].DOVisible(false, 1.5f);
        }
        resultsBox.DOAnchorPos(new Vector2(0f, 25f), 1.5f).SetEase(Ease.OutSine);
        resultsBox.DOScale(2.0f, 1.5f).SetEase(Ease.OutSine);

        // Fading and the results-box tweens take 1.5 seconds; the panel closes after 3.
        yield return new WaitForSeconds(3f);
        OnClose();
    }

    private void OnCrewChange(FusionCrew crew, FusionCrew otherCrew, int direction) {
        crew.listIndex += direction;
        // Wraps the index into 0..Count-1, including negative values. With 4 candidates, 0
        // stepping by -1 gives -1 % 4 = -1, then (-1 + 4) % 4 = 3.
        crew.listIndex = ((crew.listIndex % _elligibleCrew.Count) + _elligibleCrew.Count) % _elligibleCrew.Count;
        // Skip the crew shown in the other slot so the same crew is not picked twice.
        if (crew.listIndex == otherCrew.listIndex) {
            // Recursing with the same direction steps once more past the other slot's crew. With 4
            // candidates, first at 2 stepping +1 while second holds 3 lands on 0.
            OnCrewChange(crew, otherCrew, direction);
        } else {
            crew.card.crew = _elligibleCrew[crew.listIndex];
            // Crew on a shuttle show the action button that leads to their shuttle. Other crew
            // show a battle-station or available status, and the button is hidden.
            if (crew.card.crew.ActiveStatus == CrewActiveStatus.OnShuttle) {
                crew.actionBtn.gameObject.SetActive(true);
                crew.statusText.text = LanguageManager.Get("FusionPanel_StatusShuttle");
            } else {
                bool battleStation = (crew.card.crew.PassiveStatus == CrewPassiveStatus.InBattleStation);
                string statusKey = battleStation ? "FusionPanel_StatusBattleStation" : "FusionPanel_StatusAvailable";
                crew.statusText.text = LanguageManager.Get(statusKey);
                crew.actionBtn.gameObject.SetActive(false);
            }

            AfterCrewChange();
        }
    }

    /// <summary>
    /// Does nothing unless the crew is on a shuttle with a matching adventure. In that case the
    /// panel closes; an in-process shuttle then opens in the shuttle panel, a completed one opens
    /// the shuttle bay, and any other state only closes the panel.
    /// </summary>
    private void OnCrewAction(FusionCrew crew) {
        if (crew.card.crew.ActiveStatus == CrewActiveStatus.OnShuttle) {
            Shuttle shuttle = Account.Instance.character.FindShuttleAdventureOccupyingCrew(crew.card.crew);
            if (shuttle != null) {
                OnClose();
                if (shuttle.state == Shuttle.State.InProcess)
                {
                    ShuttlePanel shuttlePanel = UIMgr.Instance.FindPanel<ShuttlePanel>();
                    shuttlePanel.SetShuttle(shuttle);
                    UIMgr.Instance.GotoPanel(typeof(ShuttlePanel));
                }
                else if (shuttle.state == Shuttle.State.Completed)
                {
                    UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
                }
            }
        }
    }

    /// <summary>
    /// The fused crew is shown at the higher of the two levels; for example, 10 and 7 give 10.
    /// </summary>
    private int ExpectedLevel() {
		return Mathf.Max (first.card.crew.level, second.card.crew.level);
	}

	/// <summary>
	/// Predicted rarity is one above the higher of the two; for example, rarities 2 and 3 give 4.
	/// </summary>
	private int ExpectedRarity() {
		return Mathf.Max (first.card.crew.rarity, second.card.crew.rarity) + 1;
	}

	private void AfterCrewChange() {
		resultLevelText.text = LanguageManager.Get ("FusionPanel_ResultLevel", ExpectedLevel ().ToString ());
        // The rarity cap shown comes from the first slot's crew.
        resultRarityDisplay.SetRarity(ExpectedRarity(), first.card.crew.maxRarity);

        fusionBtn.Set (LanguageManager.Get ("FuseAction"));
        fusionBtn.button.interactable = first.card.crew.ActiveIdle && second.card.crew.ActiveIdle;
	}

    /// <summary>
    /// Serializable so each slot's widgets can be assigned in the inspector; listIndex is runtime
    /// state and is hidden there.
    /// </summary>
    [System.Serializable]
    public class FusionCrew {
        public CrewCard card;
        public Button leftBtn;
        public Button rightBtn;
        public TextMeshProUGUI statusText;
        public Button actionBtn;

        [HideInInspector]
        public int listIndex;
    }
}
