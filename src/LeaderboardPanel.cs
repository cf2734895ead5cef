/*
 * Shows the PvP league leaderboard with three tabs (league, friends, fleetmates), the player's own
 * entry, neighbouring league info, daily battle progress and a relegation countdown. The league
 * board is cached in _leaderboard and refetched on entry only when missing or stale; other code
 * can also hand one in through OfferLeaderboard. Friend and fleetmate rankings are requested
 * lazily when their tab is chosen and dropped on exit. All three sources feed one virtual list
 * through UpdateRankings, which chooses by _mode, while Update ticks twice a second to refresh the
 * countdown and re-enable the action button after the daily reset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;

public class LeaderboardPanel : UIPanel
{
    // Attach to button
    public Button closeBtn;
    public Button actionBtn;

    public TextMeshProUGUI battlesCompletedTxt;
    public Slider battlesCompletedSlider;

    // Attach to text field
    public TextMeshProUGUI timerTxt;
    public TextMeshProUGUI nextRankTxt;

    // The parent component we want to fill with the leaderboard
    public AbstractVirtualList rankingsList;
    /// <summary>
    /// Index 0 shows the next league, 1 the current and 2 the previous; PopulateLeagueInfo and
    /// UpdateTimerText rely on this order.
    /// </summary>
    public LeagueInfoItem[] leagueInfo;
    public LeaderboardListItem myLeaderboard;

    // Collection of buttons
    public Button[] leaderboardTabs;
    public Sprite selectedTabImage;
    public Sprite otherTabImage;

    public TextMeshProUGUI listTitleTxt;

    public CanvasGroup relegationCanvas;
    public TextMeshProUGUI leagueTabTxt;

    /// <summary>
    /// Kept across exits, so a board that is not yet stale is reused on the next entry.
    /// </summary>
    private Pvp.LeagueLeaderboard _leaderboard;
    /// <summary>
    /// Null means not yet fetched; cleared on exit, so the next visit requests fresh data.
    /// </summary>
    private Pvp.InterleagueLeaderboardEntry[] _friends;
    private Pvp.InterleagueLeaderboardEntry[] _fleetmates;

    /// <summary>
    /// Values double as tab indices: UpdateSelectedTab compares the mode's integer value with each
    /// button's index, so leaderboardTabs must be ordered League, Friends, Fleetmates.
    /// </summary>
    private enum Mode { League, Friends, Fleetmates };
    private Mode _mode;

    // Display the panel in a high layer.
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    void Start()
    {
        // Setup button actions
        leaderboardTabs[0].onClick.AddListener(delegate { ShowLeague(); });
        leaderboardTabs[1].onClick.AddListener(delegate { ShowFriends(); });
        leaderboardTabs[2].onClick.AddListener(delegate { ShowFleetmates(); });
    }

    public static void Show()
    {
        UIMgr.Instance.GotoPanel(typeof(LeaderboardPanel));
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        // Every entry starts on the League tab.
        _mode = Mode.League;

        // Set the action on the close leaderboard button
        closeBtn.onClick.AddListener(delegate { Close(); });
        // These listeners are added on each entry and removed in OnExit, so they don't pile up
        // across visits.
        actionBtn.onClick.AddListener(delegate
        {
            ShipBattleStartPanel.OpenForPvp();
            Close();
        });

        // The fetch is asynchronous; the calls below first draw from the cached or null board, and
        // OnLeaderboardSuccess redraws when the response arrives.
        if (_leaderboard == null || _leaderboard.ReasonablyStale)
            FetchLeaderboard();
        UpdateBattlesToday();
        UpdateRelegation();
        PopulateLeagueInfo();
        PopulateLeaderboards();
        UpdateNextRankText();
        UpdateTimerText();
        UpdateSelectedTab();
    }

    protected override void OnExit()
    {
        base.OnExit();
        // The cast picks the interleague overload of Set to clear the entry.
        myLeaderboard.Set((Pvp.InterleagueLeaderboardEntry)null);
        _friends = null;
        _fleetmates = null;
        rankingsList.Clear();
        closeBtn.onClick.RemoveAllListeners();
        actionBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Only replaces the cache; an open panel doesn't redraw until its next entry.
    /// </summary>
    public static void OfferLeaderboard(Pvp.LeagueLeaderboard leaderboard)
    {
        var panel = UIMgr.Instance.FindPanel<LeaderboardPanel>();
        if (panel != null)
            panel._leaderboard = leaderboard;
    }

    private void FetchLeaderboard()
    {
        PvpMessages.LeagueRankings(OnLeaderboardSuccess, ErrorPanel.DoStandardError);
    }

    private void OnLeaderboardSuccess(NetMsg.Response response)
    {
        var leaderboard = new Pvp.LeagueLeaderboard();
        response.DeserializeInto("league", leaderboard);
        _leaderboard = leaderboard;
        // A response arriving after the panel closed only updates the cache. The timer is not
        // redrawn here because Update refreshes it within half a second.
        if (Entered)
        {
            UpdateRelegation();
            PopulateLeagueInfo();
            PopulateLeaderboards();
            UpdateNextRankText();
        }
    }

    /// <summary>
    /// Returns true only on an actual change, so re-clicking the current tab neither redraws nor
    /// sends a request.
    /// </summary>
    private bool SetMode(Mode mode)
    {
        var changed = _mode != mode;
        if (changed)
        {
            _mode = mode;
            UpdateRankings();
            UpdateSelectedTab();
        }
        return changed;
    }

    private void UpdateSelectedTab()
    {
        for (var button = 0; button < leaderboardTabs.Length; ++button)
        {
            var image = (int)_mode == button ? selectedTabImage : otherTabImage;
            leaderboardTabs[button].image.sprite = image;
        }
    }

    private void ShowLeague()
    {
        SetMode(Mode.League);
    }

    private void ShowFriends()
    {
        // A request goes out only when switching to this tab with nothing cached.
        if (SetMode(Mode.Friends) && _friends == null)
        {
            PvpMessages.FriendRankings(OnFriendsSuccess, ErrorPanel.DoStandardError);
        }
    }

    private void OnFriendsSuccess(NetMsg.Response response)
    {
        var rankings = new Pvp.InterleagueRankings();
        response.DeserializeInto(rankings);
        // Results arriving after exit are discarded, leaving _friends null so the next visit
        // refetches; the list redraws only if the tab is still selected.
        if (Entered)
        {
            _friends = rankings.rankings;
            if (_mode == Mode.Friends)
                UpdateRankings();
        }
    }

    private void ShowFleetmates()
    {
        if (SetMode(Mode.Fleetmates) && _fleetmates == null)
        {
            PvpMessages.FleetmateRankings(OnFleetmatesSuccess, ErrorPanel.DoStandardError);
        }
    }

    private void OnFleetmatesSuccess(NetMsg.Response response)
    {
        var rankings = new Pvp.InterleagueRankings();
        response.DeserializeInto(rankings);
        if (Entered)
        {
            _fleetmates = rankings.rankings;
            if (_mode == Mode.Fleetmates)
                UpdateRankings();
        }
    }

    private void UpdateTimerText()
    {
        string timeStr = null;
        // The countdown shows only while relegatesIn lies in the future; otherwise both timer
        // texts are cleared with null.
        if (_leaderboard != null && _leaderboard.relegatesIn.IsIncomplete)
        {
            timeStr = _leaderboard.relegatesIn.FormatSecondsFromNow();
        }

        timerTxt.text = timeStr;
        if (leagueInfo[1].infoTimer != null)
            leagueInfo[1].infoTimer.text = timeStr;
    }

    /// <summary>
    /// Returns the default Timestamp when no board is loaded.
    /// </summary>
    public Timestamp RelegatesIn()
    {
        if (_leaderboard == null)
            return default(Timestamp);
        return _leaderboard.relegatesIn;
    }

    // Set values for how many battles completed
    private void UpdateBattlesToday()
    {
        var character = Account.Instance.character;
        var battlesToday = character.PvpBattlesToday;
        var totalBattles = ConfigFromServer.Instance.pvp.battlesPerDay;
        battlesCompletedTxt.text = string.Format("{0}/{1}", battlesToday, totalBattles);
        battlesCompletedSlider.maxValue = totalBattles;
        battlesCompletedSlider.value = battlesToday;
        // For example, 5 of 5 battles disables the button; Update re-enables it once pvpResetAt
        // has passed.
        actionBtn.interactable = battlesToday < totalBattles;
    }

    private void UpdateRelegation()
    {
        relegationCanvas.SetVisible(_leaderboard != null && _leaderboard.Relegating);
    }

    /// <summary>
    /// Seconds accumulated since the last half-second tick.
    /// </summary>
    float time;
    void Update()
    {
        if (Entered)
        {
            time += Time.deltaTime;
            if (time > 0.5f)
            {
                time = 0f;
                UpdateTimerText();

                var character = Account.Instance.character;
                // Battle counts are recomputed only while the button is disabled and the reset
                // time has passed.
                if (!actionBtn.interactable && character.pvpResetAt.IsComplete)
                    UpdateBattlesToday();
            }
        }
    }

    private void UpdateNextRankText()
    {
        nextRankTxt.text = NextRankText();
    }

    /// <summary>
    /// Splits the board into thirds. For example, size 30 gives mo1 10 and mo2 20: rank 25 with a
    /// lower league yields PvpLeagueAchieveStay with 20, rank 15 with a higher league yields
    /// PvpLeagueAchieveUp with 10, and rank 8 yields PvpLeagueMaintainUp. A player absent from the
    /// board counts as size + 1, below every listed rank.
    /// </summary>
    private string NextRankText()
    {
        if (_leaderboard == null || _leaderboard.size == 0)
            return null;

        int mo1 = _leaderboard.size / 3; // Top of middle leaugue
        int mo2 = 2 * _leaderboard.size / 3; // Top of lowest leaugue
        int rank = _leaderboard.player != null ? _leaderboard.player.rank : _leaderboard.size + 1;

        // Being in the bottom third outranks any promotion message.
        if (_leaderboard.prevLeague != null)
        {
            if (rank > mo2)
                return LanguageManager.Get("PvpLeagueAchieveStay", mo2);
        }
        if (_leaderboard.nextLeague != null)
        {
            if (rank > mo1)
                return LanguageManager.Get("PvpLeagueAchieveUp", mo1);
            else if (rank <= mo1)
                return LanguageManager.Get("PvpLeagueMaintainUp", mo1);
        }
        // Reached only when there is no higher league.
        if (_leaderboard.prevLeague != null)
        {
            if (rank <= mo2)
                return LanguageManager.Get("PvpLeagueMaintainStay", mo2);
        }
        return null;
    }

    private void PopulateLeagueInfo()
    {
        // With no board, each info item gets null and the tab text falls back to "League".
        leagueInfo[1].Set(_leaderboard); // current
        leagueInfo[0].Set(_leaderboard != null ? _leaderboard.nextLeague : null);
        leagueInfo[2].Set(_leaderboard != null ? _leaderboard.prevLeague : null);
        leagueTabTxt.text = _leaderboard != null ? _leaderboard.name : "League";
    }

    private void SetRankings(Pvp.LeaderboardEntry[] rankings)
    {
        // A null source empties the list.
        if (rankings != null)
            rankingsList.SetSource(new VirtualList.SimpleSource<Pvp.LeaderboardEntry, LeaderboardListItem>(rankings));
        else
            rankingsList.SetSource(null);
    }

    private void SetInterleagueRankings(Pvp.InterleagueLeaderboardEntry[] rankings)
    {
        if (rankings != null)
            rankingsList.SetSource(new VirtualList.SimpleSource<Pvp.InterleagueLeaderboardEntry, LeaderboardListItem>(rankings));
        else
            rankingsList.SetSource(null);
    }

    private void PopulateLeaderboards()
    {
        // While relegating, the player's entry and the list stay hidden and UpdateRelegation shows
        // the relegation canvas instead.
        if (_leaderboard == null || _leaderboard.Relegating)
        {
            myLeaderboard.Hide();
            SetRankings(null);
            return;
        }

        myLeaderboard.Set(_leaderboard.player);
        UpdateRankings();
    }

    private void UpdateRankings()
    {
        // Friend and fleetmate data may still be null while their request is pending, which shows
        // an empty list.
        switch (_mode)
        {
            case Mode.League:
                SetRankings(_leaderboard != null ? _leaderboard.rankings : null);
                break;
            case Mode.Friends:
                SetInterleagueRankings(_friends);
                break;
            case Mode.Fleetmates:
                SetInterleagueRankings(_fleetmates);
                break;
        }
    }
}
