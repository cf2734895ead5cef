/*
 * Holds the state of one conflict as sent by the server: its grid of challenges, column stages,
 * crew, per-node results and difficulty modifiers. After loading, Serialize rebuilds derived state
 * in order. It drops the cached crew array, links challenges to each other and to this container,
 * points each result back here, and raises OnModifierAdded for modifiers that are new or changed.
 * Results are ordered steps, and a crew id of 0 marks the first step not yet assigned, which
 * GetLastCompletedResult and GetCurrentResultIndex both rely on. Lookups are linear scans that
 * return the first match.
 */
using System;
using System.Collections.Generic;
using Conflict;
using static JsonSerializable;

namespace Conflict
{
/// <summary>
/// A label for one grid column; FindStage matches it by grid_x.
/// </summary>
public class Stage : ISerializable
{
    public int grid_x;
    public string text;

    public void Serialize(IStreamSerializer s)
    {
        s.Serialize("grid_x", ref grid_x);
        s.Serialize("text", ref text);
    }
}

/// <summary>
/// Speaker text, portrait, response and voice-over bundle name, each read and written under the key
/// of the same name.
/// </summary>
public class Intro : ISerializable
{
    public string text;
    public ImageRef portrait;
    public string speaker_name;
    public string response;
    public string voice_over_bundle;

    public void Serialize(IStreamSerializer s)
    {
        s.Serialize("text", ref text);
        s.Serialize("portrait", ref portrait);
        s.Serialize("speaker_name", ref speaker_name);
        s.Serialize("response", ref response);
        s.Serialize("voice_over_bundle", ref voice_over_bundle);
    }
}

public class ConflictProgress : ChallengeContainer, ISerializable
{
    /// <summary>
    /// Raised after a load, once for each modifier that was added or changed, with the challenge id
    /// and the new modifier value.
    /// </summary>
    public delegate void ModifierHandler(int challengeId, int modifier);
    public event ModifierHandler OnModifierAdded;
    public List<Stage> stages = new List<Stage>();
    public List<Challenge> challenges = new List<Challenge>();
    public int id;
    public string title;
    public int[] crewIds;
    public int starting_challenge_id;
    public bool star_background;
    public string material_bundle;
    public ConflictStatus status;
    public string text;
    public List<ChallengeResult> results = new List<ChallengeResult>();
    public int tired_crew_id;
    /// <summary>
    /// Keys are challenge ids as strings; values are added to that challenge's base difficulty.
    /// </summary>
    public Dictionary<string, int> difficulty_modifiers = new Dictionary<string, int>();

    public Rewards pendingRewards = new Rewards();

    /// <summary>
    /// Cache for the crew property; cleared on each load so it is rebuilt from the new crewIds.
    /// </summary>
    private Crew[] _crew;
    public List<Stage> Stages
    {
        get { return stages; }
    }

    public List<Challenge> Challenges
    {
        get { return challenges; }
    }

    public Challenge StartingChallenge
    {
        get { return FindChallengeById(starting_challenge_id); }
    }

    public bool StarBackground
    {
        get { return star_background; }
    }

    public string MaterialBundle
    {
        get { return material_bundle; }
    }

    /// <summary>
    /// Built on first read by resolving each crewIds entry on the account's character, then reused;
    /// entries keep the order of crewIds.
    /// </summary>
    public Crew[] crew
    {
        get
        {
            if (_crew == null)
            {
                Character character = Account.Instance.character;
                _crew = new Crew[crewIds.Length];
                for (int i = 0; i < _crew.Length; i++)
                {
                    _crew[i] = character.FindCrew(crewIds[i]);
                }
            }
            return _crew;
        }
    }

    public int GridWidth
    {
        get
        {
            // Width is one past the largest column. Example: grid_x values 0, 2 and 1 give 3; no
            // challenges give 0.
            int width = 0;
            for (int i = 0; i < challenges.Count; ++i)
            {
                width = Math.Max(width, challenges[i].grid_x + 1);
            }
            return width;
        }
    }

    public int GridHeight
    {
        get
        {
            int height = 0;
            for (int i = 0; i < challenges.Count; ++i)
            {
                height = Math.Max(height, challenges[i].grid_y + 1);
            }
            return height;
        }
    }

