using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Example;
using MoreMountains.NiceVibrations;
using Scripts.Behaviours;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Components;
using Scripts.Models;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Crashes, braking behind a wreck, game over and restart.
    /// </summary>
    public class CrashJobsTests
    {
        /// <summary>
        /// GetField finds the private field by name, so if _gamePlay is renamed in GameCore, this
        /// throws at run time instead of failing to compile.
        /// </summary>
        private static GamePlayProcessor GamePlay(GameScene scene) => (GamePlayProcessor) typeof(GameCore)
            .GetField("_gamePlay", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene.Core);

        /// <summary>
        /// Puts a traffic car, stopped, right on the front car of the queue.
        /// </summary>
        private static (TrafficCarModel player, TrafficCarModel traffic) Collide(GameScene scene)
        {
            // Takes the first object of each tag. For traffic, cars whose body BoxCollider is
            // disabled are passed over. GetComponent returns the collider on the car object
            // itself, not the one on the sensor child.
            var player = EngineLoop.Objects.Where(x => x.CompareTag("PlayerCar")).Select(x => x.GetComponent<TrafficCarModel>()).First();
            var traffic = EngineLoop.Objects.Where(x => x.CompareTag(TrafficCarModel.TAG) && x.GetComponent<BoxCollider>().enabled)
                .Select(x => x.GetComponent<TrafficCarModel>()).First();
            // DOKill stops the DOTween tweens that drive this transform. Without it, the next
            // tween update would move the car off the player's spot before the hit registers.
            traffic.transform.DOKill();
            traffic.transform.position = player.transform.position;
            // One frame lets the engine see the overlap and run the collision.
            scene.Step(GameScene.Frame);
            return (player, traffic);
        }

        [Fact]
        public void APlayerCarHittingTrafficWrecksBothAndEndsTheGameOnce()
        {
            var scene = Stage.Game();
            // The first tap leaves the menu for play (see GameCoreJobsTests). The second after
            // that one second lets the queue settle before the crash.
            scene.Core.Tap();
            scene.Step(1f);
            var overs = new List<string>();
            // The listener is added only after play has started, so the list counts only
            // game-overs raised from here on.
            GamePlay(scene).AddListener(UpdateEventKey.GameOver, e => overs.Add(e.Type));
            // Baseline vibration count; the crash must add at least two to it.
            var vibrations = NiceVibrationsManager.Reference.Vibrations;

            var (player, traffic) = Collide(scene);
            // The camera is sampled after the first crash. The second Collide must neither move it
            // nor raise a second game over.
            var camera = scene.CameraAnchor.position;
            Collide(scene);
            scene.Step(2f);

            Assert.Equal(CarState.CRASH, player.State);
            Assert.Equal(CarState.CRASH, traffic.State);
            Assert.Single(overs);
            Assert.Equal("GAMEOVER", scene.PageName);
            Assert.Equal("game-over", scene.Sound._Source.clip.name);
            Assert.True(NiceVibrationsManager.Reference.Vibrations >= vibrations + 2);
            Assert.Equal(camera, scene.CameraAnchor.position);
        }

        /// <summary>
        /// Builds a traffic car by hand. The body is 4 long, and the sensor trigger sits 2.75 ahead
        /// of the centre and is 1.5 deep. So the trigger covers 2.0 to 3.5 in front of the centre,
        /// starting at the front bumper. A driving car follows a straight 40-unit path along +z.
        /// </summary>
        private static TrafficCarModel Car(int road, float x, float z, bool drive, bool animated = true)
        {
            var car = new GameObject("Car") {tag = TrafficCarModel.TAG};
            car.transform.position = new Vector3(x, 0, z);
            var body = car.AddComponent<BoxCollider>();
            body.size = new Vector3(1.6f, 1.2f, 4f);
            car.AddComponent<Rigidbody>().mass = 1000f;
            if (animated) car.AddComponent<StateAnimator>();
            var sensor = new GameObject("Sensor");
            sensor.transform.SetParent(car.transform, false);
            sensor.transform.localPosition = new Vector3(0, 0, 2.75f);
            var trigger = sensor.AddComponent<BoxCollider>();
            trigger.size = new Vector3(1.2f, 1f, 1.5f);
            trigger.isTrigger = true;
            var model = car.AddComponent<TrafficCarModel>();
            (model.roadId, model.Size, model.Speed) = (road, 4f, 5f);
            if (drive)
            {
                model.State = CarState.DRIVE;
                var path = new[] {car.transform.position, car.transform.position + new Vector3(0, 0, 40)};
                DriverFactory.DriveByWayPoints(model, path, 40f);
            }

            return model;
        }

        [Fact]
        public void TrafficBrakesBehindAWreckOnItsOwnRoadOnlyAndWhatRunsIntoItCrashes()
        {
            Stage.Bare();
            // Two stopped wrecks at z 20, both given road 0: one at x 0, in line with sameRoad,
            // and one at x 10, in line with otherRoad. The wreck at x 10 is in otherRoad's way but
            // not on its road.
            Car(0, 0, 20, false).MakeCrash(new[] {new ContactPoint()});
            Car(0, 10, 20, false).MakeCrash(new[] {new ContactPoint()});
            // Each wreck spans z 18 to 22. sameRoad starts at z 8, so its sensor front at 11.5
            // reaches the wreck after 6.5 units of travel.
            var sameRoad = Car(0, 0, 8, true);
            var follower = Car(0, 0, 0, true);
            var otherRoad = Car(1, 10, 8, true);
            // This car has no StateAnimator and is not driving; the last assertion expects it to
            // stay IDLE.
            var unanimated = Car(2, 20, 0, false, false);
            Stage.Step(1.5f);
            // States are read at 1.5 s, between the two steps. Only here can braking be told apart
            // from the crashes that come later.
            var braked = sameRoad.State;
            var otherBefore = otherRoad.State;
            Stage.Step(2f);

            Assert.Equal(CarState.BRAKE, braked);
            // otherRoad is still driving at 1.5 s, so the wreck on road 0 did not make it brake.
            // By the end, it has run into that wreck and crashed.
            Assert.Equal(CarState.DRIVE, otherBefore);
            Assert.Equal(CarState.CRASH, otherRoad.State);
            Assert.Equal(CarState.CRASH, follower.State);
            Assert.Equal(CarState.CRASH, sameRoad.State);
            Assert.Equal(CarState.IDLE, unanimated.State);
        }

        [Fact]
        public void RestartRebuildsTheStartOfThePseudoLevelOnTheMenuAndPlayGoesOn()
        {
            var scene = Stage.Game();
            var firstEntry = scene.CameraTarget.position;
            var firstSession = GamePlay(scene).GameSession;
            // Plays until the camera leaves the first entry, which means the first goal is done,
            // so the restart happens mid-level.
            Stage.PlayUntil(scene, () => scene.CameraTarget.position != firstEntry, 60f);
            scene.Step(3f);
            Collide(scene);
            // The roads are copied before Restart; they are checked later to be destroyed.
            var oldRoads = scene.Container.Cast<Transform>().ToList();

            scene.Core.Restart();
            scene.Step(GameScene.Frame);
            // Page and music are read right after Restart, before PlayUntil goes on with play.
            var page = scene.PageName;
            var music = scene.Sound._Source.clip.name;
            var rewarded = 0;
            // The listener goes on the new session that Restart created, so the reward count
            // covers only play after the restart.
            GamePlay(scene).GameSession.AddListener("DriveSuccessEvent", e => rewarded++);
            Stage.PlayUntil(scene, () => rewarded > 0, 30f);

            Assert.Equal("MENU", page);
            Assert.Equal("menu", music);
            // Right after a restart from level 0, RestoreRealLevel reads (0, 0). The final lines
            // show that starting a game at level 2 gives (2, 0).
            Assert.Equal((0, 0), PseudoProgressView.RestoreRealLevel);
            Assert.Equal(0, GameCore.GlobalGoal);
            Assert.Equal(firstEntry, scene.CameraTarget.position);
            Assert.NotSame(firstSession, GamePlay(scene).GameSession);
            // Checked with == rather than Assert.Null, because Unity's Object equality reports a
            // destroyed object as equal to null.
            Assert.All(oldRoads, x => Assert.True(x == null));
            Assert.Equal("GAME", scene.PageName);
            Assert.Equal(1, rewarded);
            Stage.Game(2);
            Assert.Equal((2, 0), PseudoProgressView.RestoreRealLevel);
        }
    }
}
