/*
 * Serializable entry made of an entry index and its own road style.
 */
using System;
using Scripts.Enums;

namespace Scripts.Models
{
    [Serializable]
    public class EntryConfig
    {
        public int EntryIndex;
        public RoadStyle CustomStyle;
    }
}
