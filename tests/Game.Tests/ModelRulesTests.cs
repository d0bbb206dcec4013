/*
 * Checks rules of the models, configs and helpers directly, with no frames stepped. It covers
 * EventDispatcher ordering and removal, TryGameSession progress events, GameDesignConfig caps,
 * road-map hashing and matching, UnityEnvironment update passes, SoundState limits and PlayerModel
 * saving. UnityEnvironment and PlayerPrefs are statics shared with the scene tests.
 */
using System;
using System.Collections.Generic;
using Scripts.Configs;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Models;
using Scripts.Utils;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Rules of the models and configs that the game's jobs rest on, without frames.
    /// </summary>
    public class ModelRulesTests
    {
        [Fact]
        public void EventDispatcherKeepsPriorityOrderAndMovesARepeatedListener()
        {
            var dispatcher = new EventDispatcher();
            var calls = new List<string>();
            EventDispatcherDelegate a = e => calls.Add("a");
            EventDispatcherDelegate b = e => calls.Add("b");
            dispatcher.AddListener("x", a);
            // b, at priority 0, runs before a, added with the default priority.
            dispatcher.AddListener("x", b, 0);
            dispatcher.Dispatch("x");
            // Re-adding a at priority 0 moves it rather than adding it twice. It now runs ahead of
            // b, which also has priority 0.
            dispatcher.AddListener("x", a, 0);
            dispatcher.Dispatch("x");

            Assert.Equal(new[] {"b", "a", "a", "b"}, calls);
        }

        [Fact]
        public void EventDispatcherStopsPropagationSkipsRemovedAndSurvivesAThrowingListener()
        {
            var dispatcher = new EventDispatcher();
            var calls = new List<string>();
            EventDispatcherDelegate last = e => calls.Add("last");
            EventDispatcherDelegate removed = e => calls.Add("removed");
            // This listener throws, yet Dispatch must still return.
            dispatcher.AddListener("x", e => throw new InvalidOperationException());
            dispatcher.AddListener("x", e => dispatcher.RemoveListener("x", removed), 1);
            dispatcher.AddListener("x", removed, 2);
            dispatcher.AddListener("x", e => e.StopPropagation(), 3);
            dispatcher.AddListener("x", last, 4);

            // Nothing is recorded. The priority-1 listener removes "removed" before it runs, and
            // the priority-3 listener stops propagation before "last".
            dispatcher.Dispatch("x");

            Assert.Empty(calls);
            // Dispatching a type that has no listeners must not throw.
            dispatcher.Dispatch("none");
        }

        [Fact]
        public void TryGameSessionCountsProgressPerGoalClampedAndTellsOnlyRealChanges()
        {
            var session = new TryGameSession(2);
            var events = new List<string>();
            foreach (var name in new[] {"Progress", "Level", "UpdateGoal"})
            {
                session.AddListener(name, e => events.Add($"{e.Type}:{e.Params}"));
            }

            session.Goals(2, 3);
            session.Goals(2, 5);
            var progress = new List<float>();
            for (var i = 0; i < 4; i++)
            {
                // Each score moves progress by 1/3, so the goal counted here is 3. The fourth
                // score is clamped at 1 and tells no Progress event.
                session.AddScore(2, 10f, false);
                progress.Add(session.Progress);
            }

            // StartGoal on the same level 2 tells only UpdateGoal. Moving to level 3 tells
            // Level:3, then Progress:0, then UpdateGoal.
            session.StartGoal(2, 1);
            session.StartGoal(3, 0);

            Assert.Equal(new[] {1f / 3, 2f / 3, 1f, 1f}, progress);
            Assert.Equal(new[] {"Progress:0.33333334", "Progress:0.6666667", "Progress:1", "UpdateGoal:", "Level:3", "Progress:0", "UpdateGoal:"}, events);
        }

        [Fact]
        public void GameDesignConfigCapsDepthSpeedAndUsesTheLastComboPastTheTable()
        {
            var config = new GameDesignConfig {InfinityLevelSpeedUp = 0.1f, MaxSpeed = 12f, ComboMultiplier = new[] {1.5f, 2f}};

            // Depth 1 raises 10 by 10% to 11. Depth 3 would pass 12, so the MaxSpeed cap gives 12.
            Assert.Equal(11f, config.GetDepthSpeed(10f, 1), 3);
            Assert.Equal(12f, config.GetDepthSpeed(10f, 3));
            Assert.Equal(1.5f, config.GetComboMultiplier(1));
            // Combo 1 reads the first entry, 1.5. Combo 5 is past the two-entry table and uses the
            // last entry, 2.
            Assert.Equal(2f, config.GetComboMultiplier(5));
        }

        [Fact]
        public void LevelConfigHashMarksDownRoadsAndStringsLineUpOnTheirLongestCommonRun()
        {
            var config = ScriptableObject.CreateInstance<LevelConfig>();
            config.Roads = new[] {new RoadData {Direction = Direction.Down}, new RoadData {Direction = Direction.Up}, new RoadData {Direction = Direction.Left}};

            // Down maps to D, and every other direction, Left included, maps to U.
            Assert.Equal("DUU", config.GetRoadMapHash());
            // The longest common run of "UDU" and "DUU" is "DU", at index 1 and index 0. Strings
            // with no common run give (-1, -1).
            Assert.Equal((1, 0), "UDU".GetMatchIndexes("DUU"));
            Assert.Equal((0, 0), "DUU".GetMatchIndexes("DUUU"));
            Assert.Equal((-1, -1), "DD".GetMatchIndexes("UU"));
        }

        [Fact]
        public void UnityEnvironmentAppliesAddsAndRemovalsMadeDuringAPassOnTheNextPass()
        {
            var calls = new List<string>();
            Action added = () => calls.Add("added");
            Action removed = () => calls.Add("removed");
            Action changer = null;
            changer = () =>
            {
                calls.Add("changer");
                UnityEnvironment.AddUpdateListener(added);
                UnityEnvironment.RemoveUpdateListener(removed);
                UnityEnvironment.RemoveUpdateListener(changer);
            };
            UnityEnvironment.AddUpdateListener(changer);
            UnityEnvironment.AddUpdateListener(removed);

            // The first pass runs changer and then still runs "removed": the removals made during
            // the pass apply only afterwards. The listener added during the pass waits for the
            // second pass, which runs only "added".
            UnityEnvironment.Update();
            UnityEnvironment.Update();
            UnityEnvironment.RemoveUpdateListener(added);
            // "added" was removed outside a pass, so the third pass runs nothing.
            UnityEnvironment.Update();

            Assert.Equal(new[] {"changer", "removed", "added"}, calls);
        }

        [Fact]
        public void SoundStateLimitsOnlyAPositiveLimitOnceReached()
        {
            // A limit of 0 never limits, even with 9 playing; a positive limit is reached once
            // Playing equals it.
            Assert.False(new SoundState {Limit = 0, Playing = 9}.IsLimit());
            Assert.False(new SoundState {Limit = 2, Playing = 1}.IsLimit());
            Assert.True(new SoundState {Limit = 2, Playing = 2}.IsLimit());
        }

        [Fact]
        public void PlayerModelWipesAnOldSavedLevelOnceThenReadsWhatItSavedOnTheNextRun()
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("level", 5);
            var player = new PlayerModel();

            player.Load();
            // The level of 5 already stored is reset to 0 at this first Load.
            var wiped = player.Level;
            player.SaveLevel(3);
            PlayerPrefs.Reload();
            var nextRun = new PlayerModel();
            nextRun.Load();

            // The reset happens once: the 3 that SaveLevel wrote survives Reload and is read by
            // the next model.
            Assert.Equal(0, wiped);
            Assert.Equal(3, nextRun.Level);
        }
    }
}
