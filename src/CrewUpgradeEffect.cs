/*
 * Floating text effect. Create copies a prototype under a root, sets its text and returns a
 * DOTween sequence for the caller. The sequence fades in over 0.2 s and starts the particles. It
 * then fades out over 2.5 s while the text rises 1.5 world units.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class CrewUpgradeEffect : MonoBehaviour {

  public RectTransform effect;
  public TextMeshProUGUI effectText;
  public CanvasGroup effectGroup;
  public ParticleSystem particles;
  public ParticleSystem subEmitter;

  /// <summary>
  /// Particles stay stopped until the fade-in tween begins.
  /// </summary>
  void Start() {
    particles.Stop();
    subEmitter.Stop();
  }

  public void Set(RectTransform root, string effectText) {
    this.effectText.text = effectText;
    transform.SetParent(root);
    transform.Reset();
  }

  public Sequence AnimateFloat() {
    var sequence = DOTween.Sequence();

    sequence.Append(effectGroup.DOFade(1f, 0.2f).SetEase(Ease.OutSine).OnStart(() =>
    {
      particles.Play();
      subEmitter.Play();
    }));

    // The target is taken when the sequence is built, so any later move of the text is not
    // included.
    var target = effectText.rectTransform.position + new Vector3(0f, 1.5f, 0f);
    sequence.Append(effectGroup.DOFade(0f, 2.5f).SetEase(Ease.OutSine));
    sequence.Join(effectText.rectTransform.DOMove(target, 2.5f).SetEase(Ease.OutSine));
    sequence.AppendCallback(Cleanup);

    return sequence;
  }


  void Cleanup() {
    transform.SetParent(null);
    Destroy(this.gameObject);
  }

  public static Sequence Create(CrewUpgradeEffect prototype, RectTransform root, string text) {
    var obj = Instantiate(prototype);
    obj.Set(root, text);
    return obj.AnimateFloat();
  }
}
