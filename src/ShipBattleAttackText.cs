/*
 * Floating world-space text label. StartText places and shows the text, then a coroutine waits for
 * an optional delay, moves the text up by Yspeed while blending its colour over the duration, and
 * hides it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
public class ShipBattleAttackText : MonoBehaviour
{
    public TextMesh text;
    public Renderer rend;
    public float Yspeed;

    // Use this for initialization
    void Start()
    {
        text = GetComponent<TextMesh>();
        rend = gameObject.GetComponent<Renderer>();
        // The label stays hidden until StartText is called.
        rend.enabled = false;
        text.text = string.Empty;
    }

    public void StartText(Vector3 position, string display, Color startCol, Color endCol, 
		float duration = 2, float delay = 0)
    {
        transform.position = position;
        text.text = display;
        text.color = startCol;
        Vector3 basePos = position;
        rend.enabled = true;

        // Stops any running animation so a pooled label can be reused while it is still moving.
        StopAllCoroutines();
        StartCoroutine(AnimateText(basePos, startCol, endCol, duration, delay));

    }

    IEnumerator AnimateText(Vector3 position, Color startCol, Color endCol, 
		float duration = 2, float delay = 0)
    {
        // During the delay the text is already visible at its start position in its start colour.
        yield return new WaitForSeconds(delay);

        float timer = 0;
        float progress = 0;        
        float dur = duration;
        Color color;
        Vector3 newPos = position;
        while (timer < dur)
        {
            timer += Time.deltaTime;
            // Progress runs from 0 toward 1 and may pass 1 slightly on the last frame; with a
            // duration of 2 and a Yspeed of 1, the label is 0.5 higher after 1 second.
            progress = (timer / dur);

            color = Color.Lerp(startCol, endCol, progress);

            newPos.y = position.y + Yspeed * progress;
            transform.position = newPos;
            text.color = color;

            yield return null;
        }

        EndText();
    }

    public void EndText()
    {
        text.text = string.Empty;
        rend.enabled = false;
    }
}
