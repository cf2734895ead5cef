/*
 * Waits for the character's mission with the symbol, then travels to and resumes that mission's
 * current quest, calling the callback whatever the success value.
 */
using TelveVia;

public class StartQuestInMissionCommand : TutorialCommand
{
    public string symbol;

    public StartQuestInMissionCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("symbol", ref symbol);
    }

    public override void Execute(System.Action callback)
    {
        // The wait runs as a coroutine on TutorialManager because commands are not MonoBehaviours.
        TutorialManager.instance.StartCoroutine(
            Account.Instance.character.WaitForMission(symbol, mission =>
            {
                mission.current_quest.TravelAndResume(success => 
                {
                    callback();
                });
            }));
    }
}
