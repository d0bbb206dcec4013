/*
 * Serializable per-road settings: direction, style, and overrides for speed (0–30 in the
 * Inspector) and traffic pattern.
 */
using Scripts.Enums;
using System;
using UnityEngine;

namespace Scripts.Models {
    [Serializable]
    public class RoadData {
        public Direction Direction;
        public RoadStyle CustomStyle;
        
        [Header("Override Traffic Settings")]
        [Range(0, 30)]
        public float CustomSpeed;
        public TrafficPattern CustomTraffic;
    }
}
