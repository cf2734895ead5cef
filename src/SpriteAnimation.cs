using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays frames on the object's Image at framesPerSecond, looping, while it is active.
/// </summary>
public class SpriteAnimation : MonoBehaviour
{
    public Sprite[] frames;
    public float framesPerSecond = 12f;

    private Image _image;
    private float _time;

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        _time = 0f;
    }

    private void Update()
    {
        if (frames == null || frames.Length == 0)
        {
            return;
        }
        _time += Time.deltaTime;
        _image.sprite = frames[(int)(_time * framesPerSecond) % frames.Length];
    }
}
