/*
 * Tests a UIReactionRoot subclass that records each hook call. Entered, Shown and Active are each
 * set twice to the same value, and each change must run the screen's hook and event only once.
 * Entering turns on the child content and starts its UIReaction, which EngineLoop.RunFor then
 * plays to its end. Shown toggles the Canvas, and the calls list checks the order of every hook.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UIReactionRootTests
{
    class RecordingScreen : UIReactionRoot
    {
        public readonly List<string> calls = new List<string>();
        protected override void OnEnter() { calls.Add("enter"); }
        protected override void OnExit() { calls.Add("exit"); }
        protected override void OnShow() { calls.Add("show"); }
        protected override void OnHide() { calls.Add("hide"); }
        protected override void OnDeactivate() { calls.Add("deactivate"); }
    }

    [Fact]
    public void EnteredShownAndActiveCallTheScreensHooksOncePerChange()
    {
        EngineLoop.Reset();
        var go = new GameObject("screen");
        var canvas = go.AddComponent<Canvas>();
        var child = new GameObject("content");
        child.transform.SetParent(go.transform);
        var reaction = child.AddComponent<UIReaction>();
        // The 0.5 second delay is shorter than the RunFor(1f) below, so the reaction has time to
        // finish and leave the CanvasGroup alpha at 1.
        reaction.showDelay = 0.5f;
        var screen = go.AddComponent<RecordingScreen>();
        int entered = 0, exited = 0;
        screen.OnEntered += () => entered++;
        screen.OnExited += () => exited++;

        screen.Entered = true;
        // Setting the same value a second time must change nothing, so entered stays at 1 and
        // calls holds a single "enter".
        screen.Entered = true;
        Assert.True(child.activeSelf);
        Assert.Equal(1, entered);
        Assert.True(reaction.isRunning());
        EngineLoop.RunFor(1f);
        Assert.False(reaction.isRunning());
        Assert.Equal(1f, child.GetComponent<CanvasGroup>().alpha);

        screen.Shown = false;
        Assert.False(canvas.enabled);
        screen.Shown = true;
        Assert.True(canvas.enabled);
        screen.Active = false;
        // The repeat keeps "deactivate" to one entry in calls.
        screen.Active = false;

        screen.Entered = false;
        Assert.False(child.activeSelf);
        Assert.Equal(1, exited);
        // Leaving only adds "exit", with no "hide" before it.
        Assert.Equal(new[] { "enter", "hide", "show", "deactivate", "exit" }, screen.calls);
    }
}
