/*
 * Shows a fullscreen loading overlay driven by a static list of named tasks that any code can
 * start, update and end through the static methods. The panel displays the most recently started
 * task still present, with its text and, if requested, a progress bar. The overlay fades in when a
 * task appears and fades out once no tasks remain and the header text is empty. Tasks started
 * before Awake sets the instance are stored, but appear only on the next call that updates the
 * display.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class LoadingBarPanel : MonoBehaviour
{
    public CanvasGroup panelGroup;

    public TextMeshProUGUI displayText;
    public TextMeshProUGUI errorText;
    public Slider progressSlider;
    public CanvasGroup progressGroup;
    public TextMeshProUGUI headerText;

    public UIPulse fillPulse;

    private static LoadingBarPanel instance = null;
    /// <summary>
    /// Static, so tasks can be registered without a panel instance; lookups match by id and return
    /// the first match.
    /// </summary>
    private static List<LoadingTask> tasks = new List<LoadingTask>();
    /// <summary>
    /// Set when the fade-in starts, so later updates don't restart it.
    /// </summary>
    private bool displayed = false;

    public static void SetHeader(string str)
    {
        instance.headerText.text = str;
        instance.UpdateDisplay();
    }

    class LoadingTask
    {
        public string id;
        public string displayText;
        public bool showProgress;
        public float progress;
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Asset bundle download errors are written to errorText.
        AssetBundleManager.instance.OnDownloadError += (arg0, error) =>
            {
                errorText.text = arg0 + " " + error;
            };
        errorText.text = string.Empty;
    }

    public static void StartTask(string id, string key, bool showProgress = false, bool enforceLocalization = true)
    {
        LoadingTask task = new LoadingTask();
        task.id = id;
        // The key is looked up in the language table and used as-is when no translation exists.
        if (enforceLocalization)
        {
            if (!LanguageManager.instance.TryGetValue(key, out task.displayText))
            {
                task.displayText = key;
            }
        }
        else
        {
            task.displayText = key;
        }

        task.showProgress = showProgress;
        task.progress = 0.0f;
        tasks.Add(task);

        if (instance != null)
        {
            instance.UpdateDisplay();
        }
    }

    public static bool HasTask(string id)
    {
        return FindTask(id) != null;
    }

    private static LoadingTask FindTask(string id)
    {
        return tasks.Find((LoadingTask obj) => obj.id == id);
    }

    /// <summary>
    /// Unknown ids are ignored.
    /// </summary>
    public static void EndTask(string id)
    {
        LoadingTask task = FindTask(id);
        if (task != null)
        {
            tasks.Remove(task);

            if (instance != null)
            {
                instance.UpdateDisplay();
            }
        }
    }

    public static void SetTaskProgress(string id, float r)
    {
        LoadingTask task = FindTask(id);
        if (task != null)
        {
            // The value goes straight to the slider on the next display update.
            task.progress = r;

            if (instance != null)
            {
                instance.UpdateDisplay();
            }
        }
    }

    public static void SetTaskDisplay(string id, string key, bool isLocalized = true)
    {
        LoadingTask task = FindTask(id);
        if (task != null)
        {
            if (isLocalized)
            {
                if (!LanguageManager.instance.TryGetValue(key, out task.displayText))
                {
                    task.displayText = key;
                }
            }
            else
            {
                task.displayText = key;
            }

            if (instance != null)
            {
                instance.UpdateDisplay();
            }
        }
    }

    void UpdateDisplay()
    {
        if (tasks.Count > 0)
        {
            if (!displayed)
            {
                // Animate in the blackout behind the progress bar.
                panelGroup.DOFade(1.0f, 0.3f).SetDelay(0.1f).OnComplete(() =>
                {
                    panelGroup.SetVisible(true);
                });
                displayed = true;
            }

            // The last entry, the most recently started remaining task, is the one displayed.
            LoadingTask task = tasks[tasks.Count - 1];
            displayText.text = task.displayText;
            progressGroup.alpha = task.showProgress ? 1.0f : 0.0f;
            progressSlider.value = task.progress;

            // Check for conditions to activate complete effects.
            if (task.showProgress)
            {
                // Play FX for bar fill.
                if (fillPulse != null)
                    fillPulse.StartPulse();
            }
        }
        else
        {
            // If no tasks are left and the header text is empty, fade the panel.
            if (displayed && string.IsNullOrEmpty(headerText.text))
            {
                displayed = false;
                // Kills a pending fade-in first, so it can't finish after the fade-out and make
                // the panel visible again.
                panelGroup.DOKill(false);
                panelGroup.DOFade(0.0f, 0.3f).OnComplete(() =>
                {
                    panelGroup.SetVisible(false);
                });

                // Play FX for end effect.
                if (fillPulse != null)
                    fillPulse.StopPulse(true);
            }
        }
    }
}
