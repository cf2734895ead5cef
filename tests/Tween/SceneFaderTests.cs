using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// SceneFader's fades and UIPulse's looping pulse, which wait on DOTween tweens run by the engine stand-in's frame loop.
public class SceneFaderTests
{
    public SceneFaderTests()
    {
        EngineLoop.Reset();
        SingletonTeardown.sIsApplicationQuitting = false;
    }

    [Fact]
    public void FadeOutEasesTheCoverInThenKeepsTheCanvasOnAndCallsBack()
    {
        // The fader's object as a scene holds it, with the components SceneFader requires.
        new GameObject("fader", typeof(Canvas), typeof(CanvasScaler), typeof(CanvasRenderer), typeof(CanvasGroup)).AddComponent<SceneFader>();
        bool done = false;
        SceneFader.FadeOut(0.5f, Color.red, Ease.InOutCubic, () => done = true);
        var group = SceneFader.instance.GetComponent<CanvasGroup>();
        var canvas = SceneFader.instance.GetComponent<Canvas>();
        Assert.True(canvas.enabled);

        EngineLoop.RunFrame(0.125f);
        Assert.Equal(0.0625f, group.alpha, 4); // a quarter of the way along InOutCubic: 4 * 0.25^3
        EngineLoop.RunFrame(0.125f);
        Assert.Equal(0.5f, group.alpha, 4);
        Assert.False(done);

        EngineLoop.RunFor(0.3f);
        Assert.Equal(1f, group.alpha);
        Assert.True(canvas.enabled);
        Assert.True(done);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void PulseStoppedMidCycleEndsTheCycleThenRestartsFromTheTop()
    {
        var go = new GameObject("button");
        go.SetActive(false);
        var pulse = go.AddComponent<UIPulse>();
        pulse.scale = new UIPulse.ScaleSettings { active = true, min = Vector3.one, max = new Vector3(2f, 2f, 2f) };
        pulse.image = new UIPulse.ImageSettings();
        pulse.materialFloat = new UIPulse.MaterialFloatSettings();
        pulse.materialColor = new UIPulse.MaterialColorSettings();
        pulse.delayBetweenPulses = 0.5f; // a cycle: 0.5 s up, 0.5 s down, 0.5 s still
        pulse.beginOnStart = true;
        go.SetActive(true);

        EngineLoop.RunFrame(0.25f);
        Assert.Equal(1.125f, go.transform.localScale.x, 4); // InCubic half way up: 1 + 0.5^3
        EngineLoop.RunFrame(0.25f);
        Assert.Equal(2f, go.transform.localScale.x, 4);
        EngineLoop.RunFrame(0.75f);
        Assert.Equal(1f, go.transform.localScale.x, 4);

        EngineLoop.RunFrame(0.75f); // into the second cycle, at its peak
        Assert.Equal(2f, go.transform.localScale.x, 4);
        pulse.StopPulse(true);
        Assert.True(pulse.IsPlaying());
        EngineLoop.RunFor(2f);
        Assert.False(pulse.IsPlaying());
        Assert.Equal(1f, go.transform.localScale.x, 4);

        pulse.StartPulse();
        EngineLoop.RunFrame(0.5f);
        Assert.Equal(2f, go.transform.localScale.x, 4);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
