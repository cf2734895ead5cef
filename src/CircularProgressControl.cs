/*
 * Drives a radial fill image and a percentage label from a fraction, truncating the label, so
 * 0.456 fills the image to 0.456 and reads 45%.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CircularProgressControl : MonoBehaviour {
    public Image fillImage;
    public TextMeshProUGUI amountTxt;

    float _value;

    void Start() {
        Set(_value);
    }

    public void Set(float amount) {
        _value = amount;
        fillImage.fillAmount = amount;
        amountTxt.text = string.Format("{0}%", (int)(amount * 100));

    }
}
