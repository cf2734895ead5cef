/*
 * Holds the device's render quality: the shader tier the space scenes pick their materials by, and
 * the screen scale (rendering below native resolution on dense screens). ApplyScreenSize changes
 * the resolution only once the start-up screens allow it (canApplyScreenSize).
 */
using UnityEngine;

public class QualityManager : SingletonMonoBehaviour<QualityManager, CreateOnRequest> {

	public enum ShaderLevel {
		kLow,
		kMedium,
		kHigh
	}

	/// <summary>
	/// Dots per inch above which the default screen scale renders below native resolution.
	/// </summary>
	private const float kTargetDPI = 320f;

	public ShaderLevel shaderQuality = ShaderLevel.kHigh;

	/// <summary>
	/// Fraction of the native resolution rendered, 0.5 to 1.
	/// </summary>
	public float screenScale = 1f;

	public bool canApplyScreenSize;

	private int _nativeWidth;
	private int _nativeHeight;

	/// <summary>
	/// The screen's density at the current scale.
	/// </summary>
	public float currentDPI {
		get { return Screen.dpi * screenScale; }
	}

	public override void Awake() {
		base.Awake();
		_nativeWidth = Screen.width;
		_nativeHeight = Screen.height;
	}

	public void SetToDefaults() {
		shaderQuality = ShaderLevel.kHigh;
		screenScale = Screen.dpi > kTargetDPI ? Mathf.Clamp(kTargetDPI / Screen.dpi, 0.5f, 1f) : 1f;
		ApplyScreenSize();
	}

	public void ApplyScreenSize() {
		if (!canApplyScreenSize || _nativeWidth <= 0 || _nativeHeight <= 0) {
			return;
		}
		int width = Mathf.RoundToInt(_nativeWidth * screenScale);
		int height = Mathf.RoundToInt(_nativeHeight * screenScale);
		if (width != Screen.width || height != Screen.height) {
			Screen.SetResolution(width, height, true);
		}
	}

	/// <summary>
	/// What the device reports about itself, for the performance debug panel.
	/// </summary>
	public class DeviceInfo {
		public readonly string model = SystemInfo.deviceModel;
		public readonly string gpu = SystemInfo.graphicsDeviceName;
		public readonly int memoryMB = SystemInfo.systemMemorySize;
		public readonly int width = Screen.width;
		public readonly int height = Screen.height;
		public readonly float dpi = Screen.dpi;

		public override string ToString() {
			return "Model  : " + model + "\nGPU    : " + gpu + "\nMemory : " + memoryMB + " MB\nScreen : " + width + " x " + height + " @ " + dpi + " dpi";
		}
	}
}
