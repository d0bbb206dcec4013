/*
 * Asset that pairs a car type with its prefab and a flag marking the player's car, created from
 * the editor's asset menu.
 */
using Scripts.Enums;
using UnityEngine;

namespace Scripts.Configs
{
    [CreateAssetMenu(fileName = "New Car Reference", menuName = "References/Car Asset", order = 51)]
    public class CarReference : ScriptableObject
    {
        public CarType Type;
        public GameObject Car;
        public bool IsPlayer;
    }
}
