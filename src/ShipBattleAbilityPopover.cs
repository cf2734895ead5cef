/*
 * A popover that slides in by moving its pivot from right to left while fading in, stays for
 * displayTime, then slides and fades back out. Show fills its text from an action and starts that
 * cycle. Each new animation kills the running sequence, so only one sequence runs at a time.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ShipBattleAbilityPopover : MonoBehaviour
{
    public RectTransform rect;
    public CanvasGroup popoverGroup;
    public ShipBattleActionDisplay popoverAction;
    public TextMeshProUGUI textSmall;
    public TextMeshProUGUI textLarge;

    public float aniTime = 0.33f;
    public float displayTime = 2.0f;

    public Sequence _sequence;

    /// <summary>
    /// Falls back to this object's own RectTransform, then hides instantly, so the popover begins
    /// pushed to the right and transparent.
    /// </summary>
    void Start()
    {
        if (rect == null)
        {
            rect = GetComponent<RectTransform>();
        }
        ShowPopover(false, false);
    }

    public void Show(NewShipBattle.UnitAction action = null)
    {
        if (action != null)
        {
            popoverAction.Set(action);
            textSmall.text = action.name;

            // Only accuracy, evasion and attack bonuses set the large text; for any other type it
            // keeps its previous value.
            if (action.bonusType == NewShipBattle.CondensedStatType.Accuracy)
            {
                textLarge.text = LanguageManager.Get("sbStatUp", LanguageManager.Get("sbAccuracy"));
            }
            if (action.bonusType == NewShipBattle.CondensedStatType.Evasion)
            {
                textLarge.text = LanguageManager.Get("sbStatUp", LanguageManager.Get("sbEvasion"));
            }
            if (action.bonusType == NewShipBattle.CondensedStatType.Attack)
            {
                textLarge.text = LanguageManager.Get("sbStatUp", LanguageManager.Get("sbAttack"));
            }
        }
        ShowPopover();
    }

    private void ShowPopover(bool show = true, bool animate = true)
    {
        if (show)
        {
            if (animate)
            {
                if (_sequence != null)
                {
                    _sequence.Kill();
                }

                rect.pivot = new Vector2(1, 1);
                _sequence = DOTween.Sequence();
                // Pivot x tweens from 1 to 0 over aniTime in parallel with the fade.
                // AppendInterval adds the hold time after both, so with the defaults the hide
                // starts at 2.33 s.
                _sequence.Insert(0f, DOTween.To(() => rect.pivot, x => rect.pivot = x, new Vector2(0, 1), aniTime).SetEase(Ease.InQuad));
                _sequence.Insert(0f, popoverGroup.DOFade(1f, aniTime).SetEase(Ease.InCubic));
                _sequence.AppendInterval(displayTime);
                _sequence.OnComplete(() => {
                    _sequence = null;
                    popoverGroup.SetVisible(true);
                    // The field is cleared before hiding, so the hide call does not call Kill on
                    // the sequence that just completed.
                    ShowPopover(false, true);
                });
            }
            else
            {
                // The instant paths set only pivot x and keep y, while the animated paths also
                // drive y to 1.
                rect.pivot = new Vector2(0, rect.pivot.y);
                popoverGroup.SetVisible(true);
            }
        }
        else
        {
            if (animate)
            {
                if (_sequence != null)
                {
                    _sequence.Kill();
                }

                _sequence = DOTween.Sequence();
                _sequence.Insert(0f, DOTween.To(() => rect.pivot, x => rect.pivot = x, new Vector2(1, 1), aniTime).SetEase(Ease.InQuad));
                _sequence.Insert(0f, popoverGroup.DOFade(0f, aniTime).SetEase(Ease.InCubic));
                _sequence.OnComplete(() => {
                    _sequence = null;
                    popoverGroup.SetVisible(false);
                });
            }
            else
            {
                rect.pivot = new Vector2(1, rect.pivot.y);
                popoverGroup.SetVisible(false);
            }
        }
    }
}
