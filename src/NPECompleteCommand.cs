/// <summary>
/// Sets npe_complete on the account, refreshes featured offers and tracks the event, then
/// continues. With skip_content set, it continues only after SkipNPEContent succeeds; errors go to
/// the standard error handler.
/// </summary>
public class NPECompleteCommand : TutorialCommand
{
    public bool skip_content;

    public NPECompleteCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("skip_content", ref skip_content);
    }

    public override void Execute(System.Action callback)
    {
        Account.Instance.npe_complete = true;
        CommerceMessages.RefreshFeaturedOffers(null, null);
        AppsFlyerDelegate.TrackNPEComplete();

        if(skip_content)
        {
            CharacterMessages.SkipNPEContent((response) =>
            {
                callback();
            }, ErrorPanel.DoStandardError);
        }
        else
        {
            callback();
        }
    }
}
