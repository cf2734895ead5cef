/*
 * Builds three panels, two on the Panel layer and one on the Popup layer, and opens them in turn
 * to see which stay entered. Each panel records its lifecycle hooks in calls, so the test can
 * check the order of enter and exit.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// UIMgr keeps one exclusive panel a layer: opening another on the same layer exits the first,
// and a popup above leaves the panel entered.
public class UIMgrTests
{
    /// <summary>
    /// Records each lifecycle hook by name, in the order UIPanel calls them.
    /// </summary>
    public abstract class CountingPanel : UIPanel
    {
        public readonly List<string> calls = new List<string>();
        protected override void OnEnter() { calls.Add("enter"); }
        protected override void OnExit() { calls.Add("exit"); }
        protected override void OnShow() { calls.Add("show"); }
        protected override void OnHide() { calls.Add("hide"); }
    }
    public class FirstPanel : CountingPanel { public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Panel; }
    public class SecondPanel : CountingPanel { public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Panel; }
    public class Popup : CountingPanel { public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Popup; }

    static T Make<T>() where T : UIPanel
    {
        // Every panel sits on its own GameObject, made with a Canvas component before the panel is
        // added.
        var go = new GameObject(typeof(T).Name, typeof(Canvas));
        return go.AddComponent<T>();
    }

    [Fact]
    public void OpeningAPanelOnItsLayerExitsTheOneBefore()
    {
        EngineLoop.Reset();
        var first = Make<FirstPanel>();
        var second = Make<SecondPanel>();
        var popup = Make<Popup>();
        EngineLoop.RunFrame();

        first.Open();
        // Open leaves the panel both entered and shown, with enter recorded as the first hook.
        Assert.True(first.Entered && first.Shown);
        Assert.Equal("enter", first.calls[0]);

        popup.Open();
        // The popup is on another layer, so the first panel stays entered.
        Assert.True(first.Entered && popup.Entered);

        second.Open();
        // SecondPanel shares the Panel layer, so opening it exits FirstPanel, and FindPanel then
        // gives the second.
        Assert.False(first.Entered);
        Assert.Contains("exit", first.calls);
        Assert.True(second.Entered);
        Assert.Same(second, UIMgr.Instance.FindPanel<SecondPanel>());
    }
}
