// Stand-in for Unity's UI, TextMeshPro, UnityEvents and the event system's pointer interfaces,
// written for this project's headless build. Setting a text shows it on standard output; the host
// clicks and hovers through Engine.Click/Hover/Leave.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
                call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _listeners.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        /// <summary>
        /// Always Left in this stub, while Unity reports the button that raised the event.
        /// </summary>
        public InputButton button { get; } = InputButton.Left;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public UnityEvent onClick { get; } = new UnityEvent();

        /// <summary>Clicks count only while the button and every CanvasGroup above it are interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // A disabled or inactive button still fires here, and no CanvasGroup's
            // ignoreParentGroups stops the upward walk, unlike Unity.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return;
            }
            if (interactable) onClick.Invoke();
        }
    }

    public class Slider : MonoBehaviour
    {
        private float _value;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => _value;
            set
            {
                // Range is fixed at 0 to 1, while Unity clamps to minValue and maxValue, which
                // only default to these.
                float clamped = Mathf.Clamp01(value);
                if (clamped == _value) return;
                _value = clamped;
                onValueChanged.Invoke(_value);
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        private string _text = string.Empty;

        public string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                UnityEngine.Engine.Output.WriteLine($"[text] {name}: {value}");
            }
        }
    }
}
