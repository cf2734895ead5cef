// Stand-in for Unity's UnityEngine.UI.Slider and Scrollbar (see README): the slider's value is kept within its range, raising onValueChanged when it moves.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float minValueField, maxValueField = 1f, valueField;
        bool wholeNumbersField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => minValueField; set { minValueField = value; Set(valueField); } }
        public float maxValue { get => maxValueField; set { maxValueField = value; Set(valueField); } }
        public bool wholeNumbers { get => wholeNumbersField; set { wholeNumbersField = value; Set(valueField); } }

        public virtual float value { get => valueField; set => Set(value); }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValueField, maxValueField) ? 0f : Mathf.InverseLerp(minValueField, maxValueField, valueField);
            set => this.value = Mathf.Lerp(minValueField, maxValueField, value);
        }

        void Set(float v)
        {
            v = Mathf.Clamp(v, minValueField, maxValueField);
            if (wholeNumbersField) v = Mathf.Round(v);
            if (v == valueField) return;
            valueField = v;
            onValueChanged.Invoke(v);
        }
    }

    /// <summary>
    /// This Scrollbar has no members of its own, such as value, size or onValueChanged, all of
    /// which Unity's Scrollbar has.
    /// </summary>
    public class Scrollbar : Selectable { }
}
