/*
 * Animates a day-night cycle: the sun's rotation and colour and a set of material colours move
 * through checkpoints, each tween starting the next checkpoint when it completes. Start first
 * applies checkpoint 0 instantly and then starts the timed loop from 0. Time is the length of one
 * full cycle, split evenly over each list's checkpoints.
 */
using DG.Tweening;
using Scripts.Configs;
using Scripts.Models;
using UnityEngine;

namespace Scripts.Controller
{
    public class NatureController : MonoBehaviour
    {
        public static NatureController Singleton;

        private int _checkPoint = 0;
        private float _currentTime = 0;

        public float Time;

        public Light Sun;
        public SunConfig[] SunSettings;

        public MaterialSettings[] MaterialSettings;
        public DayNightProvider dayNightProvider = new DayNightProvider();

        private void OnEnable()
        {
            Singleton = this;
        }

        int _length;

        public void Start()
        {
            _checkPoint = 0;
            _length = SunSettings.Length;
            SunFlow(0, true);
            MaterialFlow(0, true);
            SunFlow(0);
            MaterialFlow(0);
        }

        private void MaterialFlow(int checkPoint, bool force = false)
        {
            Tweener last = null;
            foreach (var setting in MaterialSettings)
            {
                if ((setting.CheckPoints == null) || (setting.CheckPoints.Count == 0) || (setting.Material == null))
                {
                    continue;
                }

                // Each setting wraps by its own checkpoint count, so a setting with any count
                // takes Time per loop. Example: Time 60 with 4 checkpoints gives 15 seconds per
                // step.
                var cpId = checkPoint % setting.CheckPoints.Count;
                var cp = setting.CheckPoints[cpId];

                var time = force ? 0 : Time / setting.CheckPoints.Count;
                foreach (var prob in cp.Properties)
                {
                    last = setting.Material.DOColor(prob.Color, prob.Key, time);
                }
            }

            if (!force && last != null)
            {
                // Only the last tween started drives the chain, and a forced call starts no chain.
                last.onComplete = () => MaterialFlow(checkPoint + 1, false);
            }
        }

        private void SunFlow(int checkPoint, bool force = false)
        {
            // Checkpoints wrap to 0, so the sun loops endlessly.
            if (checkPoint >= _length)
            {
                checkPoint = 0;
            }

            var cp = SunSettings[checkPoint];
            // IsNight follows the checkpoint's EnableLight flag as soon as the step starts.
            dayNightProvider.IsNight = cp.EnableLight;
            var time = force ? 0 : Time / _length;

            Sun.transform.DORotate(cp.Rotation, time);
            // Completing the colour tween starts the next checkpoint, except after a forced step.
            Sun.DOColor(cp.Color, time).onComplete = () =>
            {
                if (!force)
                {
                    SunFlow(++checkPoint);
                }
            };
        }
        
    }
    
}
