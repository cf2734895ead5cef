/*
 * Shows a tutorial tooltip that does not block play, with an optional mask and highlights on UI
 * objects, and finishes when a target or trigger button or toggle is used, or on the next
 * interrupt check when there is no button or toggle target. Execute stores the callback and, if
 * any ids are named, polls once a second in a coroutine until every named object is found and
 * ready. DoExecute then looks up the target, turns on highlights, attaches listeners and shows the
 * tooltip. Complete undoes those steps and invokes the stored callback. The callback field doubles
 * as the "still running" flag that Complete and OnTutorialIDRegistered check.
 */
using System.Collections.Generic;
using DG.Tweening;
using static JsonSerializable;
using UnityEngine;
using UnityEngine.UI;

public class ModelessTooltipCommand : TutorialCommand
{
    public string text;

    public string instruction;

    /// <summary>
    /// Passed unchanged to the tooltip panel's Position; it starts at (0.5, 0.5).
    /// </summary>
    public Vector2 position = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Id of the main object: its Button or Toggle completes the command, and the mask is pointed
    /// at this id.
    /// </summary>
    public string ui_target;

    /// <summary>
    /// Extra ids whose TutorialHighlight children are shown; they are also waited for before the
    /// command starts.
    /// </summary>
    public List<string> ui_highlights;

    /// <summary>
    /// Ids whose Button or Toggle also completes the command; they are waited for like the others.
    /// </summary>
    public List<string> ui_triggers;

    public bool mask;

    /// <summary>
    /// When true, the tooltip appears at once instead of after all targets are ready.
    /// </summary>
    public bool show_before_target;

    private GameObject target;

    private Button button;

    private Toggle toggle;

    /// <summary>
    /// Set in Execute and cleared in Complete; non-null means the command is still active.
    /// </summary>
    private System.Action callback;

    /// <summary>
    /// Set only when the target has no Button or Toggle, so that CheckInterrupt can end the
    /// command.
    /// </summary>
    private bool completeOnInterrupt;


    public ModelessTooltipCommand()
    {
    }

    public override void Serialize(IStreamSerializer s)
    {
        s.Serialize("text", ref text);
        s.Serialize("instruction", ref instruction);
        s.Serialize("position", ref position);
        s.Serialize("ui_target", ref ui_target);
        s.SerializeList("ui_highlights", ref ui_highlights);
        s.SerializeList("ui_triggers", ref ui_triggers);
        // When the mask key is not read, masking defaults to on for a command with a non-empty
        // ui_target and off otherwise.
        if (!s.Serialize("mask", ref mask))
        {
            mask = !string.IsNullOrEmpty(ui_target);
        }
        s.Serialize("show_before_target", ref show_before_target);
    }

    public override void Execute(System.Action callback)
    {
        this.callback = callback;

        // Collects every id the command depends on; the step waits until all of them are valid,
        // duplicates included.
        var pendingTargets = new List<string>();

        if(ui_target != null)
        {
            pendingTargets.Add(ui_target);
        }
        if(ui_highlights != null)
        {
            pendingTargets.AddRange(ui_highlights);
        }
        if(ui_triggers != null)
        {
            pendingTargets.AddRange(ui_triggers);
        }

        if(pendingTargets.Count > 0)
        {
            if(show_before_target)
            {
                if(mask)
                {
                    // The target is still null here, so ShowUI would skip the mask; it is opened
                    // with no target instead.
                    var panel = (TutorialMaskPanel)UIMgr.Instance.GotoPanel(typeof(TutorialMaskPanel));
                    panel.SetTarget(null);
                }
                ShowUI();
            }
            // The coroutine runs on TutorialManager because this command is not a MonoBehaviour
            // and cannot start one itself.
            TutorialManager.instance.StartCoroutine(WaitForUIElements(pendingTargets, DoExecute));
        }
        else
        {
            DoExecute();
        }
    }

    private void DoExecute()
    {
        // Subscribes so that objects registered after this point still get listeners and
        // highlights.
        TutorialManager.instance.OnTutorialIDRegistered += OnTutorialIDRegistered;
        TutorialManager.instance.OnTutorialIDDeregistered += OnTutorialIDDeregistered;

        if(ui_target != null)
        {
            // Takes the first object with this id; the wait loop has already checked that it
            // exists when reached through the coroutine.
            target = FindTarget(ui_target);

            button = target.GetComponent<Button>();
            toggle = target.GetComponent<Toggle>();
        }

        // Runs after target is assigned so that the target's own highlight is included.
        ShowHighlights(true);

        // If there's any triggers we need to hook them up
        if(ui_triggers != null)
        {
            for(int i = 0; i < ui_triggers.Count; i++)
            {
                AddTriggerListener(ui_triggers[i]);
            }
        }

        // Each branch shows the tooltip; they differ only in what completes the command: a click,
        // a toggle change, or the next CheckInterrupt.
        if(button != null)
        {
            ShowUI();
            button.onClick.AddListener(OnButtonClicked);
        }
        else if(toggle != null)
        {
            ShowUI();
            toggle.onValueChanged.AddListener(OnToggleFlipped);
        }
        else
        {
            ShowUI();
            completeOnInterrupt = true;
        }
    }

