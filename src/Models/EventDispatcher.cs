/*
 * Implements a string-keyed event bus. Each event name holds an ordered list of callbacks.
 * Dispatch creates a new event, while Prolongate lets subclasses re-deliver an existing one. Both
 * call a snapshot of the list in order, stop once a listener calls StopPropagation, and log a
 * listener's exception as a warning without stopping the rest.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Scripts.Models {
    public delegate void EventDispatcherDelegate(EngineEvent eventEngine);
    public interface IEventDispatcher {
        void AddListener(string evtName, EventDispatcherDelegate callback, int priority = 0);
        void RemoveListener(string evtName, EventDispatcherDelegate callback);
    }
    
    /// <summary>
    /// Carries the event name, the sending dispatcher and an optional payload; Interrupt is checked
    /// between listeners.
    /// </summary>
    public sealed class EngineEvent {
        public const string CHANGE = "change";
        public const string ON_CHANGED = "on_changed";

        public EventDispatcher Target => _target;
        public string Type => _type;
        public object Params => _data;
        public bool Interrupt => _interrupt;
        
        private EventDispatcher _target;
        private string _type;
        private object _data;
        private bool _interrupt;

        public EngineEvent(string type, EventDispatcher eventDispatcher, object data = null) {
            _type = type;
            _target = eventDispatcher;
            _data = data;
        }

        public void StopPropagation() => _interrupt = true;
    }

    public class EventDispatcher : IEventDispatcher {
        private volatile Dictionary<string, List<EventDispatcherDelegate>> _listeners;

        /// <summary>
        /// Created lazily by AddListener or RemoveListener. Dispatch and Prolongate read the raw
        /// field, so they return early when nothing was ever registered.
        /// </summary>
        private Dictionary<string, List<EventDispatcherDelegate>> m_listeners => _listeners ??= new Dictionary<string, List<EventDispatcherDelegate>>();

        public void AddListener(string evtName, EventDispatcherDelegate callback, int priority = 0) {
            if (m_listeners.TryGetValue(evtName, out var listeners)) {
                listeners.Remove(callback);
                // Re-adding a callback moves it rather than duplicating it. Lower priority runs
                // earlier: list [a,b] with AddListener(c, 1) becomes [a,c,b]. Priority must lie
                // within 0..Count after removal or Insert throws. It is ignored for a new event
                // name.
                listeners.Insert(priority, callback);
            } else {
                listeners = new List<EventDispatcherDelegate> { callback };
                m_listeners.Add(evtName, listeners);
            }
        }

        public void RemoveListener(
            string evtName, EventDispatcherDelegate callback) {
            if (m_listeners.TryGetValue(evtName, out var listeners)) {
                listeners.Remove(callback);
            }
        }

        /// <summary>
        /// Target and Interrupt come from the passed event, so an event that was already stopped
        /// reaches no listener.
        /// </summary>
        protected void Prolongate(EngineEvent engineEvent) {
            List<EventDispatcherDelegate> listeners = null;
            if (!(_listeners?.TryGetValue(engineEvent.Type, out listeners) ?? false)) {
                return;
            }
            
            // Listeners may subscribe or unsubscribe during the loop. The Contains check skips any
            // removed since the snapshot, and new ones wait for the next delivery.
            var cLinks = listeners.ToArray();
            for (int count = cLinks.Length, i = 0; i < count && !engineEvent.Interrupt; i++) {
                var cLink = cLinks[i];
                if (listeners.Contains(cLink)) {
                    try {
                        cLink(engineEvent);
                    } catch (Exception e) {
                        Debug.LogWarning(e);
                    }
                }
            }
        }
        
        public void Dispatch(string evtName, object data = null) {
            List<EventDispatcherDelegate> listeners = null;
            if (!(_listeners?.TryGetValue(evtName, out listeners) ?? false)) {
                return;
            }

            var engineEvent = new EngineEvent(evtName, this, data);

            var cLinks = listeners.ToArray();
            for (int count = cLinks.Length, i = 0; i < count && !engineEvent.Interrupt; i++) {
                var cLink = cLinks[i];
                if (listeners.Contains(cLink)) {
                    try {
                        cLink(engineEvent);
                    } catch (Exception e) {
                        Debug.LogWarning(e);
                    }
                }
            }
        }
    }
}
