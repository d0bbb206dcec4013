/*
 * Serializable float range whose Min and Max are each limited to 0.1–10 in the Inspector.
 */
using System;
using UnityEngine;

namespace Scripts.Models {
    [Serializable]
    public class RangeData {
        [Range(0.1f, 10)]
        public float Min = 0.1f;
        [Range(0.1f, 10)]
        public float Max = 0.5f;
    }
}
