/*
 * Animates a LineRenderer beam between two transforms in three timed phases: the tip grows from
 * source to destination over speed seconds, the full beam holds for duration seconds, then the
 * tail slides to the destination over speed seconds. OnBeginHit, OnEndHit and OnFinished fire at
 * the phase changes, and finishing clears both endpoints so the beam stays idle until new ones are
 * set.
 */
using UnityEngine;

public class Phaser : Projectile {
  private LineRenderer lineRenderer;
  private float timer;
  private int phase; //0 = Speed, 1 = duration, 2 = decay

  void Awake()
  {
    lineRenderer = GetComponent<LineRenderer>();
  }

	void LateUpdate ()
  {
    if (source == null || destination == null)
      return;

    if (lineRenderer == null)
      lineRenderer = GetComponent<LineRenderer>();

    timer += Time.deltaTime;

    if (phase == 0)
    {
      if (timer < speed)
      {
        // With speed 0.5 and timer 0.25, t is 0.5 and the tip sits halfway.
        var t = Mathf.Clamp01(timer / speed);
        if (lineRenderer != null)
        {
          lineRenderer.SetPosition(0, source.position);
          lineRenderer.SetPosition(1, Vector3.Lerp(source.position, destination.position, t));
        }
      }
      else
      {
        phase = 1;
        timer = 0.0f;
        if (OnBeginHit != null)
          OnBeginHit();
      }
    }
    // This is not else-if, so a phase change falls straight into the next phase's block in the
    // same frame, with its timer just reset.
    if (phase == 1)
    {
      if (lineRenderer != null)
      {
        lineRenderer.SetPosition(0, source.position);
        lineRenderer.SetPosition(1, destination.position);
      }

      if (timer > duration)
      {
        phase = 2;
        timer = 0.0f;
        if (OnEndHit != null)
          OnEndHit();
      }
    }
    if(phase ==2)
    {
      var t2 = Mathf.Clamp01(timer / speed);
      if (lineRenderer != null)
      {
        lineRenderer.SetPosition(0, Vector3.Lerp(source.position, destination.position, t2));
        lineRenderer.SetPosition(1, destination.position);
      }
      if(timer > speed)
      {
        phase = 0;
        timer = 0.0f;
        source = null;
        destination = null;
        if (OnFinished != null)
          OnFinished();
      }
    }
	}

}
