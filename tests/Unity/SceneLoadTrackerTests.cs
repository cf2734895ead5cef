/*
 * The test makes the scene root itself after each LoadAdd, by creating an object that carries
 * SceneLoadTracker, and runs frames so the tracker can register it under the pending name.
 */
using UnityEngine;
using Xunit;

// SceneLoadTracker keeps one root object per scene name, replacing the earlier one when a scene loads again.
public class SceneLoadTrackerTests
{
    class Owner : MonoBehaviour { }

    [Fact]
    public void ASceneLoadedAgainReplacesItsTrackedObject()
    {
        EngineLoop.Reset();
        // UnloadAll empties any map left by earlier tests.
        SceneLoadTracker.UnloadAll();
        var owner = new GameObject("owner").AddComponent<Owner>();
        bool done = false;
        SceneLoadTracker.LoadAdd(owner, "Navigation", true, () => done = true);
        var first = new GameObject("scene root", typeof(SceneLoadTracker));
        Assert.True(EngineLoop.RunUntil(() => done, 1f));
        Assert.Same(first, SceneLoadTracker.GetMap()["Navigation"]);

        SceneLoadTracker.LoadAdd(owner, "Navigation", false);
        var second = new GameObject("scene root", typeof(SceneLoadTracker));
        EngineLoop.RunFrame();
        // Unity's overloaded == is true for a destroyed object, which shows that the replaced root
        // was removed.
        Assert.True(first == null);
        Assert.Same(second, SceneLoadTracker.GetMap()["Navigation"]);

        Assert.True(SceneLoadTracker.Unload("Navigation"));
        Assert.True(second == null);
    }
}