    /// <summary>
    /// Turns the TutorialHighlight components on or off for the found target and for every object
    /// under each highlight id.
    /// </summary>
    private void ShowHighlights(bool show)
    {
        if(target != null)
        {
            SetTargetHighlight(target, show);
        }
        if(ui_highlights != null)
        {
            for(int i = 0; i < ui_highlights.Count; i++)
            {
                SetTargetsHighlight(ui_highlights[i], show);
            }
        }
    }

    /// <summary>
    /// Unlike FindTarget, this affects all objects registered under the id, not just the first one.
    /// </summary>
    private void SetTargetsHighlight(string target, bool show)
    {
        var targets = TutorialManager.instance.GetTutorialObjects(target);
        for(int i = 0; i < targets.Count; i++)
        {
            SetTargetHighlight(targets[i], show);
        }
    }

    private void SetTargetHighlight(GameObject obj, bool show)
    {
        // By default tutorial highlights are done by setting a component on the child with the tutorialHighlight script
        var highlight = obj.GetComponentsInChildren<TutorialHighlight>();
        for(int i = 0; i < highlight.Length; i++)
        {
            if(show)
            {
                highlight[i].Show();
            }
            else
            {
                highlight[i].Hide();
            }
        }
    }

    /// <summary>
    /// Completes the command only in the case with no button or toggle target.
    /// </summary>
    public override void CheckInterrupt()
    {
        if(completeOnInterrupt)
        {
            Complete();
        }
    }

    /// <summary>
    /// Returns the first registered object for the id, or null with a warning. For example, two
    /// objects under one id produce a warning and the first is used.
    /// </summary>
    private GameObject FindTarget(string id)
    {
        var targets = TutorialManager.instance.GetTutorialObjects(id);
        if(targets == null || targets.Count == 0)
        {
            Debug.LogWarning("No tutorial objects found with id: " + id);
            return null;
        }
        if(targets.Count > 1)
        {
            Debug.LogWarning("Too many tutorial objects found with id: " + id);
        }
        return targets[0];
    }

    /// <summary>
    /// Checks every second and has no timeout, so the step waits until all ids pass IsValidTarget.
    /// </summary>
    private System.Collections.IEnumerator WaitForUIElements(List<string> ids, System.Action callback)
    {
        while(!AreValidTargets(ids))
        {
            yield return Yielders.Seconds(1.0f);
        }
        callback();
    }

