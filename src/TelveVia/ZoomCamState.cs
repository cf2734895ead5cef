namespace TelveVia
{
	// The zoom camera's saved state for a feature setup's postcard view.
	public class ZoomCamState
	{
	}
}
