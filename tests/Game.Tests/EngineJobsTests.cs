using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Scripts.Behaviours;
using Scripts.Configs;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Managers;
using Scripts.Models;
using Scripts.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The given parts at work on the stand-in engine with the shipped data.
    /// </summary>
    public class EngineJobsTests
    {
        [Fact]
        public void RoadTileFindsItsEntriesSortedAlongTheRoadEvenWhenTurned()
        {
            Stage.Bare();
            var assets = new AssetManager();
            assets.Load();
            var tile = Object.Instantiate(assets.GetRoadReference(RoadStyle.Bridge, RoadSector.Tile), null);
            var road = tile.GetComponent<RoadBehaviour>();
            var upright = road.leftEntries.Select(x => x.position.z).ToList();

            // The tile is turned 180 degrees about y. FindReference is called again so the entry
            // lists reflect the new world positions.
            tile.transform.rotation = Quaternion.Euler(0, 180, 0);
            road.FindReference();

            Assert.Equal(new[] {10f, 26f}, upright);
            // After the turn, EntryRight1 comes before EntryRight0, with rising z. The entries are
            // ordered by position along the road, not by name.
            Assert.Equal(new[] {"EntryRight1", "EntryRight0"}, road.rightEntries.Select(x => x.name));
            Assert.True(road.rightEntries[0].position.z < road.rightEntries[1].position.z);
        }

        [Fact]
        public void DriverFactoryDrivesAPathAtConstantSpeedThenToAPoint()
        {
            Stage.Bare();
            var model = Stage.Car<TrafficCarModel>(Vector3.zero, 4f);
            var events = new List<string>();
            var path = new[] {new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(0, 0, 20)};

            // The length passed is the full path length. The callbacks report start, each waypoint
            // reached, and completion.
            DriverFactory.DriveByWayPoints(model, path, new PathBuilder(path).PathLength,
                () => events.Add("start"), () => events.Add("complete"), null, i => events.Add($"wp{i}"));
            Stage.Step(2f);
            var halfway = model.transform.position.z;
            Stage.Step(2.5f);
            var end = model.transform.position;
            DriverFactory.DriveToPoint(model, new Vector3(5, 0, 20), null, () => events.Add("arrived"));
            Stage.Step(1.2f);

            // After 2 s the car is near the middle waypoint at z 10. After 4.5 s in all it has
            // reached the end at z 20.
            Assert.InRange(halfway, 9.3f, 10.1f);
            Assert.Equal(20f, end.z, 2);
            // Waypoint 0 is not reported, because the car starts there. "arrived" comes from the
            // later DriveToPoint.
            Assert.Equal(new[] {"start", "wp1", "wp2", "complete", "arrived"}, events);
            Assert.Equal(new Vector3(5, 0, 20), model.transform.position);
        }

        [Fact]
        public void EntryQueueParksBySizeAndHandsOutFrontFirstOnceAllHaveParked()
        {
            Stage.Bare();
            // Idle points along x. The last one at x 0 is where the queue's front ends up.
            var idle = new List<Vector3> {new Vector3(-40, 0, 0), new Vector3(-20, 0, 0), new Vector3(0, 0, 0)};
            var entry = new EntryPath(idle);
            var road = new PathBuilder(Enumerable.Range(0, 11).Select(i => new Vector3(6, 0, i * 4f - 8f)).ToArray());
            // Matches the entry path against the road from its end back toward its start, in steps
            // of 0.01.
            for (var percent = 1f; percent > 0f; percent -= 0.01f)
            {
                entry.Match(percent, road.GetPoint(percent, true));
            }

            entry.FinalizePath(road);
            // This queue is built with the arguments false and 3. Cars are added to it below.
            var queue = new EntryDriverController(entry, false, 3);
            var cars = new[] {4f, 6f, 4f}.Select(size => (PlayerCarModel) Stage.Car<PlayerCarModel>(entry.DropPosition, size, 10f)).ToList();
            cars.ForEach(car => queue.Add(car, () => { }, () => { }));
            // Asked before any car has parked, the queue hands out nothing.
            var early = queue.GetFirstOrDefault();
            Stage.Step(8f);

            Assert.Null(early);
            // The expected centres follow from the sizes 4, 6, 4 with a 0.5 gap. The front car's
            // nose is at x 0, so its centre is at -2 and its tail at -4. The next car's nose is at
            // -4.5, so its centre is at -7.5 and its tail at -10.5. The third car's nose is at
            // -11, so its centre is at -13.
            Assert.All(cars.Zip(new[] {-2f, -7.5f, -13f}), pair => Assert.InRange(pair.First.transform.position.x, pair.Second - 0.2f, pair.Second + 0.2f));
            Assert.Same(cars[0], queue.GetFirstOrDefault());
            Assert.Same(cars[1], queue.GetFirstOrDefault());
            // Two of the three cars have been handed out front-first, so one is left.
            Assert.Equal(1, queue.Amount);
        }

        [Fact]
        public void LevelProcessorLaysOutEachLevelAndJoinsItsTrafficPathToTheNextLevel()
        {
            Stage.Bare();
            var levels = Stage.Levels();
            var assets = new AssetManager();
            assets.Load();
            var container = new GameObject("Container").transform;
            Assert.Equal(3, levels.Length);
            // Each level is joined to the next, and the last wraps to levels[0] by modulo. The
            // next processor's index keeps counting, so the last one gets index 3.
            foreach (var (config, index) in levels.Select((x, i) => (x, i)))
            {
                var current = new LevelProcessor(assets, index) {GameDesign = new GameDesignConfig {MaxSpeed = 20f}};
                var next = new LevelProcessor(assets, index + 1) {GameDesign = new GameDesignConfig {MaxSpeed = 20f}};
                current.Build(config, container);
                current.MakeIn();
                current.Generate(BuildType.Entry);
                var nextConfig = levels[(index + 1) % levels.Length];
                // The road-map hashes are lined up on their longest common run. The resulting
                // index pair places the next level's anchor and decides which roads are merged.
                var indexes = config.GetRoadMapHash().GetMatchIndexes(nextConfig.GetRoadMapHash());
                next.Build(nextConfig, container, current.GetAnchor(indexes));
                current.MergeInOutRoad(next, indexes);
                current.Generate(BuildType.TrafficPath | BuildType.EntryPath);

                var roads = container.Cast<Transform>().Where(x => x.name.StartsWith($"Level{index}_")).ToList();
                var makers = roads.Select(x => x.GetComponent<RoadMaker>()).ToList();
                // Roads are laid 4 apart on x, in config order. Roads going Down are flipped to
                // face -z.
                Assert.Equal(config.Roads.Select((x, i) => i * 4f), roads.Select(x => x.position.x));
                Assert.Equal(config.Roads.Select(x => x.Direction == Direction.Down), makers.Select(x => x.Flip));
                Assert.All(makers.Where(x => x.Flip), x => Assert.Equal(-1f, x.transform.forward.z, 3));
                Assert.All(config.Goals, goal => Assert.Contains(makers, x => x.HasEntryId(goal.Side, goal.EntryIndex)));
                var upRoad = makers.First(x => !x.Flip);
                // The baseline traffic path is private, so it is read by reflection. With these
                // levels, its last waypoint lies at z 78.
                var path = (PathBuilder) typeof(RoadMaker).GetField("_baseTrafficPath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(upRoad);
                Assert.Equal(80f - 2f, path.wps.Last().z, 2);
                Utilities.DestroyChildren(container);
                // The zero-length step lets the pending destruction finish, so the next level is
                // checked against an empty container.
                EngineLoop.Step(0f);
            }

            new LevelProcessor(assets, 0).Build(levels[0], container);
            // A lone Build with no anchor adds exactly one child per road.
            Assert.Equal(levels[0].Roads.Length, container.Cast<Transform>().Count());
        }
    }
}
