// Stand-in for Unity's UI (UnityEngine.UI and UnityEngine.Events): buttons, sliders, images and texts hold their
// state for the screen command; UnityEvent calls its listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        internal override string Describe() => $"CanvasGroup alpha={alpha:0.##}";
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        internal override string Describe() => $"Image{(enabled ? "" : " (disabled)")} sprite={sprite?.name ?? "none"}{(color.r < 1 ? " " + color : "")}";
    }

    public class RawImage : Graphic
    {
        internal override string Describe() => "RawImage" + (enabled ? " shown" : " hidden");
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        internal override string Describe() => $"Text \"{text}\"";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
        internal override string Describe() => "Button" + (interactable ? "" : " (not interactable)");
    }

    public class Slider : Selectable
    {
        public float maxValue = 1f;
        public RectTransform handleRect;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float current;
        public float value
        {
            get => current;
            set
            {
                // The lower bound is fixed at 0 here, since this stub has no minValue and no
                // wholeNumbers rounding, unlike Unity's Slider, which clamps between minValue and
                // maxValue and can round to whole numbers; with Unity's defaults the two agree.
                float v = Mathf.Clamp(value, 0f, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        internal override string Describe() => $"Slider {current:0.###}";
    }
}
