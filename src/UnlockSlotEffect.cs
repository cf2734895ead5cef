/*
 * Keeps the animation and particles stopped until Play starts both.
 */
using UnityEngine;

public class UnlockSlotEffect : MonoBehaviour {

  public Animation ani;
  public ParticleSystem particles;

  void Start() {
    ani.Stop();
    particles.Stop();
  }

  public void Play() {
    ani.Play();
    particles.Play();
  }
}
