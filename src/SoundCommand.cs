/// <summary>
/// Plays a sound bundle on an exclusive UI sound channel when a bundle name is given, then
/// continues. The nested Channel enum is a different type from the channel field.
/// </summary>
public class SoundCommand : TutorialCommand
{
    public string bundle;
    public UISoundMgr.ExclusiveChannel channel;

    public SoundCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("bundle", ref bundle);
        s.SerializeEnum("channel", ref channel);
    }

    public override void Execute(System.Action callback)
    {
        if(!string.IsNullOrEmpty(bundle))
        {
            UISoundMgr.PlayExclusive(bundle, channel);
        }
        callback();
    }

    public enum Channel
    {
        Music,
        VoiceOver
    }
}
