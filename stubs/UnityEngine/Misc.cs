// Stand-in for the Unity engine's small services: Debug, Random, Screen, PlayerPrefs, Camera, Light,
// Material, ParticleSystem, TrailRenderer, AnimationCurve and the editor attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.Error.WriteLine($"Error: {message}");
        public static void LogException(Exception exception) => Console.Error.WriteLine($"Exception: {exception}");
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed repeats the same sequence on every run until InitState is called, while
        /// Unity seeds its generator differently each run.
        /// </summary>
        private static System.Random _random = new System.Random(33);

        public static void InitState(int seed) => _random = new System.Random(seed);

        /// <summary>
        /// Whole numbers from min up to, not including, max.
        /// </summary>
        public static int Range(int min, int max) => max <= min ? min : _random.Next(min, max);

        /// <summary>
        /// Any value from min to max, both included.
        /// </summary>
        public static float Range(float min, float max) => min + (float) _random.NextDouble() * (max - min);
    }

    public static class Screen
    {
        /// <summary>
        /// The size stays fixed at this portrait default until SetResolution is called, whereas
        /// Unity reports the real window size.
        /// </summary>
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        /// <summary>
        /// The fullscreen argument is ignored here, while Unity uses it to switch the display mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>
    /// Whole numbers kept in memory; Save writes them to a file beside the program, read at first use.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> _values;

        internal static string FilePath => Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        private static Dictionary<string, int> Values => _values ??= Read();

        private static Dictionary<string, int> Read()
        {
            var values = new Dictionary<string, int>();
            if (File.Exists(FilePath))
            {
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var split = line.LastIndexOf('=');
                    if (split > 0 && int.TryParse(line.Substring(split + 1), out var value))
                    {
                        values[line.Substring(0, split)] = value;
                    }
                }
            }

            return values;
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void DeleteAll()
        {
            Values.Clear();
            File.Delete(FilePath);
        }

        /// <summary>
        /// Nothing reaches the file unless Save is called, whereas Unity also writes its
        /// preferences when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(x => $"{x.Key}={x.Value}"));

        /// <summary>
        /// Forgets what is in memory, so the next read comes from the file as on a new run.
        /// </summary>
        internal static void Reload() => _values = null;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => EngineLoop.Objects
            .Where(x => x.activeInHierarchy && x.tag == "MainCamera")
            .Select(x => x.GetComponent<Camera>())
            .FirstOrDefault(x => x != null && x.enabled);

        public static Camera current => main;

        /// <summary>
        /// Perspective projection: x and y from 0 to 1 across the view, z the depth in front.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var halfHeight = (float) Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            var halfWidth = halfHeight * Screen.width / Screen.height;
            if (Math.Abs(local.z) < 1E-6f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }

            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Material : Object
    {
        [SerializeField]
        private List<string> _keys = new List<string>();

        [SerializeField]
        private List<Color> _colors = new List<Color>();

        public Material(string name)
        {
            this.name = name;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Color GetColor(string property)
        {
            var index = _keys.IndexOf(property);
            return index < 0 ? Color.black : _colors[index];
        }

        public void SetColor(string property, Color value)
        {
            var index = _keys.IndexOf(property);
            if (index < 0)
            {
                _keys.Add(property);
                _colors.Add(value);
            }
            else
            {
                _colors[index] = value;
            }
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// The flag stays true until Stop is called. In Unity, a system that does not loop stops
        /// playing by itself once its duration has passed and its particles have died.
        /// </summary>
        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public sealed class TrailRenderer : Component
    {
        public bool emitting = true;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Hermite interpolation between the keys around the time; held flat before the first key and
        /// after the last.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }

            var sorted = keys.OrderBy(x => x.time).ToArray();
            if (time <= sorted[0].time)
            {
                return sorted[0].value;
            }

            var last = sorted[sorted.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }

            var next = Array.FindIndex(sorted, x => x.time > time);
            var a = sorted[next - 1];
            var b = sorted[next];
            var span = b.time - a.time;
            var t = (time - a.time) / span;
            var t2 = t * t;
            var t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * span * a.outTangent +
                   (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * span * b.inTangent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
