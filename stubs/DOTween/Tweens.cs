// Stand-in for DOTween (DG.Tweening): tweens advanced once a frame by the stand-in engine, with their
// callbacks, time scale, Goto and kill, pause and play by target.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        /// <summary>
        /// Only three eases exist here, whereas DOTween also has sine, cubic, elastic, bounce and
        /// many others; Eased treats any value without its own case as Linear.
        /// </summary>
        Linear,
        InQuad,
        OutQuad
    }

    public enum PathType
    {
        CatmullRom
    }

    public enum PathMode
    {
        Full3D
    }

    public enum OrientType
    {
        None,
        ToPath
    }

    public static class DOTween
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        internal static void Add(Tween tween) => Tweens.Add(tween);

        /// <summary>
        /// Advances every tween made before this frame; one that reaches its end completes and dies.
        /// </summary>
        internal static void Step(float deltaTime)
        {
            foreach (var tween in Tweens.ToList())
            {
                if (!tween.active)
                {
                    continue;
                }

                if (tween.target is UnityEngine.Object unityObject && unityObject == null)
                {
                    tween.Kill();
                    continue;
                }

                if (tween.isPlaying && tween.createdFrame < Time.frameCount)
                {
                    // Only the tween's own timeScale applies here; DOTween also multiplies by its
                    // global DOTween.timeScale, which this stub lacks.
                    tween.Advance(deltaTime * tween.timeScale);
                }
            }

            Tweens.RemoveAll(x => !x.active);
        }

        internal static void Clear()
        {
            Tweens.ForEach(x => x.active = false);
            Tweens.Clear();
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            var found = Tweens.Where(x => x.active && ReferenceEquals(x.target, target)).ToList();
            found.ForEach(action);
            return found.Count;
        }
    }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public TweenCallback onStart;
        public TweenCallback onComplete;
        internal TweenCallback onUpdate;
        public TweenCallback<int> onWaypointChange;

        internal object target;
        internal float duration;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool isPlaying = true;
        internal bool active = true;
        internal int createdFrame;
        private bool _startupDone;
        private bool _startFired;

        /// <summary>
        /// Elapsed time.
        /// </summary>
        public float fullPosition => elapsed;

        /// <summary>
        /// Takes the start values the first time the tween moves.
        /// </summary>
        internal abstract void Startup();

        /// <summary>
        /// Sets the target at a share of the way, after easing.
        /// </summary>
        internal abstract void Apply(float share);

        internal void Advance(float time)
        {
            Begin();
            Move(elapsed + time);
        }

        internal void Goto(float time, bool andPlay)
        {
            if (!active)
            {
                return;
            }

            Begin();
            isPlaying = andPlay;
            Move(time);
        }

        private void Begin()
        {
            if (!_startupDone)
            {
                _startupDone = true;
                Startup();
            }

            // The first play or Goto fires onStart, once, as soon as one is set.
            if (!_startFired && onStart != null)
            {
                _startFired = true;
                onStart();
            }
        }

        private void Move(float time)
        {
            if (!active)
            {
                return;
            }

            elapsed = Mathf.Clamp(time, 0f, duration);
            var share = duration > 0f ? elapsed / duration : 1f;
            Apply(Eased(share));
            onUpdate?.Invoke();
            if (share >= 1f && active)
            {
                active = false;
                onComplete?.Invoke();
            }
        }

        private float Eased(float t)
        {
            switch (ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return t * (2f - t);
                default:
                    return t;
            }
        }

        /// <summary>
        /// In DOTween, killing also fires OnKill callbacks; this stub has none and only marks the
        /// tween inactive, so Step drops it.
        /// </summary>
        internal void Kill() => active = false;
    }

    public abstract class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween
        {
            t.onWaypointChange = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Goto(this Tween t, float to, bool andPlay = false) => t.Goto(to, andPlay);

        /// <summary>
        /// Goes to the time at which a path tween passes the waypoint.
        /// </summary>
        public static void GotoWaypoint(this Tween t, int waypointIndex, bool andPlay = false)
        {
            if (t is TweenerCore<Vector3, Path, PathOptions> path)
            {
                t.Goto(path.duration * path.changeValue.WaypointPercent(waypointIndex), andPlay);
            }
        }
    }

    public static class ShortcutExtensions
    {
        private static TweenerCore<T1, T2, TOptions> Make<T1, T2, TOptions>(object target, float duration,
            Func<TweenerCore<T1, T2, TOptions>, Action<float>> startup) where TOptions : struct
        {
            var tween = new TweenerCore<T1, T2, TOptions>(startup)
            {
                target = target,
                duration = Math.Max(0f, duration),
                createdFrame = Time.frameCount
            };
            DOTween.Add(tween);
            return tween;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, t =>
            {
                var start = target.position;
                return share => target.position = Vector3.LerpUnclamped(start, endValue, share);
            });

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, t =>
            {
                var start = target.localPosition.y;
                return share =>
                {
                    var position = target.localPosition;
                    position.y = start + (endValue - start) * share;
                    target.localPosition = position;
                };
            });

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(target, duration, t =>
            {
                var start = target.localScale.x;
                return share =>
                {
                    var scale = target.localScale;
                    scale.x = start + (endValue - start) * share;
                    target.localScale = scale;
                };
            });

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration) =>
            Make<Quaternion, Vector3, QuaternionOptions>(target, duration, t =>
            {
                var start = target.rotation;
                var end = Quaternion.Euler(endValue);
                return share => target.rotation = Quaternion.Slerp(start, end, share);
            });

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light target, Color endValue, float duration) =>
            Make<Color, Color, ColorOptions>(target, duration, t =>
            {
                var start = target.color;
                return share => target.color = Color.LerpUnclamped(start, endValue, share);
            });

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration) =>
            Make<Color, Color, ColorOptions>(target, duration, t =>
            {
                var start = target.GetColor(property);
                return share => target.SetColor(property, Color.LerpUnclamped(start, endValue, share));
            });

        /// <summary>
        /// Moves along a Catmull-Rom path through the points at constant speed, telling each change of
        /// the last waypoint passed.
        /// </summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration,
            PathType pathType, PathMode pathMode, int resolution = 10, Color? gizmoColor = null)
        {
            // pathType, pathMode and gizmoColor go unused here: every path is built as Catmull-Rom
            // from the points, and in DOTween gizmoColor only colours the path drawn in the
            // editor.
            var tween = Make<Vector3, Path, PathOptions>(target, duration, t =>
            {
                var waypoint = -1;
                return share =>
                {
                    var position = t.changeValue.GetPoint(share, true);
                    target.position = position;
                    if (t.plugOptions.orientType == OrientType.ToPath)
                    {
                        var ahead = share + t.plugOptions.lookAhead;
                        var direction = ahead <= 1f
                            ? t.changeValue.GetPoint(ahead, true) - position
                            : position - t.changeValue.GetPoint(share - t.plugOptions.lookAhead, true);
                        if (direction.sqrMagnitude > 1E-8f)
                        {
                            target.rotation = Quaternion.LookRotation(direction);
                        }
                    }

                    var index = t.changeValue.GetWaypointIndexFromPerc(share, true);
                    if (index != waypoint)
                    {
                        waypoint = index;
                        t.onWaypointChange?.Invoke(index);
                    }
                };
            });
            tween.changeValue = new Path(path, resolution);
            return tween;
        }

        /// <summary>
        /// DOTween's DOKill also takes an optional complete flag that first sends tweens to their
        /// end; here they are only killed, so no onComplete fires.
        /// </summary>
        public static int DOKill(this Component target) => DOTween.ForTarget(target, x => x.Kill());

        public static int DOPause(this Component target) => DOTween.ForTarget(target, x => x.isPlaying = false);

        public static int DOPlay(this Component target) => DOTween.ForTarget(target, x => x.isPlaying = true);
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public TPlugOptions plugOptions;
        public T2 changeValue;

        private readonly Func<TweenerCore<T1, T2, TPlugOptions>, Action<float>> _startup;
        private Action<float> _apply;

        internal TweenerCore(Func<TweenerCore<T1, T2, TPlugOptions>, Action<float>> startup)
        {
            _startup = startup;
        }

        internal override void Startup() => _apply = _startup(this);

        internal override void Apply(float share) => _apply(share);
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct PathOptions
    {
        public float lookAhead;
        public OrientType orientType;
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }
}
