using System;
using System.Linq;
using Example;
using Scripts.Behaviours;
using Scripts.Configs;
using Scripts.Controller;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Scenes for the tests: the example's scene with or without the game started, and frames that
    /// also run the game's update lists.
    /// </summary>
    internal static class Stage
    {
        /// <summary>
        /// The example's scene with its day-night cycle and sound but no game.
        /// </summary>
        public static GameScene Bare()
        {
            var scene = GameScene.Build();
            scene.Core.gameObject.SetActive(false);
            return scene;
        }

        public static void Step(float seconds)
        {
            for (var time = 0f; time < seconds - 1E-4f; time += GameScene.Frame)
            {
                EngineLoop.Step(GameScene.Frame);
                UnityEnvironment.Update();
                UnityEnvironment.LateUpdate();
            }
        }

        public static TrafficCarModel Car<T>(Vector3 position, float size, float speed = 5f) where T : TrafficCarModel
        {
            var car = new GameObject("Car");
            car.transform.position = position;
            car.AddComponent<BoxCollider>().size = new Vector3(1.6f, 1.2f, size);
            car.AddComponent<Rigidbody>();
            car.AddComponent<StateAnimator>();
            var model = car.AddComponent<T>();
            model.Size = size;
            model.Speed = speed;
            return model;
        }

        /// <summary>
        /// The example's scene as a run starts it, from the given saved level.
        /// </summary>
        public static GameScene Game(int savedLevel = 0)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("obsolete", 0);
            PlayerPrefs.SetInt("level", savedLevel);
            PlayerPrefs.Save();
            PlayerPrefs.Reload();
            var scene = GameScene.Build();
            scene.Step(GameScene.Frame);
            return scene;
        }

        /// <summary>
        /// True when no traffic car is near the current entry, so a car sent now gets through.
        /// </summary>
        public static bool Clear(GameScene scene)
        {
            var entry = scene.CameraTarget.position;
            return !EngineLoop.Objects.Any(x => x.activeInHierarchy && x.CompareTag("TrafficCar") &&
                                                Math.Abs(x.transform.position.x - entry.x) < 3.5f &&
                                                Math.Abs(x.transform.position.z - entry.z) < 14f);
        }

        /// <summary>
        /// Plays as a careful player would, tapping when the way is clear, until done or the time is up.
        /// </summary>
        public static void PlayUntil(GameScene scene, Func<bool> done, float seconds, float tapGap = 1f)
        {
            var lastTap = -tapGap;
            for (var end = Time.time + seconds; Time.time < end && !done(); )
            {
                scene.Step(GameScene.Frame);
                if (Time.time - lastTap >= tapGap && Clear(scene))
                {
                    scene.Core.Tap();
                    lastTap = Time.time;
                }
            }
        }

        public static LevelConfig[] Levels() => Resources.LoadAll<LevelConfig>("Game Design/Levels");
    }
}
