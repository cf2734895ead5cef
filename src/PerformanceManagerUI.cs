/*
 * Draws a fixed grey panel with immediate-mode GUI that shows the frame rate, garbage-collection
 * spacing, screen data and quality state from the PerformanceManager and QualityManager
 * singletons, and lets a tester change them. Every edit either writes into the shared static
 * PerformanceManager.currentLevel or calls one of the manager's step methods, and the changed
 * values are then pushed out by ApplyLevel(null, true). In Auto mode the editable rows become
 * read-only labels, so manual edits only happen while the manager is not choosing levels itself. A
 * button swaps the whole statistics view for a device information dump.
 */
using UnityEngine;
using System;

public class PerformanceManagerUI : MonoBehaviour
{
  public bool drawOverlay;
  /// <summary>
  /// Created on the first OnGUI call and reused afterwards, because OnGUI runs several times per
  /// frame.
  /// </summary>
  Texture2D background;
  /// <summary>
  /// Flipped by the first button; while true, the panel shows only the device information and the
  /// variant line.
  /// </summary>
  bool showDeviceInfo;

  void OnGUI()
  {
    var pm = PerformanceManager.instance;

    pm.CaptureLevel(PerformanceManager.currentLevel);

    if (background == null)
    {
      background = new Texture2D(1, 1);
      background.SetPixel(0, 0, Color.grey);
      background.Apply();
    }

    var qm = QualityManager.instance;

    // Panel rectangle in screen pixels, shared by the box and the layout area so the controls sit
    // on the grey background.
    Rect box = new Rect(100, 100, 400, 400);

    GUI.Box(box, background);
    
    GUILayout.BeginArea(box);

    if(GUILayout.Button("Show Device Info"))
    {
      showDeviceInfo = !showDeviceInfo;
    }
    if (showDeviceInfo)
    {
      // A new DeviceInfo is built on every GUI event while this view is open.
      var info = new QualityManager.DeviceInfo();
      GUILayout.TextArea(info.ToString());
    }
    else
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label("Mode          : " + pm.autoMode.ToString());
      // + steps Manual to ScreenSizeOnly to Auto and does nothing at Auto; - walks back the same
      // way and stops at Manual.
      if (GUILayout.Button("+", GUILayout.Width(20)))
      {
        if(pm.autoMode == PerformanceManager.AutoMode.Manual)
        {
          pm.autoMode = PerformanceManager.AutoMode.ScreenSizeOnly;
        }
        else if (pm.autoMode == PerformanceManager.AutoMode.ScreenSizeOnly)
        {
          pm.autoMode = PerformanceManager.AutoMode.Auto;
        } 
      }
      if (GUILayout.Button("-", GUILayout.Width(20)))
      {
        if (pm.autoMode == PerformanceManager.AutoMode.ScreenSizeOnly)
        {
          pm.autoMode = PerformanceManager.AutoMode.Manual;
        }
        else if (pm.autoMode == PerformanceManager.AutoMode.Auto)
        {
          pm.autoMode = PerformanceManager.AutoMode.ScreenSizeOnly;
        }
      }
      GUILayout.EndHorizontal();

      GUILayout.Label(new GUIContent("FPS            : " + pm.FPS));
      GUILayout.BeginHorizontal();
      GUILayout.EndHorizontal();
      GUILayout.Label(new GUIContent("Frames per GC  : " + pm.framesSinceGC));


      GUILayout.BeginHorizontal();
      GUILayout.Label(new GUIContent("Screen Scale   : " + qm.screenScale));
      if (pm.autoMode != PerformanceManager.AutoMode.Auto)
      {
        if (GUILayout.Button("+", GUILayout.Width(20)))
        {
          // Steps of 0.1 are kept within 0.5 to 1.0, so from 0.95 a press gives 1.05, which is
          // clamped to 1.0. The value is stored as the level's suggestion and takes effect only
          // through ApplyLevel.
          PerformanceManager.currentLevel.suggestedScreenScale = Mathf.Clamp(qm.screenScale + 0.1f, 0.5f, 1.0f);
          pm.ApplyLevel(null, true);
        }
        if (GUILayout.Button("-", GUILayout.Width(20)))
        {
          PerformanceManager.currentLevel.suggestedScreenScale = Mathf.Clamp(qm.screenScale - 0.1f, 0.5f, 1.0f);
          pm.ApplyLevel(null, true);
        }
      }
      GUILayout.EndHorizontal();

      GUILayout.Label(new GUIContent("Resolution     : " + Screen.width + " by " + Screen.height));
      GUILayout.Label(new GUIContent("DPI            : " + qm.currentDPI + " of " + Screen.dpi));


      if (pm.autoMode != PerformanceManager.AutoMode.Auto)
      {
        GUILayout.BeginHorizontal();
        GUILayout.Label(new GUIContent("Image Effects  : "));
        if (GUILayout.Button("+", GUILayout.Width(20)))
        {
          pm.IncreaseLevel();
        }
        if (GUILayout.Button("-", GUILayout.Width(20)))
        {
          pm.ReduceLevel();
        }
        GUILayout.EndHorizontal();
      }
      GUILayout.BeginHorizontal();
      GUILayout.Label(new GUIContent("Shader Quality : " + PerformanceManager.currentLevel.shaderLevel.ToString()));
      if (pm.autoMode != PerformanceManager.AutoMode.Auto)
      {
        if(GUILayout.Button("+", GUILayout.Width(20)))
        {
          // ApplyLevel runs only when the step call returns true, here and in the offscreen row
          // below.
          if(pm.IncreaseShader())
            pm.ApplyLevel(null, true);
        }
        if(GUILayout.Button("-", GUILayout.Width(20)))
        {
          if(pm.ReduceShader())
            pm.ApplyLevel(null, true);
        }
      }
      GUILayout.EndHorizontal();
      GUILayout.BeginHorizontal();
      GUILayout.Label("Offscreen   : " + PerformanceManager.currentLevel.offScreenFactor.ToString());
      if (pm.autoMode != PerformanceManager.AutoMode.Auto)
      {
        if(GUILayout.Button("+", GUILayout.Width(20)))
        {
          if(pm.IncreaseOffScreen())
            pm.ApplyLevel(null, true);
        }
        if(GUILayout.Button("-", GUILayout.Width(20)))
        {
          if(pm.ReduceOffScreen())
            pm.ApplyLevel(null, true);
        }
      }
      GUILayout.EndHorizontal();

      if (pm.autoMode != PerformanceManager.AutoMode.Auto)
      {
        if (DrawBoolOption("Aberation", ref PerformanceManager.currentLevel.aberationEnabled))
          pm.ApplyLevel(null, true);
        // The blur toggle is drawn only while aberration is on, because && short-circuits and
        // DrawBoolOption is never called otherwise.
        if (PerformanceManager.currentLevel.aberationEnabled && DrawBoolOption("Aberation Blur", ref PerformanceManager.currentLevel.aberationBlurEnabled))
          pm.ApplyLevel(null, true);
        if (DrawBoolOption("Lens Bloom", ref PerformanceManager.currentLevel.lensEnabled))
          pm.ApplyLevel(null, true);
        // Lens quality is shown as a toggle over lensIteration: a value above 2 reads as on, and
        // toggling writes 4 or 2.
        bool lensQuality = PerformanceManager.currentLevel.lensIteration > 2;
        if (DrawBoolOption("Lens Quality", ref lensQuality))
        {
          PerformanceManager.currentLevel.lensIteration = lensQuality ? 4 : 2;
          pm.ApplyLevel(null, true);
        }
        if (DrawBoolOption("OffScreen Particles", ref PerformanceManager.currentLevel.offScreenEnabled))
          pm.ApplyLevel(null, true);
        if (DrawBoolOption("Fog", ref PerformanceManager.currentLevel.alphaFogEnabled))
          pm.ApplyLevel(null, true);
        if (DrawBoolOption("Flotsam", ref PerformanceManager.currentLevel.flotsam))
          pm.ApplyLevel(null, true);
      }
      else
      {
        // Read-only view of the same level for Auto mode; it adds the bundle variant level, which
        // the manual view lacks.
        bool lensQuality = PerformanceManager.currentLevel.lensIteration > 2;
        GUILayout.Label("Aberation      : " + (PerformanceManager.currentLevel.aberationEnabled ? "On" : "Off"));
        GUILayout.Label("Aberation Blur : " + (PerformanceManager.currentLevel.aberationBlurEnabled ? "On" : "Off"));
        GUILayout.Label("Lens Bloom     : " + (PerformanceManager.currentLevel.lensEnabled ? "On" : "Off"));
        GUILayout.Label("Lens Quality   : " + (lensQuality ? "Hi" : "Low"));
        GUILayout.Label("OffScreen      : " + (PerformanceManager.currentLevel.offScreenEnabled ? "On" : "Off"));
        GUILayout.Label("Fog            : " + (PerformanceManager.currentLevel.alphaFogEnabled ? "On" : "Off"));
        GUILayout.Label("Bundle Variant : " + PerformanceManager.currentLevel.bundleVariantLevel.ToString());
        GUILayout.Label("Flotsam        : " + (PerformanceManager.currentLevel.flotsam ? "On" : "Off"));
      }

    }

    // Drawn in both views, outside the device-info branch.
    GUILayout.TextArea("Variant        : " + AssetBundleManager.variantLevel.ToString());

    GUILayout.EndArea();
  }

  /// <summary>
  /// Draws one toggle on its own row. When the user flips it, writes the new state through the ref
  /// argument and returns true, so callers reapply the level only on an actual change.
  /// </summary>
  bool DrawBoolOption(string name, ref bool b)
  {
    GUILayout.BeginHorizontal();
    bool res = GUILayout.Toggle(b, name);
    GUILayout.EndHorizontal(); 
    if (res != b){
    
      b = res;
      return true;
    }

    return false;
  }

}
