using static JsonSerializable;

/// <summary>
/// A dialog in the tooltip panel: a speaker's portrait, name and line, with its voice over. The
/// tutorial goes on when the player presses continue.
/// </summary>
public class ModalTooltipCommand : TutorialCommand
{
    public string text;

    public string character_name;

    public ImageRef character_image;

    public string vo_bundle;

    public string music_bundle;

    public ModalTooltipCommand()
    {
    }

    public override void Serialize(IStreamSerializer s)
    {
        s.Serialize("text", ref text);
        s.Serialize("character_name", ref character_name);
        s.Serialize("character_image", ref character_image);
        s.Serialize("vo_bundle", ref vo_bundle);
        s.Serialize("music_bundle", ref music_bundle);
    }

    public override void Execute(System.Action callback)
    {
        TutorialTooltipPanel.Build()
            .UseDialog()
            .Message(text)
            .CharacterName(character_name)
            .CharacterPortrait(character_image)
            .PlayVO(vo_bundle)
            .PlayMusic(music_bundle)
            .OnContinue(callback)
            .Show();
    }
}
