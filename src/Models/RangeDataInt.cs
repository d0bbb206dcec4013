/*
 * Serializable int range whose Upper and Lower are each limited to 1–100 in the Inspector.
 */
using System;
using UnityEngine;

namespace Scripts.Models {
    [Serializable]
    public class RangeDataInt {
        [Range(1, 100)]
        public int Upper = 10;
        [Range(1, 100)]
        public int Lower = 1;
    }
}
