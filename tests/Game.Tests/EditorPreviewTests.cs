/*
 * Runs EditorPreview.Run, which writes a text report, and checks the report's lines and that no
 * traffic cars exist. Before the "Play" line the report lists Level0, Level1, Level2 and Level-1,
 * with nine "joins" lines. After "Play" it lists only Level0 and its three roads.
 */
using System.IO;
using System.Linq;
using Example;
using Scripts.Behaviours;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EditorPreviewTests
    {
        [Fact]
        public void BuildAllChainsEveryLevelAndJoinsTheLastToTheFirstWithoutTraffic()
        {
            var output = new StringWriter();
            EditorPreview.Run(output);
            var cars = EngineLoop.Objects.Count(x => x.GetComponent<TrafficCarModel>() != null);
            // Setting Application.isPlaying to true after the count leaves this shared static in
            // play mode for later tests.
            Application.isPlaying = true;
            var lines = output.ToString().Split('\n').Select(x => x.TrimEnd('\r')).ToList();
            var play = lines.IndexOf("Play");
            var joins = lines.Take(play).Where(x => x.Contains(" joins ")).Select(x => x.Trim().Split(' ')).ToList();

            Assert.Equal(new[] {"Level0", "Level1", "Level2", "Level-1"}, lines.Take(play).Where(x => x.StartsWith("Level")));
            Assert.Equal(9, joins.Count);
            var next = new[] {("Level0_", "Level1_"), ("Level1_", "Level2_"), ("Level2_", "Level-1_")};
            // Each join line splits into from, "joins", to. The target must be the next level's
            // prefix with the same road suffix, for example "Level2_Road1_Up joins
            // Level-1_Road1_Up".
            Assert.All(joins, x => Assert.Contains(next, pair => x[0].StartsWith(pair.Item1) && x[2] == pair.Item2 + x[0].Substring(pair.Item1.Length)));
            Assert.Equal(new[] {"Level0", "  Level0_Road0_Down", "  Level0_Road1_Up", "  Level0_Road2_Up", ""}, lines.Skip(play + 1));
            Assert.Equal(0, cars);
        }
    }
}
