/*
 * Holds the render settings in use (currentLevel: image effects, bundle variant, shader tier,
 * screen scale) and applies them to the quality manager, the asset bundles and every registered
 * LODCamera. It starts from the server's performance profile when one came with the config, and
 * measures frames per second; in Auto mode it steps the effects down while the frame rate stays
 * low and back up while it stays high.
 */
using System.Collections.Generic;
using static JsonSerializable;
using UnityEngine;

public class PerformanceManager : SingletonMonoBehaviour<PerformanceManager, CreateOnRequest> {

	public enum AutoMode {
		Manual,
		ScreenSizeOnly,
		Auto
	}

	/// <summary>
	/// One set of render settings, as the server's performance profile sends it.
	/// </summary>
	public class Level : ISerializable {
		public AutoMode automode = AutoMode.Auto;
		public AssetBundleManager.BundleVariantLevel bundleVariantLevel = VariantLevel.Full;
		public string textureCompressionVariant = string.Empty;
		public QualityManager.ShaderLevel shaderLevel = QualityManager.ShaderLevel.kHigh;
		public float suggestedScreenScale = 1f;
		public bool aberationEnabled = true;
		public bool aberationBlurEnabled = true;
		public bool lensEnabled = true;
		public int lensIteration = 4;
		public bool distortionEnabled = true;
		public bool offScreenEnabled = true;
		public int offScreenFactor = 2;
		public bool alphaFogEnabled = true;
		public bool flotsam = true;

		public void Serialize(IStreamSerializer s) {
			s.SerializeEnum("automode", ref automode);
			s.SerializeEnum("bundle_variant_level", ref bundleVariantLevel);
			s.Serialize("texture_compression_variant", ref textureCompressionVariant);
			s.SerializeEnum("shader_level", ref shaderLevel);
			s.Serialize("suggested_screen_scale", ref suggestedScreenScale);
			s.Serialize("aberation_enabled", ref aberationEnabled);
			s.Serialize("aberation_blur_enabled", ref aberationBlurEnabled);
			s.Serialize("lens_enabled", ref lensEnabled);
			s.Serialize("lens_iteration", ref lensIteration);
			s.Serialize("distortion_enabled", ref distortionEnabled);
			s.Serialize("offscreen_enabled", ref offScreenEnabled);
			s.Serialize("offscreen_factor", ref offScreenFactor);
			s.Serialize("alpha_fog_enabled", ref alphaFogEnabled);
			s.Serialize("flotsam", ref flotsam);
		}

		/// <summary>
		/// Sets the image effects for a step of the effects ladder (0 none ... kTopStep all).
		/// </summary>
		public void SetEffectsStep(int step) {
			alphaFogEnabled = step >= 1;
			offScreenEnabled = step >= 1;
			flotsam = step >= 1;
			lensEnabled = step >= 2;
			lensIteration = step >= kTopStep ? 4 : 2;
			aberationEnabled = step >= kTopStep;
			aberationBlurEnabled = step >= kTopStep;
			distortionEnabled = step >= kTopStep;
		}

		public int EffectsStep {
			get {
				if (aberationEnabled) return kTopStep;
				if (lensEnabled) return 2;
				if (alphaFogEnabled || offScreenEnabled) return 1;
				return 0;
			}
		}
	}

	private const int kTopStep = 3;
	private const float kLowFPS = 20f;
	private const float kHighFPS = 45f;
	/// <summary>
	/// Seconds the frame rate must stay beyond a bound before Auto mode steps.
	/// </summary>
	private const float kAutoSeconds = 5f;

	public static Level currentLevel = new Level();

	public AutoMode autoMode = AutoMode.Auto;

	/// <summary>
	/// Frames per second over the last second.
	/// </summary>
	public float FPS { get; private set; }

	public int framesSinceGC { get; private set; }

	private readonly List<LODCamera> _cameras = new List<LODCamera>();
	private int _frames;
	private float _elapsed;
	private float _lowFor;
	private float _highFor;
	private int _gcCount;

