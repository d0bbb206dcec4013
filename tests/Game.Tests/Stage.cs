using Example;
using Scripts.Behaviours;
using Scripts.Configs;
using Scripts.Controller;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A bare scene for parts that need the engine but not the whole game: the day-night provider
    /// that every car listens to, and frames that also run the game's update lists.
    /// </summary>
    internal static class Stage
    {
        public static void Bare()
        {
            GameScene.NewProcess();
            Application.isPlaying = true;
            var nature = new GameObject("Nature").AddComponent<NatureController>();
            nature.enabled = false;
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
            var model = car.AddComponent<T>();
            model.Size = size;
            model.Speed = speed;
            return model;
        }

        public static LevelConfig[] Levels() => Resources.LoadAll<LevelConfig>("Game Design/Levels");
    }
}
