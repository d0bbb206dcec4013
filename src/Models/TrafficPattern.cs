/*
 * Serializable traffic recipe. It holds car types and sequences, each with an allocation curve and
 * an amount range as the tooltips describe.
 */
using Scripts.Configs;
using Scripts.Enums;
using System;
using UnityEngine;

namespace Scripts.Models {
    [Serializable]
    public class TrafficPattern {
        public CarType[] Types;
        [Tooltip("Generation Сurve. Where Y - is the relative amount of the generated car type, X - is the projection of the array length")]
        public AnimationCurve TypeAllocation;
        public RangeDataInt TypeAmountRange;
        
        public TrafficSequence[] Sequences;
        [Tooltip("Generation Сurve. Where Y - is the relative amount of the generated group type, X - is the projection of the array length")]
        public AnimationCurve SequenceAllocation;
        public RangeDataInt SequenceAmountRange;
        
        /// <summary>
        /// Valid only when both arrays have at least one entry.
        /// </summary>
        public bool IsValid() => Types.Length > 0 && Sequences.Length > 0;
    }
}
