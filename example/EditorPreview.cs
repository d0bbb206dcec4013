using System.IO;
using System.Linq;
using System.Reflection;
using Scripts.Behaviours;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The level editor preview, in edit mode: EditorCore builds every level chained to the next and
    /// the last back to the first, then Play builds the first level alone.
    /// </summary>
    internal static class EditorPreview
    {
        public static void Run(TextWriter output)
        {
            GameScene.NewProcess();
            Application.isPlaying = false;
            var container = new GameObject("Container").transform;
            var core = new GameObject("EditorCore").AddComponent<EditorCore>();
            core.container = container;
            core.LoadLevel();

            core.BuildAll();
            Print(output, container);
            core.Play();
            output.WriteLine("Play");
            Print(output, container);
        }

        /// <summary>
        /// Each level's roads, with the next level's road each one joins.
        /// </summary>
        private static void Print(TextWriter output, Transform container)
        {
            foreach (var level in container.Cast<Transform>().GroupBy(x => x.name.Substring(0, x.name.IndexOf('_'))))
            {
                output.WriteLine(level.Key);
                foreach (var road in level)
                {
                    var join = Join(road.GetComponent<RoadMaker>());
                    output.WriteLine(join == null ? $"  {road.name}" : $"  {road.name} joins {join.name}");
                }
            }
        }

        /// <summary>
        /// The road of another level that traffic leaves this road for, if it is joined to one.
        /// </summary>
        private static Transform Join(RoadMaker road)
        {
            var side = road.Flip ? "_inWayPoints" : "_outWayPoints";
            var (_, body) = ((System.Collections.Generic.List<Vector3>, Transform)) typeof(RoadMaker)
                .GetField(side, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(road);
            return body != null && body.GetComponent<RoadMaker>() != null ? body : null;
        }
    }
}
