/*
 * Drives the example's scene through simulated time and checks its ambient services. These include
 * the day and night cycle with its sun, sky and headlights, how a road scores player arrivals, the
 * music and sound toggles and their persistence, the playlist, the cap on car sounds and loading
 * progress. Most tests build a full scene with Stage.Game and advance it with Step, while the rest
 * start from Stage.Bare and wire controllers by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Scripts.API;
using Scripts.Behaviours;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Models;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Day and night, sound and music, and the loading progress, in the example's scene.
    /// </summary>
    public class SceneServicesTests
    {
        /// <summary>
        /// Sums the absolute red, green and blue differences and ignores alpha, so blended colours
        /// count as equal within 0.1 of the target.
        /// </summary>
        private static bool Close(Color a, Color b) => Math.Abs(a.r - b.r) + Math.Abs(a.g - b.g) + Math.Abs(a.b - b.b) < 0.1f;

        /// <summary>
        /// Only traffic cars that are active in the hierarchy are returned, so inactive ones are
        /// never expected to light up.
        /// </summary>
        private static List<TrafficCarModel> Cars() =>
            EngineLoop.Objects.Select(x => x.GetComponent<TrafficCarModel>()).Where(x => x != null && x.gameObject.activeInHierarchy).ToList();

        [Fact]
        public void DayAndNightLoopTheSunAndSkyAndNightfallLightsEveryCar()
        {
            var scene = Stage.Game();
            var sun = scene.Nature.SunSettings.Select(x => x.Color).ToArray();
            // Stops just before the 30 second mark, so the dusk reading is taken in daylight and
            // the headlight listeners are attached before nightfall.
            scene.Step(29.9f - Time.time);
            var dusk = scene.Nature.dayNightProvider.IsNight;
            var lit = new HashSet<TrafficCarModel>();
            var cars = Cars();
            cars.ForEach(car => car.GetComponent<StateAnimator>().LightHead.EnableAnimation.AddListener(() => lit.Add(car)));
            var samples = new List<(Color sun, bool night, Color sky)>();
            // The samples fall 15 seconds apart, a little past each mark. The assertions expect
            // the sun to advance one setting per sample and wrap to the first, and night to hold
            // for the first two.
            foreach (var time in new[] {30.3f, 45.3f, 60.3f, 75.3f})
            {
                scene.Step(time - Time.time);
                samples.Add((scene.Nature.Sun.color, scene.Nature.dayNightProvider.IsNight, scene.Nature.MaterialSettings[0].Material.color));
                // Unity's overloaded equality makes destroyed cars compare equal to null, so only
                // cars that survive the run are checked against lit.
                cars.RemoveAll(x => x == null);
            }

            Assert.False(dusk);
            Assert.Equal(new[] {true, true, false, false}, samples.Select(x => x.night));
            Assert.All(samples.Zip(new[] {sun[1], sun[2], sun[3], sun[0]}), pair => Assert.True(Close(pair.First.sun, pair.Second)));
            Assert.True(Close(new Color(0.1f, 0.1f, 0.3f), samples[2].sky));
            Assert.NotEmpty(cars);
            Assert.All(cars, x => Assert.Contains(x, lit));
        }

        [Fact]
        public void TrafficLevelControllerRelightsItsCarsWhenTheProviderChanges()
        {
            Stage.Bare();
            var provider = new DayNightProvider();
            // The controller looks up its day and night source by interface type, so the provider
            // is registered under typeof(IDayNightProvider).
            var controller = new TrafficLevelController {ApiProviders = new Dictionary<Type, IEventDispatcher> {[typeof(IDayNightProvider)] = provider}};
            var car = Stage.Car<TrafficCarModel>(Vector3.zero, 4f);
            controller.CreateTrafficLine(0).Add(car);
            var lights = new List<string>();
            car.GetComponent<StateAnimator>().LightHead.EnableAnimation.AddListener(() => lights.Add("on"));
            car.GetComponent<StateAnimator>().LightHead.DisableAnimation.AddListener(() => lights.Add("off"));

            // Setting the same value twice must light the car only once, because only a change of
            // value fires an animation.
            provider.IsNight = true;
            provider.IsNight = true;
            provider.IsNight = false;

            Assert.Equal(new[] {"on", "off"}, lights);
        }

        [Fact]
        public void ARoadJudgesAnArrivalNearByTheGapBetweenBodiesAndCombosByThePlayerCarsJustBeforeIt()
        {
            Stage.Bare();
            // Positions are centres of 4 unit bodies. The player at z 3 ends at 5 and the traffic
            // at z 10 starts at 8, a gap of 3, which is above NearDistance. The player at z 16
            // starts at 14 against the traffic's end at 12, a gap of 2, which is near.
            var road = new TrafficLevelController {NearDistance = 2.5f, ComboTimeout = 4f}.CreateTrafficLine(0);
            var rewards = new List<CarRewardData>();
            road.AddListener("PlayerCarReward", e => rewards.Add((CarRewardData) e.Params));
            var earlier = Stage.Car<PlayerCarModel>(new Vector3(0f, 0f, -30f), 4f);
            var traffic = Stage.Car<TrafficCarModel>(new Vector3(0f, 0f, 10f), 4f);
            var offRoad = Stage.Car<TrafficCarModel>(new Vector3(0f, 0f, -2.5f), 4f);
            var players = new[] {3f, 16f, -40f, -45.5f}.Select(z => Stage.Car<PlayerCarModel>(new Vector3(0f, 0f, z), 4f)).ToList();
            earlier.OnHighWay = traffic.OnHighWay = true;
            foreach (var car in new[] {earlier, traffic, offRoad}.Concat(players))
            {
                car.IsPlayerCar = car is PlayerCarModel;
                road.Add(car);
            }

            // In turn: a gap of 3 to traffic (1.5 to a car off the highway), a gap of 2 after one
            // player car, one past the combo window, one right after three player cars (1.5 from one).
            foreach (var car in players)
            {
                if (car == players[2])
                {
                    // Waiting 4.5 seconds outlasts the ComboTimeout of 4, which is why the third
                    // arrival is expected at combo 0.
                    EngineLoop.Step(4.5f);
                }

                car.OnHighWay = true;
                // Players join the highway only here and in list order, so there is one reward per
                // dispatch, in the order of players.
                car.Dispatcher.Dispatch("PLAYER_CAR_ON_ROAD", car);
            }

            Assert.Equal(players, rewards.Select(x => x.Model));
            Assert.Equal(new[] {false, true, false, false}, rewards.Select(x => x.IsNear));
            Assert.Equal(new[] {0, 1, 0, 3}, rewards.Select(x => x.Combo));
        }

        [Fact]
        public void SoundAndMusicTogglesMuteAndAreRestoredOnTheNextRun()
        {
            var scene = Stage.Game();
            var menu = scene.Sound._Source.isPlaying;
            scene.Sound.musicToggle.isOn = true;
            var paused = !scene.Sound._Source.isPlaying;
            scene.Sound.soundToggle.isOn = true;
            var volumes = (scene.Sound._Source.volume, scene.Sound._SFX.volume);
            // Reloading the stored preferences and building a new scene stands for the next run,
            // so the toggles must come back from what the first scene saved.
            PlayerPrefs.Reload();
            var next = GameScene.Build();
            next.Step(GameScene.Frame);

            Assert.True(menu && paused);
            Assert.Equal((0f, 0f), volumes);
            Assert.True(next.Sound.musicToggle.isOn && next.Sound.soundToggle.isOn);
            Assert.False(next.Sound._Source.isPlaying);
            Assert.Equal(0f, next.Sound._SFX.volume);
        }

        [Fact]
        public void MusicFollowsTheGameAndGoesOnWithTheNextTrackOfItsList()
        {
            var scene = Stage.Game();
            var menu = scene.Sound._Source.clip.name;
            scene.Core.Tap();
            scene.Step(GameScene.Frame);
            var first = scene.Sound._Source.clip;
            // Stepping past the end of the first track checks that music goes on with another
            // InGame clip instead of stopping.
            scene.Step(first.length + 0.5f);

            Assert.Equal("menu", menu);
            Assert.Contains(first, scene.Sound.InGame);
            Assert.Contains(scene.Sound._Source.clip, scene.Sound.InGame);
            Assert.True(scene.Sound._Source.isPlaying);
        }

        [Fact]
        public void CarSoundsNeverExceedTheirLimitAndFreeTheirSlotWhenDone()
        {
            var scene = Stage.Game();
            var played = new HashSet<AudioSource>();
            var most = 0;
            for (var frame = 0; frame < 300; frame++)
            {
                scene.Step(GameScene.Frame);
                // Counts playing drive clips on every object's AudioSource components and leaves
                // out the music source.
                var driving = EngineLoop.Objects.SelectMany(x => x.components.OfType<AudioSource>())
                    .Where(x => x != scene.Sound._Source && x.isPlaying && x.clip.name == "drive").ToList();
                most = Math.Max(most, driving.Count);
                played.UnionWith(driving);
            }

            // At most three drive sounds play at once, yet more than three distinct sources over
            // the run shows that finished slots pass to other cars.
            Assert.Equal(3, most);
            Assert.True(played.Count > 3);

            Stage.Bare();
            var switching = new SoundSourceController(new GameObject("Switching"));
            for (var round = 0; round < 3; round++)
            {
                // Switching one object between idle and drive must not use up slots, so a fresh
                // controller on another object can still start its idle sound.
                switching.Play(PlayEvent.CarIdle);
                switching.Play(PlayEvent.CarDrive);
            }
            var next = new GameObject("Next");
            new SoundSourceController(next).Play(PlayEvent.CarIdle);
            // The null-conditional yields a nullable bool, and Assert.True fails on null, so a
            // missing AudioSource also fails the test.
            Assert.True(next.GetComponent<AudioSource>()?.isPlaying);
        }

        [Fact]
        public void LoadingReportsItsProgressFromZeroToOne()
        {
            var scene = Stage.Game();

            // Exactly two values are expected, zero at the start and one when done, with nothing
            // in between.
            Assert.Equal(new[] {0f, 1f}, scene.Loading);
        }
    }
}
