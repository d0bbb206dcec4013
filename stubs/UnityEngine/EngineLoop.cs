// Stand-in for the Unity engine's player loop, run by the host: frames, the messages Unity sends by name,
// coroutines and the end-of-frame destruction. The host calls Step once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> Scene = new List<GameObject>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Every object of the scene, in creation order.
        /// </summary>
        public static IReadOnlyList<GameObject> Objects => Scene;

        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Anything the host destroyed between frames is gone before this frame sees it.
            FlushDestroyed();

            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            Physics.Simulate();
            SendToAll("Update");
            foreach (var coroutine in Behaviours().SelectMany(x => x.coroutines).ToList())
            {
                if (!coroutine.done && coroutine.notBeforeFrame <= Time.frameCount && coroutine.waitUntil <= Time.time)
                {
                    Advance(coroutine);
                }
            }

            DG.Tweening.DOTween.Step(deltaTime);
            SendToAll("LateUpdate");
            FlushDestroyed();
        }

        /// <summary>
        /// Empties the scene and resets time, for a host or test that builds a new scene.
        /// </summary>
        public static void Reset()
        {
            foreach (var gameObject in Scene.ToList())
            {
                // Objects are only flagged; no OnDisable or OnDestroy is sent, unlike Unity
                // unloading a scene, which sends both.
                gameObject.destroyed = true;
            }

            Scene.Clear();
            PendingDestroy.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            DG.Tweening.DOTween.Clear();
            Physics.Clear();
        }

        internal static void Register(GameObject gameObject) => Scene.Add(gameObject);

        private static List<MonoBehaviour> Behaviours() =>
            Scene.ToList().SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList();

        private static void SendToAll(string message)
        {
            foreach (var behaviour in Behaviours())
            {
                if (behaviour.isActiveAndEnabled && !behaviour.destroyed && behaviour.started)
                {
                    Send(behaviour, message);
                }
            }
        }

        /// <summary>
        /// Calls the named method of the most derived type that declares it, whatever its visibility;
        /// an exception is logged and the caller goes on.
        /// </summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            var method = FindMessage(target.GetType(), message);
            if (method == null)
            {
                return;
            }

            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (Messages.TryGetValue((type, message), out var found))
            {
                return found;
            }

            MethodInfo method = null;
            for (var current = type; current != null && method == null; current = current.BaseType)
            {
                method = current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1);
            }

            Messages[(type, message)] = method;
            return method;
        }

        /// <summary>
        /// Awake once, then OnEnable when the behaviour is enabled.
        /// </summary>
        internal static void Awaken(Component component)
        {
            if (!(component is MonoBehaviour behaviour))
            {
                return;
            }

            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }

            if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                Send(behaviour, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject root, bool active)
        {
            foreach (var gameObject in Affected(root))
            {
                foreach (var component in gameObject.components.ToList())
                {
                    if (active)
                    {
                        Awaken(component);
                    }
                    else if (component is MonoBehaviour behaviour)
                    {
                        behaviour.StopAllCoroutines();
                        if (behaviour.enabled && behaviour.awoken)
                        {
                            Send(behaviour, "OnDisable");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The root and the descendants whose own flag lets the change through.
        /// </summary>
        private static IEnumerable<GameObject> Affected(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    foreach (var item in Affected(child.gameObject))
                    {
                        yield return item;
                    }
                }
            }
        }

        internal static void MarkDestroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !PendingDestroy.Contains(obj))
            {
                PendingDestroy.Add(obj);
            }
        }

        private static void FlushDestroyed()
        {
            while (PendingDestroy.Count > 0)
            {
                var obj = PendingDestroy[0];
                PendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }

            switch (obj)
            {
                case GameObject gameObject:
                    if (gameObject.InScene && gameObject.activeInHierarchy)
                    {
                        ActivationChanged(gameObject, false);
                    }

                    foreach (var item in gameObject.SelfAndDescendants().ToList())
                    {
                        foreach (var component in item.components.ToList())
                        {
                            if (component is MonoBehaviour behaviour && behaviour.awoken)
                            {
                                Send(behaviour, "OnDestroy");
                            }

                            component.destroyed = true;
                        }

                        item.destroyed = true;
                        Scene.Remove(item);
                    }

                    gameObject.transform.parent?.children.Remove(gameObject.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component component:
                    if (component is MonoBehaviour mono)
                    {
                        mono.StopAllCoroutines();
                        if (mono.awoken && mono.isActiveAndEnabled && component.gameObject.InScene)
                        {
                            Send(mono, "OnDisable");
                        }

                        if (mono.awoken)
                        {
                            Send(mono, "OnDestroy");
                        }
                    }

                    component.gameObject.components.Remove(component);
                    component.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        /// <summary>
        /// Runs a coroutine to its next yield and notes when it may go on.
        /// </summary>
        internal static void Advance(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }

            if (!more)
            {
                coroutine.done = true;
                coroutine.owner.coroutines.Remove(coroutine);
                return;
            }

            coroutine.notBeforeFrame = Time.frameCount + 1;
            // Only WaitForSeconds delays the coroutine. Any other yielded value, such as
            // WaitForEndOfFrame or a nested coroutine, resumes it on the next frame. In Unity,
            // WaitForEndOfFrame resumes at the end of the same frame, and a nested coroutine makes
            // it wait until that coroutine finishes.
            coroutine.waitUntil = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The host can set isPlaying here, while Unity's Application.isPlaying is read-only.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// The host's setting: true unless the host runs the scripts in edit mode.
        /// </summary>
        public static bool isPlaying { get; set; } = true;
    }
}
