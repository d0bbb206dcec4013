using UnityEngine;

namespace Scripts.Behaviours
{
    public class GameCore : MonoBehaviour
    {
        /// <summary>
        /// The goal step of the current level, shared by every level processor.
        /// </summary>
        public static int GlobalGoal;
    }
}
