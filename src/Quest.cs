/*
 * Holds a quest record read through IStreamSerializer and drives how the player starts or reopens
 * it. QuestFactory picks the subclass from the quest_type string, and each subclass Serialize
 * reads the base fields before its own. TravelAndResume and TravelAndResumeNoConfirm decide
 * whether travel comes first. Resume sends the start request when needed, runs ShowIntro and ends
 * in OpenUI, whose result reaches the caller's callback. Subclasses change behaviour by overriding
 * OpenUI, ShowIntro, AllowOpenAnywhere, CanRedeemAt and CanOpenBeforeStartResponse, and all quests
 * share the static list that CanOpenUI checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static JsonSerializable;
using UnityEngine;

public class Quest : NetMsg.RootObject, ISerializable
{
    /// <summary>
    /// Static, so one list serves every Quest instance. DisableAutoOpen appends to it and CanOpenUI
    /// rejects any quest whose symbol is in it. Duplicate entries are allowed and make no
    /// difference to Contains.
    /// </summary>
    static List<string> autoOpenDisabledList = new List<string>();
    
    /// <summary>
    /// Invalid (-1) is the starting value of MasteryProgress.masteryUnlocked, and OnResumeComplete
    /// always opens the UI at Standard.
    /// </summary>
    public enum MasteryLevel {
        Invalid = -1,
        Standard = 0,
        Elite = 1,
        Epic = 2,
    }

    /*
     * The type of the quest, which decides the subclass that QuestFactory creates.
     */
    public enum QuestType {
        /// <summary>
        /// QuestFactory converts the quest_type text with Enum.Parse, which accepts these names or
        /// a numeric string, so renaming a member changes which data it accepts. Invalid, and any
        /// value with no case in the factory, produces a null quest.
        /// </summary>
        ConflictQuest = 0,
        NarrativeQuest = 1,
        GatherQuest = 2,
        ShipBattleQuest = 3,
        AnimationQuest = 4,
        Invalid = 999
    }

    /*
     * The status of the quest, e.g. is it active, complete, etc.
     */
    public enum Status
    {
        /// <summary>
        /// Serialize compares this value before and after reading it to raise the quest-changed
        /// event, and AfterDelete forces Completed.
        /// </summary>
        Unstarted = 0,
        Started = 1,
        Completed = 2
    }

    public QuestType type;      // Determines quest type; need to have this during construction
                                // so we can spin up the right subclass

    public int id;              // Unique ID of the quest

    public string symbol;       // Named identifier of a quest

    public string name;         // Human readable name of the quest

    public string action;       // Action text of the quest

    public string placeSymbol;  // Location the mission takes place

    public Status status;       // Current status of the mission

    public ImageRef notifier_icon; // icon to show in captains map when this quest is being offered

    /// <summary>
    /// When not null, Resume plays it alongside the start request and ShipBattleQuest shows it as a
    /// confirmation screen.
    /// </summary>
    public Conflict.Intro intro;
    
    /// <summary>
    /// A comma-separated path whose entries NarrativeQuest treats as screen ids; see
    /// GetCurrentQuestScreenId.
    /// </summary>
    public string current_quest_path;

    /*
     * If present, the current node of active missions.
     */
    [NonSerialized]
    public Mission mission;

    /// <summary>
    /// Creates an empty instance of the subclass named by dict["quest_type"]; the caller must still
    /// fill it, for example through Serialize. A missing key throws KeyNotFoundException. A
    /// non-string value becomes null through the as cast, which makes Enum.Parse throw, and an
    /// unknown name throws ArgumentException. For example, "GatherQuest" gives a new GatherQuest
    /// whose fields all hold defaults.
    /// </summary>
    public static Quest QuestFactory(IDictionary<string, object> dict)
    {
        Quest quest = null;
        QuestType type = (QuestType)Enum.Parse(typeof(QuestType), dict["quest_type"] as string);
        
        // Parsed values with no case, such as Invalid (from "Invalid" or "999"), fall through and
        // the method returns null, so callers must handle a null quest.
        switch(type)
        {
        case QuestType.ConflictQuest:
            quest = new Conflict.ConflictQuest();
            break;
        case QuestType.NarrativeQuest:
            quest = new NarrativeQuest();
            break;
        case QuestType.GatherQuest:
            quest = new GatherQuest();
            break;
        case QuestType.ShipBattleQuest:
            quest = new ShipBattleQuest();
            break;
        case QuestType.AnimationQuest:
            quest = new AnimationQuest();
            break;
        }
        
        return quest;
    }

    /*
     * Serializes the top-level information for the quest.
     */
    public virtual void Serialize(IStreamSerializer s)
    {
        // Read first so that the type is known before the rest; each key string below must match
        // the names in the data being read.
        s.SerializeEnum("quest_type", ref type);
        s.Serialize("id", ref id);
        s.Serialize("symbol", ref symbol);
        s.Serialize("name", ref name);
        s.Serialize("action", ref action);
        s.Serialize("place", ref placeSymbol);
        // Captured before the status field is read so that a change can be detected afterwards.
        // For example, a stored Started followed by an incoming Completed dispatches one
        // quest-changed event, while an unchanged status dispatches none.
        Status oldStatus = status;
        s.SerializeEnum("status", ref status);
        s.Serialize("notifier_icon", ref notifier_icon);
        s.Serialize("intro", ref intro);
        s.Serialize("current_quest_path", ref current_quest_path);
        if (oldStatus != status) {
            Character.DispatchQuestChangedEvent();
        }
        // For subclasses this call happens before their own fields are read, and each subclass
        // Serialize calls AfterLoad again once its fields are in, so AfterLoad runs twice per
        // subclass load.
        AfterLoad();
    }
    
    /// <summary>
    /// Marks the quest Completed once it is deleted, so CanOpenUI and the base CanRedeemAt both
    /// return false for it afterwards.
    /// </summary>
    public override void AfterDelete() {
        base.AfterDelete();
        status = Status.Completed;
    }

    /// <summary>
    /// A quest with no place can be resumed wherever the character is. The travel methods skip
    /// travel when this returns true, and GatherQuest always returns true.
    /// </summary>
    public virtual bool AllowOpenAnywhere()
    {
        return placeSymbol == null;
    }

    /// <summary>
    /// The value is compared against quest symbols in CanOpenUI, so a quest is blocked only when
    /// the string passed here equals its symbol.
    /// </summary>
    public static void DisableAutoOpen(string questId)
    {
        autoOpenDisabledList.Add(questId);
    }
    
    /// <summary>
    /// Starts the quest if needed and opens its UI, passing OpenUI's result to onComplete. For an
    /// Unstarted quest a start request is always sent. Subclasses that may open early open at once.
    /// A quest with an intro plays it while the request is in flight and joins both through
    /// PendingQuestStart. Any other quest waits for the success response. A started or completed
    /// quest sends no request and goes straight to ShowIntro, then to OpenUI.
    /// </summary>
    public void Resume(Action<bool> onComplete)
    {
        if (status == Status.Unstarted)
        {
            if (CanOpenBeforeStartResponse())
            {
                // The success callback is null, so the UI opens right after sending, without any
                // response; a failed start is reported only by the error panel.
                MissionMessages.StartQuest(id.ToString(), null, ErrorPanel.DoStandardError);
                OnResumeComplete(onComplete);
            }
            else if (intro != null)
            {
                // PendingQuestStart calls OnResumeComplete only after both the start response and
                // the end of the intro, whichever comes last. The request is sent before the intro
                // starts so that the two overlap.
                var pending = new PendingQuestStart(() => OnResumeComplete(onComplete));
                MissionMessages.StartQuest(id.ToString(), pending.OnStartSuccess, pending.OnStartError);
                ShowIntro(pending.OnClientReady);
            }
            else 
            {
                // onComplete is reached only from the success response; the error handler does not
                // receive it.
                MissionMessages.StartQuest(id.ToString(), response => OnResumeComplete(onComplete), ErrorPanel.DoStandardError);
            }
        }
        else
        {
            // In the base class ShowIntro calls the continuation at once, so this opens the UI
            // immediately.
            ShowIntro(() => OnResumeComplete(onComplete));
        }
    }

    /*
     * Returns true if OpenUI may be called right after the start_quest request is sent,
     * without waiting for its response.
     */
    protected virtual bool CanOpenBeforeStartResponse()
    {
        // The base waits for the response; NarrativeQuest overrides this to return true.
        return false;
    }

    /// <summary>
    /// Only conflict and ship battle quests count as replayable.
    /// </summary>
    public bool isReplayableType()
    {
        return this.type == QuestType.ConflictQuest || this.type == QuestType.ShipBattleQuest;
    }

    /// <summary>
    /// Always opens at Standard mastery and forwards whether OpenUI opened anything; a null
    /// onComplete is allowed.
    /// </summary>
    private void OnResumeComplete(Action<bool> onComplete)
    {
        bool opened = OpenUI(MasteryLevel.Standard);
        if (onComplete != null) {
            onComplete(opened);
        }
    }


    /// <summary>
    /// Resumes at once when the quest can open anywhere or the character is already at placeSymbol.
    /// Otherwise it registers the quest and callback with HUD and sends a navigation request, with
    /// no in-transit check and no confirmation popup. The comparison uses string ==, so a null
    /// location place matches only a null placeSymbol.
    /// </summary>
    public void TravelAndResumeNoConfirm(Action<bool> callback)
    {
        if (AllowOpenAnywhere() ||
            Account.Instance.character.location.place == placeSymbol)
        {
            Resume(callback);
        }
        else
        {
            // Force travel and set a callback to Resume
            HUD.SetQuestPendingTravel(this, callback);
            MissionMessages.NavigateToPlace(placeSymbol, null, ErrorPanel.DoStandardError);
        }
    }

    /// <summary>
    /// Same as the overload above, with no callback.
    /// </summary>
    public void TravelAndResumeNoConfirm()
    {
       TravelAndResumeNoConfirm(null);
    }

    /// <summary>
    /// When the quest can open here, it resumes, unless the ship is in warp or subspace travel; in
    /// that case a popup explains why and the callback gets false on confirm. When the place
    /// differs, a travel confirmation popup is shown: accepting registers the pending travel with
    /// HUD, and declining reports false.
    /// </summary>
    public void TravelAndResume(Action<bool> callback) {
        // A CompareTo result of 0 means the character's place equals placeSymbol. It is evaluated
        // only when AllowOpenAnywhere returns false.
        if (AllowOpenAnywhere() ||
            Account.Instance.character.location.place.CompareTo(placeSymbol) == 0)
        {
            if (TelveVia.SpaceShip.instance.inWarp || TelveVia.SpaceShip.instance.inSubspaceTravel) {
                var builder = ConfirmationPopupPanel.Build()
                    .Title("In transit")
                    .Message("Cannot begin a quest while traveling.")
                    .UseBigConfirm(true);
                // With no callback, the popup simply closes on confirm.
                if (callback != null) {
                    builder.OnConfirm(() => callback(false));
                }
                builder.Show();
            } else {
                // The wrapper only adds a null check before passing on OpenUI's result.
                Resume(success => {
                    if (callback != null) {
                        callback(success);
                    }
                });
            }
        }
        else
        {
            // Looks up placeSymbol in the character's nav map to give the popup its destination.
            NavMap.Place place = FindPlace();
            TravelConfirmationPopup.Build()
                .Destination(place)
                .OnComplete(accepted => {
                    if (accepted)
                    {
                        // Only registers the pending travel with HUD. Unlike
                        // TravelAndResumeNoConfirm, no NavigateToPlace request is sent from here,
                        // and the callback is handed on rather than called.
                        HUD.SetQuestPendingTravel(this, callback);
                    }
                    else if (callback != null)
                    {
                        callback(false);
                    }
                })
                .Show();
        }
    }

    /// <summary>
    /// Hands the quest to its current mission node; does nothing when no mission is set.
    /// </summary>
    public void Continue() {
        if (mission != null) {
            mission.Continue(this);
        }
    }

    /// <summary>
    /// Blocks completed quests and those whose symbol was passed to DisableAutoOpen; any other
    /// quest may open.
    /// </summary>
    public virtual bool CanOpenUI(Quest.MasteryLevel mastery = MasteryLevel.Standard)
    {
        if (status == Status.Completed)
            return false;
        if (autoOpenDisabledList.Contains(symbol))
            return false;

        return true;
    }

    /*
     * Instantiates and seeds appropriate UI for this Quest.
     * 
     * This function is designed to be called repeatedly.
     */
    public virtual bool OpenUI(MasteryLevel mastery = MasteryLevel.Standard)
    {
        // The base opens nothing and only reports whether the quest may open. Every subclass
        // OpenUI calls it first and, when it returns false, returns false without showing a panel.
        return CanOpenUI(MasteryLevel.Standard);
    }

    /// <summary>
    /// The base has no intro and runs next at once, ignoring force; a null next is allowed.
    /// </summary>
    public virtual void ShowIntro(Action next, bool force = false)
    {
        if (next != null) next();
    }
    
    /// <summary>
    /// The base allows redemption at any place until the quest is completed; GatherQuest replaces
    /// this check.
    /// </summary>
    public virtual bool CanRedeemAt(string place) {
        return (status != Status.Completed);
    }
    
    public override string GetObjectTypeName() {
        return "quest";
    }

    /// <summary>
    /// Resolves placeSymbol through the character's nav map.
    /// </summary>
    public NavMap.Place FindPlace() {
        return Account.Instance.character.navMap.FindPlace(placeSymbol);
    }

    /*
     * Quest type containing a list of screens that are shown within the NPE. Each screen corresponds
     * to a mission node and can contain multiple responses.
     */
    public class NarrativeQuest : Quest
    {
        /// <summary>
        /// Screen ids contain s followed by digits, and response ids contain r followed by digits,
        /// as read by GetScreenIndex and GetScreenResponseIds.
        /// </summary>
        private const string SCREEN_PATTERN = @"s(\d+)";
        private const string RESPONSE_PATTERN = @"r(\d+)";

        /// <summary>
        /// Indexed by the number in a screen id, so s0 is screens[0].
        /// </summary>
        public List<NarrativeText> screens = new List<NarrativeText>();
        public List<NarrativeText> captains_log_text = new List<NarrativeText>();
        public List<string> compiled_paths = new List<string>();
        
        /// <summary>
        /// Reads the base quest fields first, then the screen lists.
        /// </summary>
        public override void Serialize(IStreamSerializer s)
        {
            base.Serialize(s);
            s.SerializeList("screens", ref screens);
            s.SerializeList("captains_log_text", ref captains_log_text);
            s.SerializeList("compiled_paths", ref compiled_paths);
            AfterLoad();
        }
        
        public override bool OpenUI(MasteryLevel mastery=MasteryLevel.Standard)
        {
            if (!base.OpenUI(mastery))
                return false;

            MissionResponsePanel.ShowNarrative(this);
            return true;
        }

        /// <summary>
        /// Lets Resume send the start request and open the narrative without waiting for the
        /// response.
        /// </summary>
        protected override bool CanOpenBeforeStartResponse()
        {
            return true;
        }

        /*
         * A quest screen has an id of the form sN, where N is the 0-indexed, inclusive ordinal into
         * this.screens.
         */
        public NarrativeText GetQuestScreenById(string screenId)
        {
            // Throws ArgumentOutOfRangeException when the number is not below screens.Count; a
            // null or empty id gives screens[0]. For example, "s2" returns screens[2].
            int index = GetScreenIndex(screenId);
            return screens[index];
        }

        /*
         * Get the current quest screen's id from current_quest_path, or the empty string if that isn't possible.
         */
        public string GetCurrentQuestScreenId()
        {
            if (current_quest_path == null)
                return string.Empty;
            // Returns the only entry, or otherwise the second-to-last one. For "s0,r1,s1,r0" there
            // are four parts and the result is "s1"; for "s0" it is "s0".
            string[] pathParts = current_quest_path.Split(',');
            return (pathParts.Length == 1) ? pathParts[0] : pathParts[pathParts.Length - 2];
        }

        /// <summary>
        /// Built once and shared by all instances.
        /// </summary>
        static Regex screenRegex = new Regex(SCREEN_PATTERN);
        static Regex responseRegex = new Regex(RESPONSE_PATTERN);

        /*
         * Returns a 0 for an empty string, or the number following 's' in screenId.
         */
        private int GetScreenIndex(string screenId)
        {
            // A null or empty id counts as screen 0.
            if (string.IsNullOrEmpty(screenId))
                return 0;
            // Takes the first s-digits match anywhere in the string, so "s12" gives 12 and "r3s4"
            // gives 4. With no match, Groups[1].Value is empty and int.Parse throws
            // FormatException; more digits than an int holds throw OverflowException.
            Match match = screenRegex.Match(screenId);
            var val = match.Groups[1].Value;
            return int.Parse(val);
        }

        /*
         * Get all the response indices in this screen, if any.
         */
        public List<int> GetScreenResponseIds(string screenId)
        {
            List<int> ids = new List<int>();
            // Collects every r-digits match in order; for example, "s1r0r2" gives [0, 2]. No match
            // gives an empty list, and a null screenId makes Matches throw ArgumentNullException.
            MatchCollection matches = responseRegex.Matches(screenId);
            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                ids.Add(int.Parse(match.Groups[1].Value));
            }
            return ids;
        }
    }

    /// <summary>
    /// A quest that plays animations by key, optionally with subtitle text and cinematic bars, then
    /// sends a completion message.
    /// </summary>
    public class AnimationQuest : Quest
    {
        public string[] animation_keys;
        public string text;
        /// <summary>
        /// Defaults to true, so the bars are shown unless the data sets letterbox to false.
        /// </summary>
        public bool letterbox = true;

        public override void Serialize(IStreamSerializer s)
        {
            base.Serialize(s);
            s.SerializeArray("animation_keys", ref animation_keys);
            s.Serialize("text", ref text);
            s.Serialize("letterbox", ref letterbox);
            AfterLoad();
        }
        
        /// <summary>
        /// After the base check, shows subtitles only when text is non-empty and bars only when
        /// letterbox is set, then starts the animation. The method returns true as soon as the
        /// animation has been triggered.
        /// </summary>
        public override bool OpenUI(MasteryLevel mastery=MasteryLevel.Standard)
        {
            if (!base.OpenUI(mastery))
                return false;

            if (!string.IsNullOrEmpty(text)) {
                UIMgr.Instance.FindPanel<NPESubtitlesPanel>().narrativeText.text = text;
                UIMgr.Instance.TogglePanel(typeof(NPESubtitlesPanel));
            }
            if (letterbox)
                UIMgr.Instance.FindPanel<CinematicBarsPanel>().Open();

            // The callback closes both panels whether or not they were opened, then sends
            // CompleteAnimation, and continues the mission node only after the success response.
            TelveVia.AnimationQuestMgr.instance.TriggerEvent(animation_keys, () => {
                UIMgr.Instance.ClosePanel<CinematicBarsPanel>();
                UIMgr.Instance.ClosePanel<NPESubtitlesPanel>();
                MissionMessages.CompleteAnimation(id, response => {
                    if (mission != null) { Continue(); }
                }, ErrorPanel.DoStandardError);
            }, "cutscene");

            return true;
        }
    }

    /*
     * A quest type that invokes a space combat episode against an opponent.
     */
    public class ShipBattleQuest : Quest
    {
        /// <summary>
        /// A mastery level that also names the opponent fought at that level.
        /// </summary>
        public class Mastery : QuestMastery
        {
            public ShipBattle.OpponentInfo opponent;

            public override void Serialize(IStreamSerializer s)
            {
                base.Serialize(s);
                s.Serialize("opponent", ref opponent);
            }
        }

        public bool locked;
        
        /// <summary>
        /// ShowIntro reads element 0 for its rewards, so this must hold at least one level whenever
        /// an intro is set and shown.
        /// </summary>
        public Mastery[] masteryLevels;

        public override void Serialize(IStreamSerializer s)
        {
            base.Serialize(s);
            s.Serialize("locked", ref locked);
            s.SerializeArray("mastery_levels", ref masteryLevels);
            AfterLoad();
        }
        

        /*
         * Opens the pre-battle panel for this quest.
         */
        public override bool OpenUI(MasteryLevel mastery=MasteryLevel.Standard)
        {
            if (!base.OpenUI(mastery))
                return false;

            ShipBattleStartPanel.OpenForQuest(this, false, mastery);
            return true;
        }
        
        public override void ShowIntro(Action next, bool force = false)
        {
            if (intro != null)
            {
                // base.OpenUI is a non-virtual call to Quest.OpenUI, so it only checks CanOpenUI
                // and does not open the pre-battle panel; force skips that check.
                if (force || base.OpenUI(MasteryLevel.Standard))
                {
                    var confirm = new MissionResponsePanel.ConfirmContext();
                    confirm.speakerImage = intro.portrait;
                    confirm.speakerName = intro.speaker_name;
                    confirm.text = intro.text;
                    confirm.confirmText = intro.response;
                    // Throws if masteryLevels is null or empty.
                    confirm.rewards = masteryLevels[0].rewards;
                    // Confirming runs Quest.ShowIntro, which calls next; until then next is not
                    // called.
                    confirm.onConfirm = () => base.ShowIntro(next, force);
                    confirm.voiceOverBundle = intro.voice_over_bundle;
                    MissionResponsePanel.ShowConfirm(confirm);
                    return;
                }
            }
            
            // Reached when there is no intro, or when the quest may not open and force is false:
            // continues at once.
            base.ShowIntro(next, force);
        }
    }

    /// <summary>
    /// A quest completed by holding enough of certain items and redeeming it at one of the listed
    /// places.
    /// </summary>
    public class GatherQuest : Quest
    {
        public sealed class Demand : ISerializable {
            public string prompt;
            public int     archetypeId;
            public int     count;
            public ItemSource[] sources;

            public void Serialize(IStreamSerializer s) {
                s.Serialize("prompt", ref prompt);
                s.Serialize("archetype_id", ref archetypeId);
                s.Serialize("count", ref count);
                s.SerializeArray("sources", ref sources);
            }

            /// <summary>
            /// True when the character holds at least count items of the archetype; a count of 0 or
            /// less is always met.
            /// </summary>
            public bool MetBy(Character character) {
                return character.GetItemCount(archetypeId) >= count;
            }
        }
        
        /// <summary>
        /// A place where the quest can be redeemed, with its prompt.
        /// </summary>
        public sealed class Destination : ISerializable {
            public string prompt;
            public string place;

            public void Serialize(IStreamSerializer s) {
                s.Serialize("prompt", ref prompt);
                s.Serialize("place", ref place);
            }
        }
        
        public Demand[] demands;
        public Destination[] destinations;

        public override void Serialize(IStreamSerializer s)
        {
            base.Serialize(s);
            s.SerializeArray("demands", ref demands);
            s.SerializeArray("destinations", ref destinations);
            AfterLoad();
        }

        /// <summary>
        /// Gather quests open in place, so both travel methods skip travel for them.
        /// </summary>
        public override bool AllowOpenAnywhere()
        {
            return true;
        }
        
        public override bool OpenUI(MasteryLevel mastery=MasteryLevel.Standard)
        {
            if (!base.OpenUI(mastery))
                return false;
            
            UIMgr.Instance.FindPanel<GatherQuestPanel>().Open(this);
            return true;
        }
        
        /// <summary>
        /// Averages the progress of each demand, clamped to 0..1. For demands of 10 and 4 with 5
        /// and 6 held: 0.5 + 1.0 = 1.5, divided by 2 gives 0.75. With no demands the division is
        /// 0/0 and the result is NaN.
        /// </summary>
        public float GetPercentComplete()
        {
            Character character = Account.Instance.character;
            float complete = 0;
            foreach (Demand demand in demands)
            {
                complete += Mathf.Clamp01((float)character.GetItemCount(demand.archetypeId) / demand.count);
            }
            return complete / demands.Length;
        }
        
        /// <summary>
        /// True only when every demand is met; an empty demand list counts as met.
        /// </summary>
        bool DemandsMet()
        {
            Character character = Account.Instance.character;
            foreach (var demand in demands)
            {
                if (!demand.MetBy(character)) return false;
            }
            return true;
        }

        /// <summary>
        /// Exact string match against each destination; an empty list gives false.
        /// </summary>
        bool HasDestination(string place)
        {
            foreach (var destination in destinations)
            {
                if (destination.place == place)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the base status check: the result depends only on the place being a destination
        /// and on all demands being met.
        /// </summary>
        public override bool CanRedeemAt(string place) {
            return HasDestination(place) && DemandsMet();
        }
    }

    /*
     * A narrative screen with a speaker, text and possible responses.
     */
    public class NarrativeText : ISerializable
    {
        public List<NarrativeResponse> responses = new List<NarrativeResponse>();
        public string speaker_name;
        public ImageRef speaker_image;
        public string text;
        public string voice_over_bundle;

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("speaker_name", ref speaker_name);
            s.Serialize("speaker_image", ref speaker_image);
            s.Serialize("text", ref text);
            s.Serialize("voice_over_bundle", ref voice_over_bundle);
            s.SerializeList("responses", ref responses);
        }
    }

    /*
     * A possible response in a narrative quest screen, with its text, image and rewards.
     */
    public class NarrativeResponse : ISerializable {
        public string paraphrase;
        public string text;
        public string image;
        public List<Reward> rewards;

        public void Serialize(IStreamSerializer s) {
            s.Serialize("paraphrase", ref paraphrase);
            s.Serialize("text", ref text);
            s.Serialize("image", ref image);
            // The rewards field is stored under the key loot_rewards.
            s.SerializeList("loot_rewards", ref rewards);
        }
    }

    /*
     * Progress toward a specific timeline milestone.
     */
    public class MasteryProgress : ISerializable {
        /// <summary>
        /// The Timeline completion before and after a result, for one mastery level.
        /// </summary>
        public class CompletionProgress : ISerializable {
            public MasteryLevel level;
            public Timeline.Completion before;
            public Timeline.Completion after;

            public void Serialize(IStreamSerializer s) {
                s.SerializeEnum("level", ref level);
                s.Serialize("before", ref before);
                s.Serialize("after", ref after);
            }
        }

        public CompletionProgress progress;
        /// <summary>
        /// Starts as Invalid (-1) until Serialize sets it.
        /// </summary>
        public MasteryLevel masteryUnlocked = MasteryLevel.Invalid;

        public void Serialize(IStreamSerializer s) {
            s.Serialize("progress", ref progress);
            s.SerializeEnum("mastery_unlocked", ref masteryUnlocked);
        }
    }
}
