/*
 * Runs loading steps in order and reports progress through ProgressHandler as the share of steps
 * done. When loadAllLevels is set, the first step loads every LevelConfig under the Resources path
 * into Levels. The actions queued with AdditionalLoadProcess then run in queue order, and
 * onComplete is called last.
 */
using System;
using System.Collections.Generic;
using Scripts.Configs;
using Scripts.Events;
using UnityEngine;

namespace Scripts.Controller
{
    [Serializable]
    public class LoadController
    {
        private readonly List<Action> _stack = new List<Action>();
        public bool loadAllLevels = false;
        public LevelConfig[] Levels;

        [SerializeField]
        public FloatUnityEvent ProgressHandler;

        private int LoadSteps;

        public void AdditionalLoadProcess(Action loadingProcess)
        {
            _stack.Add(loadingProcess);
        }

        public void Loading(Action onComplete = null)
        {
            // Queued actions count as steps, but only the level load reports progress past 0. With
            // neither a level load nor queued actions, LoadSteps is 0 and the float division gives
            // NaN.
            LoadSteps = (loadAllLevels ? 1 : 0) + _stack.Count;
            DispatchProgress(0);
            if (loadAllLevels)
            {
                LoadLevel();
            }

            for (int length = _stack.Count, i = 0; i < length; i++)
            {
                _stack[i].Invoke();
            }

            onComplete?.Invoke();
        }

        private void LoadLevel()
        {
            Levels = Resources.LoadAll<LevelConfig>("Game Design/Levels");
            DispatchProgress(1);
        }

        /// <summary>
        /// Reports the share of the load steps done to ProgressHandler.
        /// </summary>
        private void DispatchProgress(int step, int stubstep = 0)
        {
            ProgressHandler.Invoke((float) step / LoadSteps);
        }
    }
}
