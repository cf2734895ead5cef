using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// One crew or item skill: its name (short or full), its core value and, where there is room,
/// its roll range.
/// </summary>
public class SkillDisplay : MonoBehaviour
{
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI valueTxt;
    public TextMeshProUGUI rangeTxt;
    public bool useFullSkillString;

    public Skill skill { get; private set; }

    public void Set(Skill skill)
    {
        SetName(skill);
        SetValue(string.Empty, string.Empty);
    }

    public void Set(SkillEntry entry)
    {
        SetName(entry.skill);
        SetValue(Mathf.RoundToInt(entry.value).ToString(), string.Empty);
    }

    public void Set(Skill skill, SkillValue value)
    {
        if (value == null)
        {
            // A crew member without this skill (Crew.GetSkill): the skill shows with no value.
            Set(skill);
            return;
        }
        SetName(skill);
        SetValue(value.core.ToString(), string.Format("+({0}-{1})", value.range_min, value.range_max));
    }

    /// <summary>
    /// Counts the shown core value up (or down) to the new one, then shows it whole.
    /// </summary>
    public Tween AnimateValueTo(SkillValue value, float duration)
    {
        float shown;
        float.TryParse(valueTxt.text, out shown);
        return DOTween.To(() => shown, x => { shown = x; valueTxt.text = Mathf.RoundToInt(x).ToString(); }, value.core, duration)
            .OnComplete(() => Set(skill, value));
    }

    private void SetName(Skill skill)
    {
        this.skill = skill;
        if (nameTxt != null)
        {
            nameTxt.text = SkillUtil.ToLocalizedName(skill, useFullSkillString);
        }
    }

    private void SetValue(string value, string range)
    {
        if (valueTxt != null)
        {
            valueTxt.text = value;
        }
        if (rangeTxt != null)
        {
            rangeTxt.text = range;
        }
    }
}
