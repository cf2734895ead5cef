/*
 * Debug overlay that shows the tutorial queue while its group alpha is exactly 1. The toggle flips
 * an existing display between 0 and 1 alpha. If there is none, it loads the prefab from an asset
 * bundle and uses the bundle manager to run the coroutine, since the static method has no
 * instance.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class DebugDisplay : MonoBehaviour
{
  public CanvasGroup tutorialQueueGroup;
  public TextMeshProUGUI tutorialQueueInfo;

  void Update() {
    if (tutorialQueueGroup.alpha == 1f) {
      // The text is assigned only when the queue info has changed.
      if (tutorialQueueInfo.text != TutorialManager.instance.QueueInfo()) {
        tutorialQueueInfo.text = TutorialManager.instance.QueueInfo();
      }
    }
  }

  public static void ToggleTutorialQueueInfo() {
    var display = FindObjectOfType<DebugDisplay>();
    if (display == null) {
      AssetBundleManager.instance.StartCoroutine(InitDisplay());
      return;
    }

    display.tutorialQueueGroup.alpha = display.tutorialQueueGroup.alpha == 0f ? 1 : 0;
  }
  static IEnumerator InitDisplay() {
    AssetBundleLoadAssetOperation op = AssetBundleManager.instance.LoadAssetAsync("ui_debug_display", "DebugDisplay");

    while (!op.IsDone()) {
      yield return null;
    }

    var obj = AssetBundleManager.ConvertObject<GameObject>(op.GetAsset());
    Instantiate(obj);
  }
}
