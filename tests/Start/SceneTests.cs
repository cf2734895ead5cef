using UnityEngine;
using Xunit;

// The host's first scene: the game's mixer is there with the fields a scene wires, so the game's code can use them.
public class SceneTests
{
    [Fact]
    public void FirstSceneHoldsTheMixerWithItsFieldsWired()
    {
        EngineLoop.Reset();
        Host.Scene.Load();
        var mixer = MasterMixer.instance;
        Assert.NotNull(mixer);
        Assert.NotNull(mixer.groups.music);
        mixer.muteVoiceOvers();
        Assert.True(mixer.mixer.GetFloat("VoiceOverVol", out var volume) && volume == -80f);
    }
}
