/*
 * Runs the game as a console loop. With the editor argument it only runs EditorPreview and exits.
 * Otherwise it builds the scene, steps one frame, prints the loading values and the status line,
 * then reads commands until end of input or quit. Run maps each command to one core call or toggle
 * flip followed by one frame, while wait steps its own span; an unknown or malformed command
 * prints the usage and no status.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host: builds the scene, steps frames of 1/30 s and turns typed commands into taps and
    /// button presses, printing a status line after each.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "commands: tap | wait SECONDS | restart | sound | music | quit";

        private static int Main(string[] args)
        {
            if (args.Contains("editor"))
            {
                EditorPreview.Run(Console.Out);
                return 0;
            }

            var scene = GameScene.Build();
            // One frame is stepped before anything is printed, so the first loading list and
            // status include what that frame did.
            scene.Step(GameScene.Frame);
            Console.WriteLine("loading " + string.Join(" ", scene.Loading.Select(x => x.ToString("F2", CultureInfo.InvariantCulture))));
            Console.WriteLine(scene.Status());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Only spaces separate words here; "tap " still counts, but a tab stays part of
                // the word.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0] == "quit")
                {
                    break;
                }

                if (!Run(scene, words))
                {
                    Console.WriteLine(Usage);
                    continue;
                }

                Console.WriteLine(scene.Status());
            }

            return 0;
        }

        /// <summary>
        /// Carries out one command; false when it is not one.
        /// </summary>
        internal static bool Run(GameScene scene, string[] words)
        {
            switch (words[0])
            {
                case "tap" when words.Length == 1:
                    scene.Core.Tap();
                    break;
                case "restart" when words.Length == 1:
                    scene.Core.Restart();
                    break;
                case "sound" when words.Length == 1:
                    scene.Sound.soundToggle.isOn = !scene.Sound.soundToggle.isOn;
                    break;
                case "music" when words.Length == 1:
                    scene.Sound.musicToggle.isOn = !scene.Sound.musicToggle.isOn;
                    break;
                // The span must parse in the invariant culture and not be negative: "wait 1.5"
                // steps 45 frames, "wait 0" steps none, and "wait 1,5" or "wait -1" falls to the
                // usage.
                case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds >= 0f:
                    scene.Step(seconds);
                    // wait returns here so it adds no extra frame of its own.
                    return true;
                default:
                    return false;
            }

            // Every other command is followed by one frame, so its effect shows in the status line
            // printed next.
            scene.Step(GameScene.Frame);
            return true;
        }
    }
}
