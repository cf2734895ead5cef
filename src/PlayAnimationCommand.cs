/// <summary>
/// Plays a cutscene. It optionally puts text in the subtitles panel and toggles that panel,
/// optionally opens the letterbox bars, then triggers the animation keys. When the animation
/// manager calls back, it closes both panels and calls the callback, so the step lasts as long as
/// the animation. Both panels are closed at the end whether or not they were opened.
/// </summary>
public class PlayAnimationCommand : TutorialCommand
{
    public string[] animation_keys;
    public string text;
    public bool letterbox = true;

    public PlayAnimationCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.SerializeArray("animation_keys", ref animation_keys);
        s.Serialize("text", ref text);
        s.Serialize("letterbox", ref letterbox);
    }

    public override void Execute(System.Action callback)
    {
        // set subtitles panel text
        if(!string.IsNullOrEmpty(text))
        {
            UIMgr.Instance.FindPanel<NPESubtitlesPanel>().narrativeText.text = text;
            UIMgr.Instance.TogglePanel(typeof(NPESubtitlesPanel));
        }
        // show letterbox
        if(letterbox)
        {
            UIMgr.Instance.FindPanel<CinematicBarsPanel>().Open();
        }

        // trigger animation
        TelveVia.AnimationQuestMgr.instance.TriggerEvent(animation_keys, () =>
        {
            // hide subtitle panel, letterbox
            UIMgr.Instance.ClosePanel<CinematicBarsPanel>();
            UIMgr.Instance.ClosePanel<NPESubtitlesPanel>();

            // callback
            callback();
        }, "cutscene");
    }
}
