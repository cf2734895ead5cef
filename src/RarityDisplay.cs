/*
 * Shows a rarity as a row of pip images cloned from one template image. The first rarity pips are
 * filled and any beyond the maximum are hidden. The pip list only grows, so later calls reuse and
 * recolour existing clones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RarityDisplay : MonoBehaviour
{
    public Sprite emptySprite;
    public Color emptyColor = Color.white;
    public Sprite fullSprite;
    public Color fullColor = Color.white;
    public Image baseImage;

    private int _rarity;
    private int _maxRarity;

    private List<Image> _images = new List<Image>();

    public void SetRarity(int rarity, int maxRarity)
    {
        if (_images.Count == 0)
        {
            _images.Add(baseImage);
        }

        // Runs over the larger of maxRarity and the pip count, so pips left over from an earlier,
        // larger maximum get hidden. Example: rarity 2 with max 4 gives pips 0–1 full, 2–3 empty,
        // and any extra pips inactive.
        for (int i = 0; i < maxRarity || i < _images.Count; i++)
        {
            Image image = null;
            if (i < _images.Count)
            {
                image = _images[i];
            }
            else
            {
                image = Instantiate(baseImage);
                image.transform.SetParent(transform, false);
                image.transform.localScale = Vector3.one;
                _images.Add(image);
            }

            image.sprite = rarity > i ? fullSprite : emptySprite;
            image.color = rarity > i ? fullColor : emptyColor;
            image.gameObject.SetActive(i < maxRarity);
        }
    }

    public Sequence AnimateRarity(int rarity, int maxRarity)
    {
        Sequence sequence = DOTween.Sequence();
        this.SetRarity(rarity, maxRarity);
        // Needs rarity between 1 and the pip count. The last filled pip is reset to the empty
        // colour so that its tween back to the full colour, joined with a scale punch, is visible.
        Image image = _images[rarity - 1];
        image.color = emptyColor;

        sequence.Append(image.DOColor(fullColor, 1.5f));
        sequence.Join(image.transform.DOPunchScale(new Vector3(1.2f, 1.2f, 1f), 1f, 1, 0.2f).SetEase(Ease.InBack));

        return sequence;
    }
}
