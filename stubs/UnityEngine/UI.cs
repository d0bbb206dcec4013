// Stand-in for Unity's UnityEngine.Events (UnityEvent with runtime listeners) and UnityEngine.UI
// (Toggle, RawImage): the state the scripts set and read, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<in T0>(T0 arg0);
    public delegate void UnityAction<in T0, in T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<in T0, in T1, in T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public class UnityEvent
    {
        /// <summary>
        /// Only listeners added at run time are held here. Unity's UnityEvent also invokes the
        /// persistent listeners set in the Inspector, which this stub never has.
        /// </summary>
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);

        public void RemoveListener(UnityAction call) => _calls.Remove(call);

        public void Invoke()
        {
            foreach (var call in _calls.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _calls.Add(call);

        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in _calls.ToArray())
            {
                call(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1>
    {
        private readonly List<UnityAction<T0, T1>> _calls = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) => _calls.Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => _calls.Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var call in _calls.ToArray())
            {
                call(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2>
    {
        private readonly List<UnityAction<T0, T1, T2>> _calls = new List<UnityAction<T0, T1, T2>>();

        public void AddListener(UnityAction<T0, T1, T2> call) => _calls.Add(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => _calls.Remove(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var call in _calls.ToArray())
            {
                call(arg0, arg1, arg2);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Toggle : MonoBehaviour
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>
        /// A real change tells onValueChanged, as a click on the toggle does.
        /// </summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }

                // Unlike Unity's Toggle, no toggle group is told and no checkmark graphic changes.
                // Only the stored value changes and the event fires.
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class RawImage : MonoBehaviour
    {
        public Color color = Color.white;
    }
}
