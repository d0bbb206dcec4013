/*
 * Static hub that runs registered actions each time Update or LateUpdate is called. Each phase has
 * its own SafeExecute instance, which queues additions and removals and applies them in order at
 * the start of the next Execute. Listeners can therefore register or unregister while actions are
 * running without the list changing during iteration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scripts.Controller
{
    public static class UnityEnvironment
    {
        private static readonly SafeExecute UpdateExecutor = new SafeExecute();
        private static readonly SafeExecute LateUpdateExecutor = new SafeExecute();
        
        public static void Update()
        {
            UpdateExecutor.Execute();
        }

        public static void LateUpdate()
        {
            LateUpdateExecutor.Execute();
        }

        public static void AddUpdateListener(Action action)
        {
            UpdateExecutor.AddListener(action);
        }

        public static void RemoveUpdateListener(Action action)
        {
            UpdateExecutor.RemoveListener(action);
        }

        public static void AddLateUpdateListener(Action action)
        {
            LateUpdateExecutor.AddListener(action);
        }

        public static void RemoveLateUpdateListener(Action action)
        {
            LateUpdateExecutor.RemoveListener(action);
        }
    }
    internal class SafeExecute
    {
        readonly List<Action> _updateActions = new List<Action>();
        /// <summary>
        /// Pending changes in call order, where true means add and false means remove.
        /// </summary>
        private readonly List<(Action, bool)> _safeModified = new List<(Action, bool)>();
        private bool _modified = false;
        public void Execute()
        {
            
            if (_modified)
            {
                // The queue is copied and cleared before it is applied, and then replayed in
                // order, so an add followed by a remove of the same action leaves it out.
                var safe = _safeModified.ToList();
                _safeModified.Clear();
                _modified = false;
                safe.ForEach(mod =>
                {
                    var (action, value) = mod;
                    if (value)
                    {
                        _updateActions.Add(action);
                    }
                    else
                    {
                        // Removes only the first matching entry, so an action added twice stays
                        // registered once after a single removal.
                        _updateActions.Remove(action);
                    }
                });
            }
            
            // Actions run in registration order, and any add or remove made by one of them takes
            // effect on the next Execute.
            _updateActions.ForEach(x => x.Invoke());
        }

        public void AddListener(Action action)
        {
            _safeModified.Add((action,true));
            _modified = true;
        }

        public void RemoveListener(Action action)
        {
            _safeModified.Add((action,false));
            _modified = true;
        }

    }
}