	public override void Awake() {
		base.Awake();
		var config = ConfigFromServer.Instance;
		if (config != null && config.performance_profile != null) {
			currentLevel = config.performance_profile;
			autoMode = currentLevel.automode;
		}
		ApplyLevel(null, true);
		// The bundles are fetched for this level's variant and compression, so they start here.
		if (!AssetBundleManager.instance.isReady) {
			AssetBundleManager.instance.Init();
		}
	}

	public void RegisterCamera(LODCamera cam) {
		if (!_cameras.Contains(cam)) {
			_cameras.Add(cam);
			cam.Apply(currentLevel);
		}
	}

	public void UnregisterCamera(LODCamera cam) {
		_cameras.Remove(cam);
	}

	/// <summary>
	/// Records the live settings (mode, scale, shader tier) into l.
	/// </summary>
	public void CaptureLevel(Level l) {
		l.automode = autoMode;
		if (QualityManager.exists) {
			l.suggestedScreenScale = QualityManager.instance.screenScale;
			l.shaderLevel = QualityManager.instance.shaderQuality;
		}
	}

	/// <summary>
	/// Makes l (or, when null, currentLevel) the current level and applies it. Unless force is set,
	/// nothing is done when l already is the current level.
	/// </summary>
	public void ApplyLevel(Level l, bool force) {
		if (l == null) {
			l = currentLevel;
		}
		else if (l == currentLevel && !force) {
			return;
		}
		currentLevel = l;
		var qm = QualityManager.instance;
		qm.shaderQuality = l.shaderLevel;
		if (autoMode != AutoMode.Manual || force) {
			qm.screenScale = Mathf.Clamp(l.suggestedScreenScale, 0.5f, 1f);
			qm.ApplyScreenSize();
		}
		AssetBundleManager.variantLevel = l.bundleVariantLevel;
		for (int i = _cameras.Count - 1; i >= 0; i--) {
			if (_cameras[i] == null) {
				_cameras.RemoveAt(i);
			}
			else {
				_cameras[i].Apply(l);
			}
		}
	}

	public void IncreaseLevel() {
		StepEffects(1);
	}

	public void ReduceLevel() {
		StepEffects(-1);
	}

	private bool StepEffects(int delta) {
		int step = Mathf.Clamp(currentLevel.EffectsStep + delta, 0, kTopStep);
		if (step == currentLevel.EffectsStep) {
			return false;
		}
		currentLevel.SetEffectsStep(step);
		ApplyLevel(null, true);
		return true;
	}

	public bool IncreaseShader() {
		if (currentLevel.shaderLevel == QualityManager.ShaderLevel.kHigh) {
			return false;
		}
		currentLevel.shaderLevel++;
		return true;
	}

	public bool ReduceShader() {
		if (currentLevel.shaderLevel == QualityManager.ShaderLevel.kLow) {
			return false;
		}
		currentLevel.shaderLevel--;
		return true;
	}

	/// <summary>
	/// A smaller factor renders the off-screen particles at a higher resolution (1, 2 or 4).
	/// </summary>
	public bool IncreaseOffScreen() {
		if (currentLevel.offScreenFactor <= 1) {
			return false;
		}
		currentLevel.offScreenFactor /= 2;
		return true;
	}

	public bool ReduceOffScreen() {
		if (currentLevel.offScreenFactor >= 4) {
			return false;
		}
		currentLevel.offScreenFactor *= 2;
		return true;
	}

	void Update() {
		_frames++;
		framesSinceGC++;
		int gcCount = System.GC.CollectionCount(0);
		if (gcCount != _gcCount) {
			_gcCount = gcCount;
			framesSinceGC = 0;
		}

		_elapsed += Time.unscaledDeltaTime;
		if (_elapsed < 1f) {
			return;
		}
		FPS = _frames / _elapsed;
		if (autoMode == AutoMode.Auto) {
			_lowFor = FPS < kLowFPS ? _lowFor + _elapsed : 0f;
			_highFor = FPS > kHighFPS ? _highFor + _elapsed : 0f;
			if (_lowFor >= kAutoSeconds) {
				_lowFor = 0f;
				ReduceLevel();
			}
			else if (_highFor >= kAutoSeconds) {
				_highFor = 0f;
				IncreaseLevel();
			}
		}
		_frames = 0;
		_elapsed = 0f;
	}
}
