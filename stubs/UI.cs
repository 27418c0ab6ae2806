// Stand-in for Unity's UI (UnityEngine.UI), UnityEvents (UnityEngine.Events) and the event
// system (UnityEngine.EventSystems): the state the scripts read and write, and the events they hook.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();

        internal UnityEventBase Copy(Func<Delegate, Delegate> repoint)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = listeners.Select(repoint).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : MonoBehaviour
    {
        bool _isOn = true;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        /// <summary>A change invokes onValueChanged.</summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        float _value;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        /// <summary>Kept within 0..1; a change invokes onValueChanged.</summary>
        public float value
        {
            get => _value;
            set
            {
                // Unity clamps to the slider's own minValue..maxValue, which is 0..1 by default;
                // this stub always clamps to 0..1.
                value = Math.Clamp(value, 0, 1);
                if (_value != value)
                {
                    _value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// Unity makes an EventSystem current when it is enabled; this stub makes each newly
        /// constructed one current.
        /// </summary>
        public EventSystem() => current = this;

        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// Unity also sends deselect and select events; this stub only stores the object.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}
