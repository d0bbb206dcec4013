/*
 * Samples a path at fixed percent steps (0.001 by default, up to 1000 points), stopping once the
 * waypoint at a percent passes the drop waypoint. Each sample stores its percent, position,
 * distance from start and distance to the last kept sample. Lookups return the sample matching a
 * distance measured from either end.
 */
using System.Linq;
using System.Collections.Generic;
using Scripts.API;
using Scripts.Utils;
using UnityEngine;

namespace Scripts.Models {
    internal class PositionPoint {
        public float percent;
        public float distanceToFinish;
        public float distanceToStart;
        public Vector3 position;
    }

    public class PathTracer : IPathTracer {
        private readonly List<PositionPoint> _register = new List<PositionPoint>();
        public PathTracer(EntryPath path, int dropWayPoint = -1, float step = 0.001f) {
             // A negative drop waypoint selects the last waypoint, so the whole path is sampled.
             Trace(new PathBuilder(path.FullPath),dropWayPoint < 0 ? path.FullPath.Length - 1 : dropWayPoint, step);
        }
        
        public PathTracer(PathBuilder builder, int dropWayPoint = -1, float step = 0.001f) {
             Trace(builder, dropWayPoint < 0 ? builder.wps.Length - 1 : dropWayPoint, step);
        }

        private void Trace(PathBuilder provider, int dropWayPoint, float step) {
            for (var i = 0f; i < 1f; i += step) {
                if (provider.GetWaypointIndexFromPerc(i) > dropWayPoint) {
                    break;
                }

                _register.Add(new PositionPoint {
                    percent = i,
                    position = provider.GetPoint(i),
                    distanceToStart = provider.PathLength * i,
                });
            }
            
            // The finish is the last kept sample, not the path end. A path of length 100 cut near
            // percent 0.6 gives 60, so the sample at 0.25 lies 35 from the finish.
            var pathLength = _register.Last().distanceToStart;
            _register.ForEach((x) => {
                x.distanceToFinish = pathLength - x.distanceToStart;
            });
        }

        public float GetPercentByDistance(float distance, bool toFinish = true) {
            return GetPositionPoint(distance, toFinish).percent;
        }
        
        public Vector3 GetPositionByDistance(float distance, bool toFinish = true) {
            return GetPositionPoint(distance, toFinish).position;
        }

        /// <summary>
        /// Toward the finish, the walk goes back from the end and keeps the last sample within
        /// distance of it. With samples every unit, distance 2.5 returns the one 2 units before the
        /// finish. The start branch mirrors this; a negative distance returns the end sample
        /// itself.
        /// </summary>
        private PositionPoint GetPositionPoint(float distance, bool toFinish = true) {
            PositionPoint output;
            
            var maxIndex = _register.Count;

            if (toFinish) {
                maxIndex--;
                output = _register[maxIndex];
                
                for (var i = maxIndex; i >= 0; i--) {
                    var point = _register[i];

                    if (point.distanceToFinish > distance) break;
                
                    output = point;
                }
            } else {
                output = _register[0];

                for (var i = 0; i < maxIndex; i++) {
                    var point = _register[i];

                    if (point.distanceToStart > distance) break;
                
                    output = point;
                }
            }

            return output;
        }
    }
}
