// Stand-in for DOTween Pro's editor components (DG.Tweening.DOTweenPath, DOTweenAnimation): a path's
// local waypoints, and a placeholder animation that can be restarted.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenPath : MonoBehaviour
    {
        public List<Vector3> wps = new List<Vector3>();
    }

    public class DOTweenAnimation : MonoBehaviour
    {
        /// <summary>
        /// How many times the animation was restarted.
        /// </summary>
        internal int restarts;

        public void DORestart() => restarts++;
    }
}
