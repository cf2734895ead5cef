/*
 * Builds a tutorial tooltip panel and a menu panel by hand, then gives TutorialManager a
 * four-command JSON script that hides a tagged element, opens a character dialog, shows the
 * element again and waits for the menu panel to be entered. Frames are stepped by hand to check
 * that the dialog holds back later commands until its continue button is clicked, and that the
 * wait ends once the panel is entered through UIMgr.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialScriptTests
{
    /// <summary>
    /// Child makes a named child object under parent and adds the component, so each panel field
    /// has its own object.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static TutorialTooltipPanel MakeTooltipPanel()
    {
        var go = new GameObject("TutorialTooltipPanel");
        go.AddComponent<Canvas>();
        var panel = go.AddComponent<TutorialTooltipPanel>();
        panel.tooltipGroup = Child<CanvasGroup>(go, "tooltip");
        panel.tooltipRect = panel.tooltipGroup.gameObject.AddComponent<RectTransform>();
        panel.tooltipTxt = Child<TextMeshProUGUI>(go, "tooltipTxt");
        panel.tooltipIntructionTxt = Child<TextMeshProUGUI>(go, "instructionTxt");
        panel.characterGroup = Child<CanvasGroup>(go, "character");
        panel.characterContinueBtn = Child<Button>(go, "continue");
        panel.characterTxt = Child<TextMeshProUGUI>(go, "characterTxt");
        panel.characterNameTxt = Child<TextMeshProUGUI>(go, "characterNameTxt");
        var image = Child<Image>(go, "portrait");
        panel.characterImage = image.gameObject.AddComponent<WebSprite>();
        panel.backgroundBlocker = new GameObject("blocker");
        panel.backgroundBlocker.transform.SetParent(go.transform);
        return panel;
    }

    [Fact]
    public void ScriptHidesShowsTalksAndWaitsForThePanel()
    {
        EngineLoop.Reset();
        var tooltip = MakeTooltipPanel();
        var menuGo = new GameObject("MenuPanel");
        var menu = menuGo.AddComponent<MenuPanel>();
        menu.entries = new MenuPanel.Entry[0];
        var friends = Child<CanvasGroup>(menuGo, "friends");
        // The TutorialID tag is what the ui_target MenuPanel:friends names after the colon.
        friends.gameObject.AddComponent<TutorialID>().tutorial_id = "friends";
        // One frame runs before the script is given, so the new components have already been
        // through a frame.
        EngineLoop.RunFrame();

        var tutorial = TutorialManager.instance;
        tutorial.ReceiveCommands("msg-1", null, new[] {
            "{\"cmd\":\"hide\",\"ui_target\":\"MenuPanel:friends\"}",
            "{\"cmd\":\"modal\",\"text\":\"Welcome aboard.\",\"character_name\":\"Ensign\"}",
            "{\"cmd\":\"show\",\"ui_target\":\"MenuPanel:friends\"}",
            "{\"cmd\":\"wait_for_panel\",\"panel\":\"MenuPanel\",\"operation\":\"Entered\"}",
        });
        tutorial.StartProcessingCommands();
        EngineLoop.RunFrames(3);

        Assert.Equal(0f, friends.alpha);
        Assert.True(tooltip.Entered);
        Assert.Equal("Welcome aboard.", tooltip.characterTxt.text);
        Assert.Equal("Ensign", tooltip.characterNameTxt.text);
        Assert.Equal(1f, tooltip.characterGroup.alpha);
        Assert.Equal(0f, tooltip.tooltipGroup.alpha);

        // The dialog holds the script until the player goes on
        EngineLoop.RunFrames(5);
        // After five more frames friends is still hidden, so the show command has not run yet.
        Assert.Equal(0f, friends.alpha);
        tooltip.characterContinueBtn.onClick.Invoke();
        // The click closes the dialog at once, before any frame runs.
        Assert.False(tooltip.Entered);
        EngineLoop.RunFrames(6);

        Assert.Equal(1f, friends.alpha);
        // The show has run, but wait_for_panel stays queued until the MenuPanel is entered, and
        // GotoPanel clears it at once.
        Assert.True(tutorial.HasCommands());
        UIMgr.Instance.GotoPanel(typeof(MenuPanel));
        Assert.False(tutorial.HasCommands());
    }
}
