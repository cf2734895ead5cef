/*
 * Defines two singleton types that differ only in how they are created and checks instance, exists
 * and DestroySelf on them. The constructor resets the frame loop and clears the quitting flag, so
 * each test starts with no instance and with creation allowed.
 */
using UnityEngine;
using Xunit;

// SingletonMonoBehaviour's rules for its one instance, run through the engine stand-in's frame loop.
public class SingletonMonoBehaviourTests
{
    /// <summary>
    /// With CreateOnRequest, reading instance builds the object; with DontCreateOnRequest, instance
    /// stays null until an object wakes.
    /// </summary>
    public class OnRequest : SingletonMonoBehaviour<OnRequest, CreateOnRequest> { }
    public class OnlyWhenAwake : SingletonMonoBehaviour<OnlyWhenAwake, DontCreateOnRequest> { }

    public SingletonMonoBehaviourTests()
    {
        EngineLoop.Reset();
        SingletonTeardown.sIsApplicationQuitting = false;
    }

    [Fact]
    public void AskingCreatesOneInstanceKeptUnderSingletons()
    {
        var first = OnRequest.instance;
        Assert.NotNull(first);
        Assert.Same(first, OnRequest.instance);
        Assert.Equal("Singletons", first.transform.parent.name);
        Assert.Single(Object.FindObjectsOfType<OnRequest>());
    }

    [Fact]
    public void ADuplicateNeitherReplacesNorClearsTheInstance()
    {
        var first = OnRequest.instance;
        var duplicate = new GameObject("duplicate").AddComponent<OnRequest>();
        Assert.Same(first, OnRequest.instance);
        Object.Destroy(duplicate.gameObject);
        // Destroy takes effect at the end of the frame, so a frame runs before checking that the
        // instance survived.
        EngineLoop.RunFrame();
        Assert.True(OnRequest.exists);
        Assert.Same(first, OnRequest.instance);
    }

    [Fact]
    public void DestroySelfClearsSoTheNextRequestMakesANewOne()
    {
        var first = OnRequest.instance;
        first.DestroySelf();
        EngineLoop.RunFrame();
        Assert.True(first == null);
        var second = OnRequest.instance;
        Assert.NotNull(second);
        Assert.NotSame(first, second);
    }

    [Fact]
    public void WithoutCreateOnlyAnAwakenedObjectRegistersAndQuitStopsCreation()
    {
        Assert.Null(OnlyWhenAwake.instance);
        var woken = new GameObject("woken").AddComponent<OnlyWhenAwake>();
        Assert.Same(woken, OnlyWhenAwake.instance);
        // After Quit, no instance is kept or created, so the woken one stops counting and
        // OnRequest gives null without making an object.
        Application.Quit();
        Assert.False(OnlyWhenAwake.exists);
        Assert.Null(OnRequest.instance);
        Assert.Empty(Object.FindObjectsOfType<OnRequest>());
    }
}
