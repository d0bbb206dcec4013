/*
 * Serializable goal: an entry index, car types, a shuffle flag and a side that defaults to Right.
 */
using Scripts.Enums;
using System;

namespace Scripts.Models {
    [Serializable]
    public class Goal {
        public int EntryIndex;
        public CarType[] Cars;
        public bool Shuffle;
        public Direction Side = Direction.Right;
    }
}
