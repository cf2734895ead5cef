/*
 * Sets the sector map panel's zoom and position from the serialized fields, then calls callback
 * straight away without waiting for anything.
 */
using UnityEngine;

public class InitZoomCommand : TutorialCommand
{
	public Vector2 position;
	public float zoom;

	public InitZoomCommand()
	{
	}

	public override void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.Serialize("position", ref position);
		s.Serialize("zoom", ref zoom);
	}

	public override void Execute(System.Action callback)
	{
		SectorMapPanel.instance.InitZoom(position, zoom);
		callback();
	}
}
