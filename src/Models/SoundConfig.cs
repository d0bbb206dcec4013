/*
 * Sound settings per play event: loop, pitch, concurrent limit and timeout. SoundState counts
 * playing copies against such a limit.
 */
using System;
using Scripts.Enums;
using UnityEngine;

namespace Scripts.Models {
    [Serializable]
    public class SoundConfig {
        public PlayEvent Event;
        public bool Loop;
        public AudioClip Source;
        public float Pitch = 1;
        //Amount for simultaneous reproduction
        public int Limit = 1;
        public float timeout = 0f;
    }
    
    public class SoundState {
        public int Limit;
        public int Playing;
        
        /// <summary>
        /// A limit of zero or less means unlimited. With limit 2, two playing copies reach it.
        /// </summary>
        public bool IsLimit() => Limit > 0 && Playing >= Limit;
    }
}
