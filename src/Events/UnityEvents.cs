/*
 * Serializable UnityEvent subclasses, one per argument list, which components expose and the scene
 * wires up with AddListener.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Scripts.Events
{
    [Serializable]
    public class FloatUnityEvent : UnityEvent<float>
    {
    }

    [Serializable]
    public class IntUnityEvent : UnityEvent<int>
    {
    }

    [Serializable]
    public class IntPairUnityEvent : UnityEvent<int, int>
    {
    }

    [Serializable]
    public class PositionUnityEvent : UnityEvent<Vector3>
    {
    }

    [Serializable]
    public class TransformUnityEvent : UnityEvent<Transform>
    {
    }

    /// <summary>
    /// Score, combo and whether the car passed near traffic.
    /// </summary>
    [Serializable]
    public class RewardUnityEvent : UnityEvent<float, int, bool>
    {
    }
}
