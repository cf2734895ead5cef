/*
 * Drives one row of the shuttle bay list. ShowShuttle stores a shuttle and redraws the row.
 * UpdateShuttleStateDisplay picks groups, texts and colours for the revealed, in-process or
 * completed state, and for the first two it starts a coroutine that refreshes the countdown every
 * second. When the countdown reaches zero the row redraws its state, and an expired revealed
 * shuttle hides its own row. OnButtonClicked opens the shuttle panel or claims a completed
 * shuttle, and a row with no shuttle opens transmissions instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShuttleListItem : MonoBehaviour
{
    public TextMeshProUGUI missionTitle;
    public TextMeshProUGUI expirationTimerText;
    public TextMeshProUGUI timerTitleText;
    public Image titleBar;
    public WebSprite factionIcon;
    public Image bgBorder;
    public Button actionButton;
    public TextMeshProUGUI actionButtonText;
    public CanvasGroup timerGroup;
    public CanvasGroup progressGroup;
    public CanvasGroup availableGroup;
    public CanvasGroup completeGroup;
    public ParticleSystem shuttleParticle;
    public WebSprite transmissionIcon;

    public Color shuttleAvailableColor;
    public Color shuttleOutColor;
    public Color shuttleInButtonColor;
    public Color shuttleOutButtonColor;

    public Animation shuttleidleAnimation;

    private Shuttle _shuttle;
    private Faction _faction;
    private Coroutine _timeRemainingCoroutine;
    private bool _updateTime;

    /// <summary>
    /// ShowShuttle may run before Start, so the faction icon is also set here when a faction is
    /// already known.
    /// </summary>
    private void Start()
    {
        actionButton.onClick.AddListener(OnButtonClicked);

        if (this._faction != null)
            factionIcon.ImageRef = this._faction.icon;
        
        // With no countdown running, the loop flag starts cleared; StartTimeRemainingCoroutine
        // sets it again.
        if (_timeRemainingCoroutine == null)
            this._updateTime = false;

    }

    /// <summary>
    /// Stops the countdown and particles while the row is hidden; OnEnable redraws the state, which
    /// restarts the countdown for the states that need it.
    /// </summary>
    private void OnDisable()
    {
        CancelTimeRemainingCoroutine();
        shuttleParticle.Stop();
    }

    private void OnEnable()
    {
        UpdateShuttleStateDisplay();
    }

    /// <summary>
    /// Expects a shuttle whose adventure returns a faction, since the faction's icon is read at
    /// once.
    /// </summary>
    public void ShowShuttle(Shuttle shuttle)
    {

        _shuttle = shuttle;
        _faction = _shuttle.shuttleAdventure.GetFaction();
        factionIcon.ImageRef = this._faction.icon;

        UpdateShuttleStateDisplay();
        UpdateTimerDisplay();
    }

    private void UpdateShuttleStateDisplay()
    {

        // Cancelled first so that only one countdown runs; the states below restart it if they
        // need it.
        CancelTimeRemainingCoroutine();

        if (_shuttle != null)
        {
            ColorBlock colors = actionButton.colors;

            switch (_shuttle.state)
            {
                case Shuttle.State.Revealed:

                    //if the timer has run out, it needs disabling.
                    if (_shuttle.expires_in.SecondsFromNow <= 0f)
                    {
                        // Hiding the row runs OnDisable, which stops the countdown and the
                        // particles.
                        gameObject.SetActive(false);
                    }
                    else
                    {

                        UIExtensions.SetVisible(availableGroup, true);
                        UIExtensions.SetVisible(completeGroup, false);
                        UIExtensions.SetVisible(progressGroup, false);
                        UIExtensions.SetVisible(timerGroup, true);

                        this.timerTitleText.text = LanguageManager.Get("Expires");

                        this.missionTitle.text = _shuttle.name;
                        this.missionTitle.color = Color.black;
                        actionButtonText.text = LanguageManager.Get("AssignCrew");

                        colors.normalColor = this.shuttleInButtonColor;
                        actionButton.colors = colors;

                        bgBorder.color = this.shuttleAvailableColor;
                        titleBar.color = this.shuttleAvailableColor;

                        // Unity cannot start a coroutine on an inactive object, so the countdown
                        // starts only while this row is active and enabled; OnEnable covers the
                        // other case.
                        if (isActiveAndEnabled)
                        {
                            StartTimeRemainingCoroutine();
                        }
                    }

                    break;
                case Shuttle.State.InProcess:
                    UIExtensions.SetVisible(availableGroup, false);
                    UIExtensions.SetVisible(completeGroup, false);
                    UIExtensions.SetVisible(progressGroup, true);
                    UIExtensions.SetVisible(timerGroup, true);

                    this.timerTitleText.text = LanguageManager.Get("FreeIn");

                    this.missionTitle.text = LanguageManager.Get("InProgress");
                    this.missionTitle.color = Color.white;

                    actionButtonText.text = LanguageManager.Get("ViewMission");
                    colors.normalColor = this.shuttleOutButtonColor;
                    actionButton.colors = colors;

                    // The particle plays only while the shuttle is out.
                    shuttleParticle.Play();

                    bgBorder.color = this.shuttleOutColor;
                    titleBar.color = this.shuttleOutColor;

                    if (isActiveAndEnabled)
                    {
                        StartTimeRemainingCoroutine();
                    }

                    break;
                // Completed rows run no countdown and stop the particle.
                case Shuttle.State.Completed:
                    UIExtensions.SetVisible(availableGroup, false);
                    UIExtensions.SetVisible(completeGroup, true);
                    UIExtensions.SetVisible(progressGroup, false);
                    UIExtensions.SetVisible(timerGroup, false);

                    this.missionTitle.text = LanguageManager.Get("Done");
                    this.missionTitle.color = Color.black;
                    actionButtonText.text = LanguageManager.Get("CompleteShuttle");
                    colors.normalColor = shuttleInButtonColor;
                    actionButton.colors = colors;

                    bgBorder.color = this.shuttleAvailableColor;
                    titleBar.color = this.shuttleAvailableColor;

                    shuttleParticle.Stop();


                    break;
            }
        }
        else
        {
            CancelTimeRemainingCoroutine();
        }
    }

    private void UpdateTimerDisplay()
    {
        if (_shuttle != null)
        {
            // Both timed states count down to expires_in. At zero the running countdown ends and
            // the state is redrawn, which hides a revealed row.
            if (_shuttle.expires_in.SecondsFromNow > 0f)
            {
                this.expirationTimerText.text = _shuttle.expires_in.FormatSecondsFromNow();
            }
            else
            {
                CancelTimeRemainingCoroutine();
                UpdateShuttleStateDisplay();
            }
        }
    }

    public void OnButtonClicked()
    {
        // Expects the shuttle bay panel to exist; its faction highlights are reset on every click.
        ShuttleBayPanel sbp = UIMgr.Instance.FindPanel<ShuttleBayPanel>();
        sbp.ResetFactionFocusHighlights();

        if (_shuttle != null)
        {
            switch (_shuttle.state)
            {
                case Shuttle.State.Revealed:

                    // Revealed and in-process shuttles both open the shuttle panel on this
                    // shuttle.
                    ShuttlePanel p = UIMgr.Instance.FindPanel<ShuttlePanel>();
                    p.SetShuttle(_shuttle);
                    UIMgr.Instance.GotoPanel(typeof(ShuttlePanel));
                    
                    break;

                case Shuttle.State.InProcess:

                    p = UIMgr.Instance.FindPanel<ShuttlePanel>();
                    p.SetShuttle(_shuttle);
                    UIMgr.Instance.GotoPanel(typeof(ShuttlePanel));
                    
                    break;

                case Shuttle.State.Completed:

                    // The rewards panel opens from the response, but the particle stops and the
                    // bay panel closes right away without waiting for that response.
                    _shuttle.Complete((Shuttle.CompleteResponse result) =>
                    {
                        RewardsPanel.Build()
                                .Crew(result.shuttle_results.crew.ToArray())
                                .Rewards(result.rewards)
                                .Success(result.shuttle_results.success)
                                .NarrativeText(result.shuttle_results.message)
                                .Show();
                                                          
                    });

                    shuttleParticle.Stop();

                    UIMgr.Instance.ClosePanel<ShuttleBayPanel>();

                    break;
            }
        }
        else
        {
            // With no shuttle, the row serves as the way into the bay's transmissions.
            UIMgr.Instance.FindPanel<ShuttleBayPanel>().ShowTransmissions();
        }
    }

    private void StartTimeRemainingCoroutine()
    {
        // Cancelling first keeps at most one countdown coroutine per row.
        CancelTimeRemainingCoroutine();
        this._updateTime = true;
        _timeRemainingCoroutine = StartCoroutine(TimeRemainingCoroutine());
    }

    private void CancelTimeRemainingCoroutine()
    {
        if (_timeRemainingCoroutine != null)
        {
            StopCoroutine(_timeRemainingCoroutine);
            _timeRemainingCoroutine = null;
        }
    }

    protected IEnumerator TimeRemainingCoroutine()
    {
        // Loops while _updateTime is set and updates the text once a second;
        // CancelTimeRemainingCoroutine stops it from outside through StopCoroutine.
        while (_updateTime)
        {
            yield return Yielders.Seconds(1f);
            UpdateTimerDisplay();
        }
    }
}
