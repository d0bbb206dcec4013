using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;

namespace Scripts.Utils
{
    /// <summary>
    /// Catmull-Rom path through world points, measured once on creation.
    /// </summary>
    public class PathBuilder : Path
    {
        public PathBuilder(Vector3[] waypoints, int subdivisionsXSegment = 10) : base(waypoints, subdivisionsXSegment)
        {
        }

        public float PathLength => length;

        /// <summary>
        /// The first waypoint past the share of the length, so a point between two waypoints belongs to
        /// the one ahead.
        /// </summary>
        public int GetWaypointIndexFromPerc(float perc) => GetWaypointIndexFromPerc(perc, false);
    }
}
