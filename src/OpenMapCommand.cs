/*
 * Opens the sector map at a point, taking the point from a dispute or mission found by symbol when
 * one exists, then continues at once.
 */
using UnityEngine;

public class OpenMapCommand : TutorialCommand
{
    public Vector2 target;

    public string symbol;

    public OpenMapCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("target", ref target);
        s.Serialize("symbol", ref symbol);
    }

    public override void Execute(System.Action callback)
    {
        // if we have an object (dispute or mission) found by symbol, target that instead
        // dispute symbol
        if(!string.IsNullOrEmpty(symbol))
        {
            // A dispute with the symbol wins over a mission; if neither is found, the serialized
            // target is kept.
            var dispute = Account.Instance.character.FindDisputeBySymbol(symbol);
            if(dispute != null)
            {
                target = dispute.marker;
            }
            else
            {
                var mission = Account.Instance.character.GetMissionBySymbol(symbol);
                if(mission != null)
                {
                    target = mission.marker;
                }
            }
        }

        // A zero target means no point, so the map is not opened, but the callback still runs.
        if(target != Vector2.zero)
        {
            SectorMapPanel.Open().ToPoint(target).Show();
        }

        callback();
    }
}
