public class GrantAchievementCommand : TutorialCommand
{
    public string symbol;

    public GrantAchievementCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("symbol", ref symbol);
    }

    public override void Execute(System.Action callback)
    {
        // The platform answers only on success, so the tutorial does not wait for it
        CloudOnceDelegate.grantAchievement(symbol, () => { });
        callback();
    }
}
