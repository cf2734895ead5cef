/*
 * A battle status badge that pops in from near-zero scale, shows a sprite chosen per status, and
 * shows a tooltip with the status name when tapped. A separate static lookup maps statuses to
 * named atlas image references. Awake must run before Set, because Set scales the RectTransform
 * cached there. The optional CanvasGroup and particle effect are skipped when absent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using DG.Tweening;

public class ShipBattleStatusIcon : MonoBehaviour
{
    /// <summary>
    /// Shared duration for the pop-in scale, the group fade, and the tooltip grow and fade.
    /// </summary>
    private const float ANIMATE_TIME = 0.33f;

    [Serializable]
    public class StatusSprites
    {
        public Sprite position;
        public Sprite cloak;
        public Sprite shieldsOffline;
        public Sprite weaponsOffline;
        public Sprite enginesOffline;
        public Sprite boarded;
        public Sprite repairingHull;
        public Sprite repairingShields;

        public Sprite accuracyUp;
        public Sprite accuracyDown;
        public Sprite evasionUp;
        public Sprite evasionDown;
        public Sprite critChanceUp;
        public Sprite critBonusUp;
        public Sprite critBonusDown;
    }

    public StatusSprites statusSprites;

    /// <summary>
    /// The image whose sprite Set replaces; inside Set a local variable named icon shadows this
    /// field, hence the this.icon there.
    /// </summary>
    public Image icon;
    public Button btn;

    /// <summary>
    /// Tooltip parts driven by the button handler: the transform's x scale and the group's alpha.
    /// </summary>
    public RectTransform tooltipTransform;
    public CanvasGroup tooltipGroup;
    public TextMeshProUGUI tooltipText;

    /// <summary>
    /// Cached in Awake; _grp is null when the object has no CanvasGroup.
    /// </summary>
    private RectTransform _rect;
    private CanvasGroup _grp;

    public ParticleSystem entranceEffect;

    /// <summary>
    /// Every listed status maps to an image name in the same atlas; any value without a case falls
    /// back to a question icon.
    /// </summary>
    public static ImageRef GetIconRef(ShipBattle.UnitStatus status)
    {
        switch (status)
        {
            case ShipBattle.UnitStatus.AccuracyDown:
                return new ImageRef("sb_accuracy_decrease", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.AccuracyUp:
                return new ImageRef("sb_accuracy_increase", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.Boarded:
                return new ImageRef("sb_boarding", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.Cloak:
                return new ImageRef("sb_cloak", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.CritBonusDown:
                return new ImageRef("sb_crit_bonus_decrease", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.CritBonusUp:
                return new ImageRef("sb_crit_bonus_increase", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.CritChanceDown:
                return new ImageRef("sb_crit_bonus_decrease", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.CritChanceUp:
                return new ImageRef("sb_crit_chance_increase", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.EnginesOffline:
                return new ImageRef("sb_engine_critical", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.EvasionDown:
                return new ImageRef("sb_evasion_decrease", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.EvasionUp:
                return new ImageRef("sb_evasion_increase", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.Position:
                return new ImageRef("sb_advantage", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.RepairingHull:
                return new ImageRef("sb_hull_repair", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.RepairingShields:
                return new ImageRef("sb_shield_regeneration", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.ShieldsOffline:
                return new ImageRef("sb_shield_down", "atlas_stt_icons_info");
            case ShipBattle.UnitStatus.WeaponsOffline:
                return new ImageRef("sb_weapons_offline", "atlas_stt_icons_info");
            default:
                return new ImageRef("question_icon", "atlas_stt_icons_info");
        }
    }

    /// <summary>
    /// Starts at 1% scale and hidden, so the badge stays invisible until Set tweens it in.
    /// </summary>
    private void Awake()
    {
        _rect = GetComponent<RectTransform>();
        _grp = GetComponent<CanvasGroup>();

        // The two-argument Vector3 sets z to 0; the tween in Set later brings all three axes to 1.
        _rect.localScale = new Vector3(0.01f, 0.01f);

        if (_grp != null)
        {
            _grp.SetVisible(false);
        }
    }

    /// <summary>
    /// The tooltip starts transparent and ignores input.
    /// </summary>
    public void Start()
    {
        tooltipGroup.alpha = 0f;
        tooltipGroup.interactable = false;
        tooltipGroup.blocksRaycasts = false;

        // Each tap kills the running tooltip tweens, so repeated taps restart the sequence. Scale
        // x shrinks to 0 over 0.1 s; from 0.2 s it grows back and fades in over 0.33 s; from 1.5 s
        // it fades out over 0.33 s.
        btn.onClick.AddListener(delegate {
            tooltipGroup.DOKill();
            tooltipTransform.DOKill();

            tooltipTransform.DOScaleX(0f, 0.1f);
            tooltipTransform.DOScaleX(1f, ANIMATE_TIME).SetDelay(0.2f);
            tooltipGroup.DOFade(1f, ANIMATE_TIME).SetDelay(0.2f);
            tooltipGroup.DOFade(0f, ANIMATE_TIME).SetDelay(1.5f);
        });
    }

    public void Set(ShipBattle.UnitStatus status)
    {
        // The tooltip shows the raw enum name, not a localised string.
        tooltipText.text = status.ToString();
        tooltipGroup.alpha = 0f;

        Sprite icon = null;
        // Statuses without a case leave icon null, so the previously shown sprite stays.
        switch (status)
        {
            case ShipBattle.UnitStatus.Position:
                icon = statusSprites.position;
                break;
            case ShipBattle.UnitStatus.Boarded:
                icon = statusSprites.boarded;
                break;
            case ShipBattle.UnitStatus.Cloak:
                icon = statusSprites.cloak;
                break;
            case ShipBattle.UnitStatus.EnginesOffline:
                icon = statusSprites.enginesOffline;
                break;
            case ShipBattle.UnitStatus.RepairingHull:
                icon = statusSprites.repairingHull;
                break;
            case ShipBattle.UnitStatus.RepairingShields:
                icon = statusSprites.repairingShields;
                break;
            case ShipBattle.UnitStatus.ShieldsOffline:
                icon = statusSprites.shieldsOffline;
                break;
            case ShipBattle.UnitStatus.WeaponsOffline:
                icon = statusSprites.weaponsOffline;
                break;
            case ShipBattle.UnitStatus.AccuracyUp:
                icon = statusSprites.accuracyUp;
                break;
            case ShipBattle.UnitStatus.AccuracyDown:
                icon = statusSprites.accuracyDown;
                break;
            case ShipBattle.UnitStatus.EvasionUp:
                icon = statusSprites.evasionUp;
                break;
            case ShipBattle.UnitStatus.EvasionDown:
                icon = statusSprites.evasionDown;
                break;
            case ShipBattle.UnitStatus.CritChanceUp:
                icon = statusSprites.critChanceUp;
                break;
            case ShipBattle.UnitStatus.CritBonusUp:
                icon = statusSprites.critBonusUp;
                break;
            case ShipBattle.UnitStatus.CritBonusDown:
                icon = statusSprites.critBonusDown;
                break;
        }

        if (icon != null)
        {
            this.icon.sprite = icon;
        }

        // The particle burst plays on every Set call, not only the first.
        if (entranceEffect != null)
        {
            entranceEffect.Play();
        }

        // OutBack overshoots slightly past full size before settling. The group's SetVisible(true)
        // runs only when its fade ends.
        _rect.DOScale(1f, ANIMATE_TIME).SetEase(Ease.OutBack);
        if (_grp != null)
        {
            _grp.DOFade(1f, ANIMATE_TIME).OnComplete(delegate{
                _grp.SetVisible(true);
            });
        }
    }
}
