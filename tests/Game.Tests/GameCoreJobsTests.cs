/*
 * Drives the example scene through GameCore with taps and timed steps. It covers the start menu
 * with the saved level and the next level built, the queue sending the front car, rewards with
 * their multipliers on the HUD, saving a finished level, and traffic speed by level. Cars lists
 * only active cars of a tag, so pooled or hidden ones are skipped. Some state, such as the
 * session, is reached by reflection into GameCore.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Scripts.Behaviours;
using Scripts.Enums;
using Scripts.Events;
using Scripts.Models;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's jobs through GameCore in the example's scene.
    /// </summary>
    public class GameCoreJobsTests
    {
        private static List<TrafficCarModel> Cars(string tag) => EngineLoop.Objects
            .Where(x => x.activeInHierarchy && x.CompareTag(tag))
            .Select(x => x.GetComponent<TrafficCarModel>()).ToList();

        [Fact]
        public void StartBuildsTheSavedLevelAndTheNextWithFlowingTrafficAndWaitsOnTheMenu()
        {
            // Starts at saved level 1, so the container must hold levels 1 and 2 only.
            var scene = Stage.Game(1);
            scene.Step(0.5f);
            var goal = Stage.Levels()[1].Goals[0];
            var traffic = Cars(TrafficCarModel.TAG);
            var before = traffic.ToDictionary(x => x, x => x.transform.position);
            var players = Cars("PlayerCar");
            var parked = players.Select(x => x.transform.position).ToList();
            scene.Step(1f);

            Assert.Equal("MENU", scene.PageName);
            Assert.Equal(new[] {"Level1_Road0_Down", "Level1_Road1_Up", "Level1_Road2_Up", "Level2_Road0_Down", "Level2_Road1_Up", "Level2_Road2_Up"},
                scene.Container.Cast<Transform>().Select(x => x.name));
            Assert.Equal(new[] {0, 1, 2}, traffic.Where(x => x.OnHighWay).Select(x => x.roadId).Distinct().OrderBy(x => x));
            // Where(x => x) uses Unity's bool conversion to skip cars destroyed during the step.
            // Every remaining traffic car has moved, while the player cars stay parked on the
            // menu.
            Assert.All(traffic.Where(x => x), x => Assert.NotEqual(before[x], x.transform.position));
            Assert.Equal(goal.Cars.Length, players.Count);
            Assert.Equal(parked, players.Select(x => x.transform.position));
            Assert.Equal(scene.CameraTarget.position, scene.CameraAnchor.position);
            // The camera sits on its target, and the front parked car lies between 2 and 8 from
            // it.
            Assert.InRange(Vector3.Distance(parked[0], scene.CameraTarget.position), 2f, 8f);
        }

        [Fact]
        public void TapsStartPlayThenSendTheFrontCarOnlyOnceTheQueueHasParked()
        {
            var scene = Stage.Game();
            scene.Core.Tap();
            var page = scene.PageName;
            // The second tap comes before the queue has parked, so no player car starts and the
            // cars-left text stays empty.
            scene.Core.Tap();
            var early = Cars("PlayerCar").Count(x => x.State == CarState.DRIVE);
            var leftEarly = scene.CarsLeft.TextField.text;
            Stage.PlayUntil(scene, () => scene.CarsLeft.TextField.text == "2", 20f);

            Assert.Equal("GAME", page);
            Assert.Equal(0, early);
            Assert.Equal(string.Empty, leftEarly);
            // Once the counter reads "2", exactly one car is marked NonStop, and it is driving.
            var sent = Cars("PlayerCar").Single(x => x.NonStop);
            Assert.Equal(CarState.DRIVE, sent.State);
        }

        [Fact]
        public void JoiningCarsAreRewardedWithNearAndComboMultipliersShownOnTheHud()
        {
            var scene = Stage.Game();
            var rewards = new List<DriveSuccessEvent>();
            var shown = new List<string>();
            scene.Core.Tap();
            scene.Step(GameScene.Frame);
            var session = (TryGameSession) typeof(Scripts.Controller.GamePlayProcessor).GetProperty("GameSession")
                .GetValue(typeof(GameCore).GetField("_gamePlay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(scene.Core));
            session.AddListener("DriveSuccessEvent", e => rewards.Add((DriveSuccessEvent) e.Params));
            // The text is cleared so the final check sees a value written during play.
            scene.RewardText.TextField.text = string.Empty;
            Stage.PlayUntil(scene, () => rewards.Exists(x => x.Near) && rewards.Exists(x => x.Combo > 0), 300f, 0.6f);
            scene.Step(0.6f);

            // The score is 10, times 2 when Near, times the combo table {1.5, 2, 3} at Combo - 1.
            // For example, a Near join at combo 2 scores 10 × 2 × 2 = 40.
            Assert.All(rewards, x => Assert.Equal(10f * (x.Near ? 2f : 1f) * (x.Combo > 0 ? new[] {1.5f, 2f, 3f}[x.Combo - 1] : 1f), x.Score));
            Assert.Contains(rewards, x => x.Near);
            Assert.Contains(rewards, x => x.Combo > 0);
            Assert.Equal(rewards.Last().Score.ToString(), scene.RewardText.TextField.text);
            // The HUD progress bar's x scale equals the session's progress to two decimals.
            Assert.Equal(session.Progress, scene.PlayProgress.progressLine.transform.localScale.x, 2);
        }

        [Fact]
        public void GoalsMoveTheCameraOnAndACompletedLevelIsSavedAndTheNextBecomesCurrent()
        {
            var scene = Stage.Game();
            var firstEntry = scene.CameraTarget.position;
            // The camera target moves once the first goal is met. Its new x is that of the second
            // goal's entry.
            Stage.PlayUntil(scene, () => scene.CameraTarget.position != firstEntry, 60f);
            var secondEntry = scene.CameraTarget.position;
            var goal = Stage.Levels()[0].Goals[1];
            scene.Step(2f);
            var driving = Cars("PlayerCar").Count(x => !x.NonStop && x.State == CarState.DRIVE);
            Stage.PlayUntil(scene, () => PlayerPrefs.GetInt("level") == 1, 120f);
            scene.Step(3f);

            // The roads lie at x 0, 4 and 8, so a left entry sits at -2 and a right one at 10,
            // each 2 outside the outer road.
            Assert.Equal(goal.Side == Direction.Left ? -2f : 10f, secondEntry.x);
            Assert.True(driving > 0);
            Assert.Equal(1, PlayerPrefs.GetInt("level"));
            Assert.Contains(scene.Sound._SFX.oneShotsPlayed, x => x.name == "level-done");
            // The saved level is 1, and the HUD shows "2".
            Assert.Equal("2", scene.PlayProgress._currentLevelTexfField.text);
            Assert.Contains(scene.Container.Cast<Transform>(), x => x.name == "Level2_Road0_Down");
        }

        [Fact]
        public void TrafficSpeedsUpWithEachCycleThroughTheLevels()
        {
            Stage.Game(0);
            var firstCycle = Cars(TrafficCarModel.TAG).Max(x => x.Speed);
            Stage.Game(2);
            var secondCycle = Cars(TrafficCarModel.TAG).Where(x => x.transform.parent.name.StartsWith("Level2_")).Max(x => x.Speed);

            // Level 2's traffic runs at 6.6, which is 6 × 1.1. That matches the 10% step
            // GetDepthSpeed gives in ModelRulesTests with InfinityLevelSpeedUp set to 0.1.
            Assert.Equal(6f, firstCycle);
            Assert.Equal(6.6f, secondCycle, 3);
        }
    }
}
