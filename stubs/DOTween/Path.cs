// Stand-in for DOTween's path (DG.Tweening.Plugins.Core.PathCore.Path): a Catmull-Rom curve through
// waypoints, measured so that a percentage can stand for a share of its length.
using System;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
        public Vector3[] wps;
        public float length;

        /// <summary>
        /// Length from the start at each waypoint.
        /// </summary>
        private readonly float[] _wpLengths;

        /// <summary>
        /// Length from the start at each subdivision of each segment.
        /// </summary>
        private readonly float[] _table;

        private readonly int _subdivisions;

        public Path(Vector3[] waypoints, int subdivisionsXSegment = 10)
        {
            wps = waypoints;
            _subdivisions = Math.Max(1, subdivisionsXSegment);
            var segments = Math.Max(0, wps.Length - 1);
            _wpLengths = new float[wps.Length];
            _table = new float[segments * _subdivisions + 1];
            var previous = wps.Length > 0 ? wps[0] : Vector3.zero;
            for (var i = 1; i < _table.Length; i++)
            {
                var point = SegmentPoint((i - 1) / _subdivisions, (float) ((i - 1) % _subdivisions + 1) / _subdivisions);
                _table[i] = _table[i - 1] + Vector3.Distance(previous, point);
                previous = point;
                if (i % _subdivisions == 0)
                {
                    _wpLengths[i / _subdivisions] = _table[i];
                }
            }

            length = _table[_table.Length - 1];
        }

        /// <summary>
        /// The point at a share of the curve's parameter, or with convertToConstantPerc at a share of
        /// its length.
        /// </summary>
        public Vector3 GetPoint(float perc, bool convertToConstantPerc = false)
        {
            if (wps.Length < 2)
            {
                return wps.Length == 1 ? wps[0] : Vector3.zero;
            }

            perc = Mathf.Clamp01(perc);
            var segments = wps.Length - 1;
            if (!convertToConstantPerc || length <= 0f)
            {
                var u = perc * segments;
                var index = Math.Min((int) u, segments - 1);
                return SegmentPoint(index, u - index);
            }

            var target = perc * length;
            var low = 0;
            var high = _table.Length - 1;
            while (high - low > 1)
            {
                var middle = (low + high) / 2;
                if (_table[middle] < target)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }

            var span = _table[high] - _table[low];
            var fraction = span > 0f ? (target - _table[low]) / span : 0f;
            var step = (low + fraction) / _subdivisions;
            var segment = Math.Min((int) step, segments - 1);
            return SegmentPoint(segment, step - segment);
        }

        /// <summary>
        /// Moving forward: the last waypoint at or before the share of the length; moving backward:
        /// the first waypoint past it.
        /// </summary>
        public int GetWaypointIndexFromPerc(float perc, bool isMovingForward)
        {
            if (perc >= 1f || length <= 0f)
            {
                return wps.Length - 1;
            }

            if (perc <= 0f)
            {
                return 0;
            }

            var distance = perc * length;
            for (var i = 1; i < _wpLengths.Length; i++)
            {
                if (_wpLengths[i] > distance)
                {
                    return isMovingForward ? i - 1 : i;
                }
            }

            return wps.Length - 1;
        }

        internal float WaypointPercent(int index) =>
            length > 0f ? _wpLengths[Mathf.RoundToInt(Mathf.Clamp(index, 0, wps.Length - 1))] / length : 0f;

        private Vector3 SegmentPoint(int index, float t)
        {
            var count = wps.Length;
            var p1 = wps[index];
            var p2 = wps[index + 1];
            var p0 = index > 0 ? wps[index - 1] : p1 + (p1 - p2);
            var p3 = index + 2 < count ? wps[index + 2] : p2 + (p2 - p1);
            var t2 = t * t;
            var t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
