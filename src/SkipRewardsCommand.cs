/// <summary>
/// Sets the rewards panel's static skipNext flag and continues at once.
/// </summary>
public class SkipRewardsCommand : TutorialCommand
{
    public SkipRewardsCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        RewardsPanel.skipNext = true;
        callback();
    }
}
