/*
 * Asset listing a car amount for each sequence step, with an extra delay the inspector limits to
 * the range 0 to 10.
 */
using UnityEngine;

namespace Scripts.Configs
{
    [CreateAssetMenu(fileName = "New Traffic Sequence", menuName = "Game Design/Traffic Sequence",order=51 )]
    public class TrafficSequence : ScriptableObject
    {
        [Tooltip("Sequence cars amount")]
        public uint[] Sequence;

        [Range(0, 10)]
        public float AdditionalDelay;
    }
}
