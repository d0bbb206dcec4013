/*
 * Holds inspector-assigned UnityEvents for idle, brake, crash and drive states and an
 * enable/disable pair for the light; there is no logic.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Scripts.Behaviours
{
    public class StateAnimator : MonoBehaviour
    {
        public EnableAnimator LightHead;
        public UnityEvent     IdleAnimation;
        public UnityEvent     BrakeAnimation;
        public UnityEvent     CrashAnimation;
        public UnityEvent     DriveAnimation;
    }

    [System.Serializable]
    public class EnableAnimator
    {
        public UnityEvent EnableAnimation;

        public UnityEvent DisableAnimation;
    }
}
