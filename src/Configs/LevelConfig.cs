/*
 * Editor-created asset holding one level's design data: world and traffic style, traffic speed and
 * spawn delay, road layout, entries on both sides, and the ordered goals.
 */
using System.Linq;
using System.Text;
using Scripts.API;
using UnityEngine;
using Scripts.Enums;
using Scripts.Models;

namespace Scripts.Configs
{
    [CreateAssetMenu(fileName = "New Level", menuName = "Game Design/Level Config",order=51 )]
    public class LevelConfig:ScriptableObject
    {

        [Header("World Settings")]
        public WorldStyle WorldStyle;
        public TrafficPattern TrafficPattern;
        public RoadStyle DefaultRoadStyle = RoadStyle.Bridge;
        /// <summary>
        /// Скорость трафика
        /// </summary>
        [Header("Traffic Settings")]
        [Range(0.1f,30f)]
        public float Speed = 0.1f;
        public RangeData GenerationDelay;
        
        [Header("Road Settings")]
        public RoadData[] Roads;
        
        [Header("Entries Settings")]
        public EntryConfig[]  LeftSide;

        public EntryConfig[] RightSide;
        
        [Header("Flow Settings")]
        public Goal[] Goals;


        /// <summary>
        /// Builds a signature of the road directions with one letter per road in array order: D for
        /// Down and U for any other direction, so three roads Down, Up, Down give DUD.
        /// </summary>
        public string GetRoadMapHash()
        {
            StringBuilder sb = new StringBuilder();

            foreach (RoadData roadData in Roads)
            {
                sb.Append(roadData.Direction.Equals(Direction.Down)?"D":"U");
            }

            return sb.ToString();
        }
        

    }
}
