/*
 * Sends the current frame rate as a performance event under a label. When asked, it also reports
 * the device's hardware details and current performance level to the server, then continues at
 * once.
 */
using MiniJSON;

using UnityEngine;

public class SendPerformanceDataCommand : TutorialCommand
{
	public bool shouldReport;
	/// <summary>
	/// Defaults to "fps"; an empty label skips the frame rate event.
	/// </summary>
	public string fpsLabel = "fps";

    public SendPerformanceDataCommand()
    {
    }

	/// <summary>
	/// Static, so all instances share it: deserializing any command with begin true sets it, and a
	/// reporting command clears it.
	/// </summary>
	public static bool begin = false;

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
		s.Serialize("send_report", ref shouldReport);
		s.Serialize("fps_label", ref fpsLabel);
		// Reads into a local so that a missing or false begin value never clears the shared flag;
		// only true is copied.
		var beginb = false;
		s.Serialize("begin", ref beginb);
		if (beginb)
			begin = true;
    }

    public override void Execute(System.Action callback)
    {
		if(!string.IsNullOrEmpty(fpsLabel))
		{
			new TalreRia.CustomEvent(PerformanceManager.instance, "performance")
				.Category("FPS")
				.Subcategory(fpsLabel)
				.Value(PerformanceManager.instance.FPS.ToString())
				.Send();
		}


		if (shouldReport)
		{
			PerformanceManager.currentLevel.automode = PerformanceManager.AutoMode.ScreenSizeOnly;
			PerformanceManager.currentLevel.automode = PerformanceManager.AutoMode.Manual;
			// The performance level is serialized to a structure and then to a JSON string, which
			// is sent as one parameter.
			var level = JsonSerializable.Serialize(PerformanceManager.currentLevel);
			var levelString = Json.Serialize(level);
			// The parameter array alternates keys and values.
			NetMsg.Send("device_manager/add_device", true, null, null,
			 new string[]{
				"platform", Application.platform.ToString(),
				"device_type", SystemInfo.deviceType.ToString(),
				"device_model", SystemInfo.deviceModel.ToString(),
				"device_mem_onboard", SystemInfo.systemMemorySize.ToString(),
				"gfx_device_name", SystemInfo.graphicsDeviceName,
				"gfx_vendor", SystemInfo.graphicsDeviceVendor,
				"gfx_version", SystemInfo.graphicsDeviceVersion.ToString(),
				"gfx_memory", SystemInfo.graphicsMemorySize.ToString(),
				"gfx_shader_level", SystemInfo.graphicsShaderLevel.ToString(),
				"cpu_processor_count", SystemInfo.processorCount.ToString(),
				"cpu_processor_type", SystemInfo.processorType.ToString(),
				"screen_size_inches", ScreenUtl.ScreenSizeInches.ToString(),
				"performance_parameters", levelString
			 });

			begin = false;
		}

       callback();
    }
}
