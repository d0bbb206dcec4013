using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Scripts.Utils
{
    public static class Utilities
    {
        /// <summary>
        /// Destroy while playing; in the editor objects must go at once.
        /// </summary>
        public static Action<Object> ObjectDestroyer => Application.isPlaying ? (Action<Object>) Object.Destroy : Object.DestroyImmediate;

        /// <summary>
        /// Removes each point that lies closer than the distance to the point before it.
        /// </summary>
        public static void DeleteNearPoints(List<Vector3> points, float distance)
        {
            for (var i = points.Count - 1; i > 0; i--)
            {
                if (Vector3.Distance(points[i], points[i - 1]) < distance)
                {
                    points.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Spreads a random amount from lower to upper over the items, each by the curve's value at its
        /// place along the array (0 for the first, 1 for the last).
        /// </summary>
        public static T[] Allocator<T>(T[] items, AnimationCurve curve, int lower, int upper)
        {
            var amount = Random.Range(Math.Min(lower, upper), Math.Max(lower, upper) + 1);
            var weights = items.Select((x, i) => Math.Max(0f, curve.Evaluate(items.Length > 1 ? (float) i / (items.Length - 1) : 0f))).ToArray();
            var total = weights.Sum();
            var result = new List<T>();
            for (var i = 0; i < items.Length && total > 0f; i++)
            {
                result.AddRange(Enumerable.Repeat(items[i], Mathf.RoundToInt(amount * weights[i] / total)));
            }

            return result.Count > 0 ? result.ToArray() : items.ToArray();
        }

        /// <summary>
        /// True when the point is in front of the main camera and inside its view.
        /// </summary>
        public static bool IsVisible(Vector3 point)
        {
            var camera = Camera.main;
            if (camera == null)
            {
                return false;
            }

            var viewport = camera.WorldToViewportPoint(point);
            return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        }

        public static void DestroyChildren(this Transform transform)
        {
            var destroyer = ObjectDestroyer;
            foreach (Transform child in transform)
            {
                destroyer(child.gameObject);
            }
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
