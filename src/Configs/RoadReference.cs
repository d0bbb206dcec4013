/*
 * Asset linking a road prefab to the sector it represents and to its style, which defaults to
 * Bridge.
 */
using Scripts.Enums;
using UnityEngine;

namespace Scripts.Configs
{
    [CreateAssetMenu(fileName = "New Road Reference", menuName = "References/Road Asset", order = 51 )]
    public class RoadReference : ScriptableObject
    {
        public GameObject GameObject;
        public RoadSector Sector;
        public RoadStyle Style = RoadStyle.Bridge;
    }
}