    /// <summary>
    /// Stops at the first id that is not ready.
    /// </summary>
    private bool AreValidTargets(List<string> ids)
    {
        for (int i = 0; i < ids.Count; i++)
        {
            if (IsValidTarget(ids[i]) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An object counts as ready only if it exists, is active in the hierarchy, has a non-zero
    /// RectTransform size, has no UIReaction still running, has a CanvasGroup (if any) that is
    /// interactable and not fully transparent, and sits inside a UIPanel (if any) that has entered.
    /// </summary>
    private bool IsValidTarget(string id)
    {
        var go = FindTarget(id);
        if (go == null)
        {
            return false;
        }
        if (go.activeInHierarchy == false)
        {
            return false;
        }
        var rect = go.GetComponent<RectTransform>();
        if (rect != null && rect.sizeDelta == Vector2.zero)
        {
            return false;
        }
        // For a showDelay object, it takes a while
        var reaction = go.GetComponent<UIReaction>();
        if (reaction != null && reaction.isRunning())
        {
            return false;
        }
        // For a disabled CanvasGroup its not valid
        var group = go.GetComponent<CanvasGroup>();
        if (group != null)
        {
            if (group.interactable == false || group.alpha == 0.0f)
            {
                return false;
            }
        }

        var panel = go.GetComponentInParent<UIPanel>();
        if (panel != null && !panel.Entered)
        {
            return false;
        }

        // OK to move forward
        return true;
    }


    /// <summary>
    /// The tooltip is built only when text or instruction is non-empty; the mask is applied only
    /// once a target object has been found.
    /// </summary>
    private void ShowUI()
    {
        // Show the tooltip
        if (!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(instruction))
        {
            TutorialTooltipPanel.Build()
                .Message(text)
                .Instruction(instruction)
                .Position(new Vector2(position.x, position.y))
                .Show();
        }

        // Apply the mask
        if (mask && target != null)
        {
            var panel = (TutorialMaskPanel)UIMgr.Instance.GotoPanel(typeof(TutorialMaskPanel));
            // The mask is given the id string, not the found object.
            panel.SetTarget(ui_target);
        }
    }

    // Closes the tutorial content and disables highlights
    public void OnButtonClicked()
    {
        Complete();
    }

    public void OnToggleFlipped(bool selected)
    {
        Complete();
    }

    /// <summary>
    /// Unsubscribes before the callback check, so a repeated call, such as a click after
    /// CheckInterrupt has already completed the step, only unsubscribes and returns.
    /// </summary>
    public void Complete()
    {
        TutorialManager.instance.OnTutorialIDRegistered -= OnTutorialIDRegistered;
        TutorialManager.instance.OnTutorialIDDeregistered -= OnTutorialIDDeregistered;

        if (callback == null)
        {
            return;
        }

        ShowHighlights(false);

        UIMgr.Instance.ClosePanel<TutorialMaskPanel>();
        UIMgr.Instance.ClosePanel<TutorialTooltipPanel>();

        if(button != null)
        {
            button.onClick.RemoveListener(OnButtonClicked);
        }
        if(toggle != null)
        {
            toggle.onValueChanged.RemoveListener(OnToggleFlipped);
        }

        if(ui_triggers != null)
        {
            for(int i = 0; i < ui_triggers.Count; i++)
            {
                RemoveTriggerListener(ui_triggers[i]);
            }
        }

        // The field is cleared before the callback is invoked, so a call back into Complete from
        // inside the callback returns early.
        var callbackCopy = callback;
        callback = null;

        callbackCopy();
    }

    /// <summary>
    /// Looks the object up by id unless one is passed in; a Button takes precedence over a Toggle,
    /// and an object with neither only logs a warning.
    /// </summary>
    private void AddTriggerListener(string triggerId, GameObject obj = null)
    {
        if(obj == null)
        {
            obj = FindTarget(triggerId);
        }

        var button = obj.GetComponent<Button>();
        var toggle = obj.GetComponent<Toggle>();
        if (button != null)
        {
            button.onClick.AddListener(OnButtonClicked);
        }
        else if (toggle != null)
        {
            toggle.onValueChanged.AddListener(OnToggleFlipped);
        }
        else
        {
            Debug.LogWarning(string.Format("Tutorial modeless trigger with id {0} has no button or toggle component.", triggerId));
        }
    }

    /// <summary>
    /// Looks each trigger up by id again and removes both listeners from whatever Button or Toggle
    /// it has.
    /// </summary>
    private void RemoveTriggerListener(string triggerId)
    {
        var obj = FindTarget(triggerId);
        if (obj == null)
        {
            return;
        }
        button = obj.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.RemoveListener(OnButtonClicked);
        }
        toggle = obj.GetComponent<Toggle>();
        if (toggle != null)
        {
            toggle.onValueChanged.RemoveListener(OnToggleFlipped);
        }
    }

    /// <summary>
    /// True when the id is the main target or one of the triggers; highlight ids do not count.
    /// </summary>
    public bool HasTrigger(string tutorialId)
    {
        if(ui_target == tutorialId)
        {
            return true;
        }
        if (ui_triggers != null)
        {
            for(int i = 0; i < ui_triggers.Count; i++)
            {
                if(ui_triggers[i] == tutorialId)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Handles objects registered while the command is active and ignores any that arrive after
    /// Complete has cleared the callback.
    /// </summary>
    private void OnTutorialIDRegistered(string id, GameObject obj)
    {
        if(callback == null)
        {
            return;
        }

        if(id == ui_target)
        {
            AddTriggerListener(ui_target, obj);
            SetTargetHighlight(obj, true);
        }
        else
        {
            if(ui_triggers != null && ui_triggers.Contains(id))
            {
                AddTriggerListener(ui_target, obj);
            }
            if(ui_highlights != null && ui_highlights.Contains(id))
            {
                // Do a specific highlight pass for this target
                SetTargetHighlight(obj, true);
            }
        }
    }

    private void OnTutorialIDDeregistered(string id)
    {
    }

    public override string Info()
    {
        // For example, StepId "3" and ui_target "shop" give "3ModelessTooltipCommand
        // ui_target=shop".
        return string.Format("{0} ui_target={1}", StepId + GetType().Name, ui_target);
    }
}
