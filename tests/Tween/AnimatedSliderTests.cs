using UnityEngine;
using UnityEngine.UI;
using Xunit;

// AnimatedSlider (the shuttle's chance bar, a conflict's score bar): a value given before it starts, a new target
// while it animates, and a skip; its fill takes 2 s from empty to full.
public class AnimatedSliderTests
{
    public AnimatedSliderTests()
    {
        EngineLoop.Reset();
        SingletonTeardown.sIsApplicationQuitting = false;
    }

    static AnimatedSlider Make() => new GameObject("chanceSlider", typeof(Slider)).AddComponent<AnimatedSlider>();

    [Fact]
    public void AValueAnimatedToBeforeItStartsCallsBackAndItStartsThere()
    {
        var animated = Make();
        bool done = false;
        animated.AnimateToValue(0.4f, () => done = true);
        Assert.True(done);
        EngineLoop.RunFrame();
        Assert.Equal(0.4f, animated.GetComponent<Slider>().value);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ANewTargetEndsTheOldAnimationAndASkipCallsBackAtTheTarget()
    {
        var animated = Make();
        var slider = animated.GetComponent<Slider>();
        EngineLoop.RunFrame();
        int first = 0, second = 0;
        animated.AnimateToValue(1f, () => first++);
        EngineLoop.RunFrame(0.5f);
        animated.AnimateToValue(0.2f, () => second++);
        Assert.Equal((1, 0), (first, second));   // the first is over once replaced
        EngineLoop.RunFor(3f);
        Assert.Equal((1, 1), (first, second));
        Assert.Equal(0.2f, slider.value, 4);

        float seen = -1f;
        animated.AnimateToValue(0.8f, () => seen = slider.value);
        EngineLoop.RunFrame(0.25f);
        animated.SkipAnimation();
        Assert.Equal(0.8f, seen, 4);
        Assert.Equal(0.8f, slider.value, 4);
    }
}
