/*
 * Builds a car's entry route from a list of idle waypoints that ends at a waiting spot, then joins
 * it onto a road path. Match is fed candidate road points with their percent along the road and
 * keeps the one lying most directly ahead of the idle spot along its final heading. FinalizePath
 * then concatenates the idle points, the point at the chosen percent, and the road waypoints from
 * that percent on. It stores the result as FullPath and measures its length.
 */
using System.Collections.Generic;
using System.Linq;
using Scripts.Utils;
using UnityEngine;

namespace Scripts.Models {
    public class EntryPath {
        public float PathLength;
        private float _percent;
        private float _angle = float.MaxValue;

        public Vector3 IdlePosition { get; }
        public Vector3 DropPosition { get; }
        public int IdleWayPointIndex { get; }
        public int HighWayPointIndex { get; }
        public int FirstContactIndex { get; }
        public Vector3 TransformPosition;

        private readonly Vector3[] _idlePath;
        private readonly Vector3 _idleForward;
        public Vector3[] FullPath;
        
        public EntryPath(List<Vector3> idlePath) {
            // The index layout is idle points 0..Count-1, join point at Count, first road waypoint
            // at Count+1. For example, 3 idle points give idle 2, contact 3, high 4. At least two
            // idle points are needed, because the heading uses the previous point.
            IdleWayPointIndex = idlePath.Count - 1;
            FirstContactIndex = IdleWayPointIndex + 1;
            HighWayPointIndex = IdleWayPointIndex + 2;
            IdlePosition = idlePath[IdleWayPointIndex];
            _idleForward = IdlePosition - idlePath[IdleWayPointIndex - 1];
            _idlePath = idlePath.ToArray();
            DropPosition = _idlePath[0];
        }

        public void Match(float percent, Vector3 point) {
            // A point straight ahead of the idle spot makes the vector back to the spot point
            // against the heading: the angle is 180 and the score is 0, the best possible.
            var angle = Mathf.Abs(180 - Vector3.Angle(IdlePosition - point, _idleForward));

            // The first call is always kept because _angle starts at MaxValue; on ties the earlier
            // candidate stays.
            if (_angle <= angle) return;

            _angle = angle;
            _percent = percent;
        }

        /// <summary>
        /// Call after all Match candidates; with none, _percent stays 0 and the join is at the road
        /// start.
        /// </summary>
        public void FinalizePath(PathBuilder basePath) {
            var start = basePath.GetPoint(_percent);
            
            // The road waypoints from this index to the end follow the join point.
            var topIndex = basePath.GetWaypointIndexFromPerc(_percent);
            
            var paths = new List<Vector3>();
            paths.AddRange(_idlePath);
            paths.Add(start);
            
            for (var i = topIndex; i < basePath.wps.Length; i++) {
                paths.Add(basePath.wps[i]);
            }
            
            Utilities.DeleteNearPoints(paths,0.5f);
            
            FullPath = paths.ToArray();
            
            PathLength = new PathBuilder(FullPath).PathLength;
        }
    }
}
