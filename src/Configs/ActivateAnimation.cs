/*
 * Serializable set of UnityEvents wired in the inspector, one for each animation phase that
 * BaseComponent invokes from its lifecycle methods.
 */
using System;
using UnityEngine.Events;

namespace Scripts.Configs
{
    /// <summary>
    /// Контейнер для анимаций
    /// </summary>
    [Serializable]
    public class ActivateAnimation
    {
        public UnityEvent
            EnableAnimation,
            IdleAnimation,
            ShowAnimation,
            HideAnimation,
            DisableAnimation;
    }
}
