/*
 * Opens the sector map, moves it to position over the given time, and continues only when that
 * move completes.
 */
using UnityEngine;

public class ZoomMapCommand : TutorialCommand
{
	public Vector2 position;
	public float time;

	public ZoomMapCommand()
	{
	}

	public override void Serialize(JsonSerializable.IStreamSerializer s)
	{
	    s.Serialize("position", ref position);
		s.Serialize("time", ref time);
	}

	public override void Execute(System.Action callback)
	{
	    SectorMapPanel.Open().ToPoint(position).Time(time).OnComplete(callback).Show();
	}
}
