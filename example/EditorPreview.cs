using System.IO;
using Scripts.Behaviours;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The level editor preview, in edit mode: EditorCore builds every level chained to the next.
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
            foreach (Transform road in container)
            {
                output.WriteLine(road.name);
            }
        }
    }
}
