/*
 * Shows one crew member's details (name, full-body image, skills, battle stat, rarity, XP bar,
 * equipment slots and rank borders) and animates changes to them. Assigning a different crew
 * unsubscribes the old crew and the account character, kills running tweens, subscribes again,
 * redraws with UpdateUI, and then records a diff baseline with Take and Backup. Each Changed event
 * takes a new snapshot. For the same crew it either tweens only the XP slider, or builds one
 * DOTween sequence chosen in the order level up, slot equipped, equipment rank up, and clears
 * spawned effects when that sequence completes. Start caches the panel rect and camera that
 * BuildEquipmentRankUpSequence uses for its coordinate conversion.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class CrewCardXL : MonoBehaviour
{
    public TextMeshProUGUI crewLongName;
    public CrewXpSlider xpSlider;
    public WebSprite fullBody;
    public SkillDisplay[] skillDisplays;
    public BattleStat battleStat;
    public CanvasGroup[] rankBorders;
    public RarityDisplay rarityDisplay;
    public EquipmentSlotPrefab[] eqpSlots;

    private Crew _crew;

    // START: upgrade effect
    [Header("Effects")]
    public CrewUpgradeEffect upgradeEffectPrefab;
    public RectTransform upgradeEffectRoot;

    private Sequence _updatesSeq;
    private Sequence _sliderSeq;

    public float EffectsDelay = 1.0f;

    private RectTransform _panelRect;
    private Camera _panelCamera;

    private TweenCallback skillParticleCallback;

    private Crew.Snapshot.Diff _differ = new Crew.Snapshot.Diff();

    // END: upgrade effect

    public Crew crew
    {
        get { return _crew; }
        set
        {
            // Assigning the crew that is already shown does nothing, so listeners are not added
            // twice and running animations keep playing.
            if (_crew != value)
            {
                // Cleanup must run before _crew is replaced, because the Remove methods
                // unsubscribe from whatever crew is current; in the other order the old crew would
                // keep calling OnCrewChanged.
                Cleanup ();
                _crew = value;
                AddCrewChangedListener ();
                AddItemCountChangedListener ();
                UpdateUI ();

                // take Differ snapshot
                if (_crew != null)
                {
                    // Take followed by Backup makes the state just drawn by UpdateUI the baseline
                    // that later Changed events are diffed against.
                    _differ.Take (_crew);
                    _differ.Backup ();
                }
            }
        }
    }

    /// <summary>
    /// A disabled card stops reacting to crew and inventory events and finishes its tweens, but
    /// _crew stays assigned.
    /// </summary>
    void OnDisable () { Cleanup (); }

    void Cleanup ()
    {
        RemoveCrewChangedListener ();
        RemoveItemCountChangedListener ();
        _differ.Clear ();
        CleanupUpdateSeq ();
        CleanupSliderSeq ();
    }

    void CleanupUpdateSeq()
    {
        // DOTween cleanup
        if (_updatesSeq != null)
        {
            // Kill(true) completes the sequence before killing it, so its OnComplete callbacks
            // still run (clearing effects, resetting slots, writing XP text) and views end at
            // their final values.
            _updatesSeq.Kill(true);
            _updatesSeq = null;
        }
    }

    void CleanupSliderSeq ()
    {
        if (_sliderSeq != null)
        {
            _sliderSeq.Kill(true);
            _sliderSeq = null;
        }
    }

    private void Start()
    {
        RecordEquipmentSlotStartPositions();

        // cache panel and camera
        _panelRect = transform.parent.GetComponentInParent<CrewDetailsPanel>().gameObject.transform as RectTransform;
        _panelCamera = transform.parent.GetComponentInParent<Camera>();

        for (int i = 0; i < skillDisplays.Length; i++)
        {
            skillDisplays[i].useFullSkillString = true;
        }
    }

    void RemoveCrewChangedListener()
    {
        if (
            this.crew != null
        )
        {
            this.crew.Changed -= OnCrewChanged;
        }
    }

    void AddCrewChangedListener ()
    {
        if (
            this.crew != null
        )
        {
            this.crew.Changed += OnCrewChanged;
        }
    }

    void AddItemCountChangedListener ()
    {
        // The inventory subscription is only needed when there are equipment slots to refresh; the
        // unconditional removal in RemoveItemCountChangedListener is harmless for a handler that
        // was never added.
        if(
            _crew != null &&
            eqpSlots != null
        )
        {
            var character = Account.Instance.character;
            character.ItemCountChanged += OnItemCountChanged;
        }
    }

    void RemoveItemCountChangedListener ()
    {
        var character = Account.Instance.character;
        character.ItemCountChanged -= OnItemCountChanged;
    }

    // completely redraw everything
    public void UpdateUI()
    {
        // Set equipment original positions
        RecordEquipmentSlotStartPositions();

        // The previously loaded full-body asset is released before a new image reference is
        // assigned.
        if(fullBody != null && fullBody.ImageRef != null)
        {
            fullBody.UnloadAssetNow();
        }

        // With no crew only the image is cleared; name, skills and the other widgets keep what
        // they last showed.
        if(crew == null)
        {
            fullBody.ImageRef = null;
            return;
        }

        fullBody.ImageRef = crew.full_body;
        crewLongName.text = crew.name;

        UpdateSkillDisplays(true);

        battleStat.Set(crew.action.bonusType, crew.action.bonusAmount);
        rarityDisplay.SetRarity(crew.rarity, crew.maxRarity);

        // The slider keeps its default 0..1 range, so NormalizedXp supplies the fraction of the
        // current level.
        xpSlider.Set (crew.level, crew.NormalizedXp ());
        xpSlider.MaxLevel = crew.maxLevel;
        SetXPText();

        SetEquipment();
    }

    void OnCrewChanged()
    {
        CleanupSliderSeq();

        // take a snapshot to diff
        _differ.Take (crew);

        if (_differ.SameCrew ())
        {
            // Plain XP gain skips the update sequence; the XP text is written when the slider
            // tween ends, so the numbers match the final bar.
            if (_differ.XpChangedWithNoLevelUp ())
            {
                // just animate the slider
                _sliderSeq = xpSlider.AnimateTo (crew.level, crew.NormalizedXp ()).OnComplete (() => SetXPText ());
            }
            else
            {
                CleanupUpdateSeq ();

                _updatesSeq = DOTween.Sequence();

                // At most one branch is chosen per event; if none matches, the empty sequence
                // still runs its OnComplete, which clears the effects.
                if (_differ.LeveledUp ())
                {
                    _updatesSeq.Append (BuildLevelUpSequence ());
                }
                else if (_differ.SlotEquipped () != -1)
                {
                    _updatesSeq.Append (BuildSlotEquippedSequence ());
                }
                else if (_differ.EquipmentRankUp ())
                {
                    _updatesSeq.Append (BuildEquipmentRankUpSequence ());
                }

                _updatesSeq.OnComplete (() =>
                {
                    // remove all effects when the sequence is done
                    TransformExtensions.ClearChildren (upgradeEffectRoot.transform);
                });
            }
        }
        else
        {
            // A different crew gets no animation, and any pending update sequence is completed and
            // removed.
            CleanupUpdateSeq ();
        }

        // backup the changes (if not playing sequences it will reset to null)
        _differ.Backup ();

        // The battle stat is refreshed on every change, whichever branch was taken.
        battleStat.Set(crew.action.bonusType, crew.action.bonusAmount);
    }

    void OnItemCountChanged()
    {
        SetEquipment();
    }

    /// <summary>
    /// Skills with a value fill the displays in Skill enum order, packed from index 0. For example,
    /// if only the second and fourth enum skills have values, they go to displays 0 and 1 and the
    /// rest stay hidden. The number of valued skills must not exceed skillDisplays.Length.
    /// </summary>
    void UpdateSkillDisplays(bool initial)
    {
        // bail out early for skill displays which are hidden
        if (skillDisplays.Length == 0)
        {
            return;
        }

        // disable all skill displays immediately
        for (int i = 0; i < skillDisplays.Length; i++)
        {
            skillDisplays[i].gameObject.SetActive(false);
        }

        var index = 0;
        var skills = Enum.GetValues(typeof(Skill));
        foreach (Skill skill in skills)
        {
            var skillValue = crew.GetSkill(skill);
            if(skillValue != null)
            {
                var display = skillDisplays[index++];
                display.gameObject.SetActive(true);
                display.Set(skill, skillValue);
            }
        }
    }

    void SetEquipment()
    {
        if(eqpSlots == null)
        {
            return;
        }

        // for now, set all
        for (int i = 0; i < eqpSlots.Length; i++)
        {
            // Each slot is bound by its index to the crew, so slot i shows the crew's equipment
            // position i.
            eqpSlots[i].SetSlot(crew, i);
        }

        if (rankBorders != null && rankBorders.Length > 0)
        {
            int numBorders = 8;
            // Eight ranks are spread over the borders by integer division. With 4 borders,
            // rankBoxPerEqLvls is 2 and border i shows when equipmentRank > 2i, so rank 3 lights
            // borders 0 and 1 (3>0, 3>2, but not 3>4).
            var rankBoxPerEqLvls = numBorders / rankBorders.Length;

            // set ranks
            for (int i = 0; i < rankBorders.Length; i++)
            {
                UIExtensions.SetVisible(rankBorders[i], crew.equipmentRank > i * rankBoxPerEqLvls);
            }
        }
    }

    // called from slider animation as well
    void SetXPText()
    {
        // The text shows progress within the current level: xp 1250, xpForCurrentLevel 1000 and
        // xpForNextLevel 1500 give "250/500".
        var xpLevelDelta = crew.xp - crew.xpForCurrentLevel;
        var xpLevelMax = crew.xpForNextLevel - crew.xpForCurrentLevel;
        xpSlider.xpTxt.text = string.Format ("{0}/{1}", xpLevelDelta, xpLevelMax);
    }

    /// <summary>
    /// Linear search on the skill each display was last Set to; returns null when no display shows
    /// that skill.
    /// </summary>
    public SkillDisplay DisplayForSkill(Skill skill)
    {
        for(int i = 0; i < skillDisplays.Length; i++)
        {
            if(skillDisplays[i].skill == skill)
            {
                return skillDisplays[i];
            }
        }

        return null;
    }

    public Sequence BuildLevelUpSequence ()
    {
        var sequence = DOTween.Sequence ();

        // Kept in _sliderSeq as well as nested here, so the next Changed event's CleanupSliderSeq
        // reaches it.
        _sliderSeq = xpSlider.AnimateTo (crew.level, crew.NormalizedXp ())
                             .OnComplete (() => SetXPText ());

        sequence.Append (_sliderSeq);

        sequence.Append (BuildSkillSequence ());

        // animate in anything that needs unlocking
        for (int i = 0; i < _crew.equipmentSlots.Length; i++)
        {
            if (_differ.SlotUnlocked (_crew, i))
            {
                eqpSlots [i].PlayUnlock ();
            }
        }

        return sequence;
    }

    Sequence BuildSkillSequence()
    {
        // build effect sequence
        var sequence = DOTween.Sequence();

        var skills = Enum.GetValues(typeof(Skill));
        float time = 0.0f;
        // Effects are placed on a timeline that advances by EffectsDelay per effect. With
        // EffectsDelay 1 and two changed skills A and B, A's text appears at 0 and its display
        // tween at 1, B's text at 1 and its display tween at 2, and the ship-ability text at 2.
        foreach (Skill skill in skills)
        {
            bool animated = false;

            // check value
            var typeDiffs = _differ.SkillDiff(skill);
            // A non-zero SkillDiff becomes a "+N SkillName" effect; the proficiency check below
            // can add a second effect for the same skill.
            if (typeDiffs != 0)
            {
                animated = true;

                string skillStr = string.Format ("+{0} {1}", typeDiffs.ToString (), SkillUtil.ToLocalizedName (skill, false));

                var skillEffect = CrewUpgradeEffect.Create ( upgradeEffectPrefab, upgradeEffectRoot, skillStr );

                sequence.Insert (time, skillEffect);

                time += EffectsDelay;
            }

            if (_differ.HasProficiencyChange (skill))
            {
                animated = true;
                var skillStr = string.Format ("+{0} {1}", SkillUtil.ToLocalizedName (skill, false), LanguageManager.Get ("Proficiency"));

                var skillEffect = CrewUpgradeEffect.Create(upgradeEffectPrefab, upgradeEffectRoot, skillStr); 

                sequence.Insert (time, skillEffect);

                time += EffectsDelay;
            }

            // remove highlight and set new text when complete
            if ( animated )
            {
                var display = DisplayForSkill (skill);

                // attach
                if ( display != null )
                {
                    // The display counts to the new value over half an EffectsDelay, starting
                    // after that skill's own effects.
                    sequence.Insert(time, display.AnimateValueTo(_differ.NewSkill(skill), EffectsDelay / 2f));
                }
            }
        }

        // The ship-ability effect is always added last, even when no skill changed.
        string abilityStr = string.Format ("+{0}", LanguageManager.Get ("ShipAbility"));

        var abilityEffect = CrewUpgradeEffect.Create (upgradeEffectPrefab, upgradeEffectRoot, abilityStr);
        sequence.Insert (time, abilityEffect);

        return sequence;
    }

    public Sequence BuildSlotEquippedSequence ()
    {
        // build the equipped sequence
        var sequence = DOTween.Sequence ();

        // add effects
        sequence.Append (BuildSkillSequence ());

        return sequence;
    }

    // region equipment

    Vector3[] equipmentSlotStartPositions = new Vector3[4];
    /// <summary>
    /// Captured at Start and on every UpdateUI so ResetEquipmentSlots can return the slots after
    /// the rank-up animation moves and shrinks them.
    /// </summary>
    void RecordEquipmentSlotStartPositions()
    {
        if (eqpSlots != null)
        {
            for (int i = 0; i < eqpSlots.Length; i++)
            {
                equipmentSlotStartPositions[i] = eqpSlots [i].transform.localPosition;
            }
        }
    }
    /// <summary>
    /// Restores each slot's recorded position and its unit scale, then rebinds it to the crew so it
    /// shows the current equipment.
    /// </summary>
    void ResetEquipmentSlots()
    {
        if (eqpSlots != null)
        {
            for (int i = 0; i < eqpSlots.Length; i++)
            {
                var tfm = eqpSlots [i].transform;
                tfm.localPosition = equipmentSlotStartPositions [i];
                tfm.localScale = Vector3.one;
                eqpSlots [i].SetSlot (crew, i);
            }
        }
    }

    public Sequence BuildEquipmentRankUpSequence ()
    {
        // build the sequence
        var sequence = DOTween.Sequence ();

        // drag out all the icons, shrink them and put them into the first slot
        Vector3 worldPos = new Vector3 ();

        // The full-body image position goes to screen space through the panel camera and back into
        // a world point on the panel's plane, giving the target for the slot moves.
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint (_panelCamera, fullBody.transform.position);
        RectTransformUtility.ScreenPointToWorldPointInRectangle ( _panelRect, screenPos, _panelCamera, out worldPos);

        float time = 0.0f;
        // Each slot moves and shrinks for 0.5s, and each starts 0.5s after the previous one; with
        // four slots the last one finishes at 2.0s, after which the skill effects are appended.
        foreach (EquipmentSlotPrefab eqp in eqpSlots)
        {
            var tfmEqp = eqp.transform;
            var s = DOTween.Sequence();
            s.Append (tfmEqp.DOMove (worldPos, 0.5f));
            s.Join (tfmEqp.DOScale (0f, 0.5f));

            sequence.Insert (time, s);

            time += 0.5f;
        }

        sequence.Append (BuildSkillSequence ());

        sequence.Append (xpSlider.AnimateMaxLevelTo (crew.maxLevel));

        int newBorder = _differ.NewRankBoarderIndex();
        // A result of -1 means no new rank border to reveal; any other value indexes rankBorders.
        if (newBorder != -1)
        {
            sequence.Append ( rankBorders[newBorder].DOVisible (true, 0.5f) );
        }

        // The slots are put back when the sequence finishes, and also when CleanupUpdateSeq
        // completes it early through Kill(true).
        sequence.OnComplete(() =>
        {
            ResetEquipmentSlots();
        });

        return sequence;
    }
}