    public void Serialize(IStreamSerializer s)
    {
        // Copy taken before loading so the new modifiers can be compared with the old ones
        // afterward.
        var oldModifiers = new Dictionary<string, int>(difficulty_modifiers);
        s.Serialize("id", ref id);
        s.Serialize("title", ref title);
        s.SerializeArray("crew", ref crewIds);
        s.SerializeList("stages", ref stages);
        s.Serialize("starting_challenge_id", ref starting_challenge_id);
        s.SerializeList("challenges", ref challenges);
        s.Serialize("star_background", ref star_background);
        s.Serialize("material_bundle", ref material_bundle);
        s.SerializeEnum("status", ref status);
        s.SerializeList("results", ref results);
        s.Serialize("text", ref text);
        s.Serialize("tired_crew_id", ref tired_crew_id);
        s.SerializeDictionary("difficulty_modifiers", ref difficulty_modifiers);
        s.Serialize("pending_rewards", ref pendingRewards);
        if (s.isLoading)
        {
            _crew = null;
            // Linking needs the whole challenge list, so it runs only after all nodes are loaded.
            for (int i = 0; i < challenges.Count; ++i)
            {
                challenges[i].ConnectLinks(this);
            }
            for (int i = 0; i < results.Count; ++i)
            {
                results[i].parent = this;
            }

            if (OnModifierAdded != null)
            {
                foreach (var entry in difficulty_modifiers)
                {
                    // Only added or changed entries fire; a removed key fires nothing. Keys must
                    // parse as integers or int.Parse throws. Example: old {"3": 5} and new {"3":
                    // 5, "4": 2} fire once, for 4 with 2.
                    if (!oldModifiers.ContainsKey(entry.Key) || oldModifiers[entry.Key] != entry.Value)
                    {
                        OnModifierAdded(int.Parse(entry.Key), entry.Value);
                    }
                }

            }
        }
    }

    public bool IsComplete()
    {
        return status == ConflictStatus.Succeeded || status == ConflictStatus.Failed;
    }

    public Stage FindStage(int x)
    {
        for (int i = 0; i < stages.Count; ++i)
        {
            if (stages[i].grid_x == x)
            {
                return stages[i];
            }
        }
        return null;
    }

    public Challenge FindChallengeById(int id)
    {
        for (int i = 0; i < challenges.Count; ++i)
        {
            if (challenges[i].id == id)
            {
                return challenges[i];
            }
        }
        return null;
    }

    public ChallengeResult FindResultById(int id)
    {
        for (int i = 0; i < results.Count; ++i)
        {
            if (results[i].id == id)
            {
                return results[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the last result in the leading run with a nonzero crew. Example: crews 5, 8, 0, 3
    /// return the second result. A first crew of 0, or no results at all, return null.
    /// </summary>
    public ChallengeResult GetLastCompletedResult()
    {
        if (results == null || results.Count == 0)
        {
            return null;
        }

        ChallengeResult lastResult = results[0];
        if (lastResult.crew == 0)
        {
            return null;
        }

        for (int i = 1; i < results.Count; i++)
        {
            ChallengeResult result = results[i];
            if (result.crew == 0)
            {
                break;
            }
            lastResult = result;
        }

        return lastResult;
    }

    /// <summary>
    /// Index where the next result crew should be picked
    /// </summary>
    public int GetCurrentResultIndex()
    {
        // Example: crews 5, 8, 0 give 2; crews 5, 8 give 2, one past the end; no results give -1.
        if (results == null || results.Count == 0)
        {
            return -1;
        }

        for (int i = 0; i < results.Count; ++i)
        {
            if (results[i].crew == 0)
            {
                return i;
            }
        }

        return results.Count;
    }

    /// <summary>
    /// A finished conflict clears tiredness on all its crew. Otherwise only the member whose id
    /// equals tired_crew_id is tired. Null crew slots are skipped.
    /// </summary>
    public void UpdateTiredCrew()
    {
        for (int i = 0; i < crew.Length; ++i)
        {
            if (crew[i] != null)
            {
                if (IsComplete())
                {
                    crew[i].Tired = false;
                }
                else
                {
                    crew[i].Tired = (crew[i].id == tired_crew_id);
                }
            }
        }
    }

    /// <summary>
    /// Same rule as ChallengeResult.ModifiedDifficulty: base difficulty plus the modifier stored
    /// under the id string, if any.
    /// </summary>
    public int GetTotalDifficulty(Challenge challenge)
    {
        int difficulty = challenge.difficulty;
        if (difficulty_modifiers.ContainsKey(challenge.id.ToString()))
        {
            difficulty += difficulty_modifiers[challenge.id.ToString()];
        }
        return difficulty;
    }
}
}
