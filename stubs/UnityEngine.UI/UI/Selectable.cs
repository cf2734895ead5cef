// Stand-in for Unity's UnityEngine.UI.Selectable, ColorBlock, Button, Toggle and ToggleGroup (see README).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
        };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }
        // Without a target graphic set, the object's own Image is the one tinted.
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }

        // Interactable when it is and every CanvasGroup above lets it be.
        public virtual bool IsInteractable()
        {
            CanvasGroup.Combined(transform, out _, out bool groups, out _);
            return interactable && groups;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // Whether a pointer press reaches it: active, interactable, and no group above blocks raycasts away.
        protected bool CanBePressed()
        {
            CanvasGroup.Combined(transform, out _, out _, out bool raycasts);
            return IsActive() && IsInteractable() && raycasts;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A click: runs the listeners when the button is active and can be pressed.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanBePressed()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool isOnValue;
        ToggleGroup groupValue;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => groupValue;
            set
            {
                groupValue?.toggles.Remove(this);
                groupValue = value;
                if (value == null) return;
                if (!value.toggles.Contains(this)) value.toggles.Add(this);
                if (isOnValue) value.NotifyToggleOn(this);
            }
        }

        public bool isOn
        {
            get => isOnValue;
            set
            {
                if (value == isOnValue) return;
                // In a group that does not allow switching off, the last toggle on stays on.
                if (!value && groupValue != null && !groupValue.allowSwitchOff && !groupValue.toggles.Any(t => t != this && t.isOn)) return;
                isOnValue = value;
                if (value && groupValue != null) groupValue.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanBePressed()) isOn = !isOn;
        }
    }

    // Keeps at most one of its toggles on.
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in toggles.ToArray())
                if (t != toggle) t.isOn = false;
        }

        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);
    }
}
