/*
 * Moves an anchor transform toward a target point on every late update. While a follower transform
 * is set, it tracks that follower's depth smoothly. Once no follower remains, a single DOTween
 * tween carries the anchor straight to the point. Callers chain SetFollower and SetTarget, then
 * call Follow, and the controller reports progress through targetPointVisibleHandler and
 * onFollowComplete.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Scripts.Controller
{
    [Serializable]
    public class FollowController
    {
        [SerializeField]
        private Transform _anchor;

        [SerializeField]
        private Transform _staticAnchor;

        [HeaderAttribute("Smoothing speed for dynamic following")] 
        [SerializeField]
        private float _followSpeed = 5f;
        
        [HeaderAttribute("Moving duration, if direction is different")] 
        [SerializeField]
        private float _duration = 1.0f;
        
        [SerializeField]
        private Vector3 _offset;

        private Transform _followTransform;

        private Vector3 _targetPoint;
        private bool _follow;
        /// <summary>
        /// Local point a hundredth of a unit along the follower's z axis, used to tell whether the
        /// follower is heading toward the target.
        /// </summary>
        private static readonly Vector3 Forward = new Vector3(0, 0, 0.01f);
        
        public Action targetPointVisibleHandler;
        public Action onFollowComplete;

        internal FollowController()
        {
            // Construction alone registers Update with UnityEnvironment's late-update listeners,
            // so the per-frame work is gated only by _follow.
            UnityEnvironment.AddLateUpdateListener(Update);
        }

        private void Update()
        {
            if (!_follow)
            {
                return;
            }
       
            if (Utils.Utilities.IsVisible(_targetPoint))
            {
                // Fires on every frame the point stays visible while following, not just once.
                targetPointVisibleHandler?.Invoke();
            }
            
            if (_followTransform == null)
            {
                _follow = false;
                _anchor.DOKill();
                _anchor.DOMove(_targetPoint + _offset, _duration).onComplete = () => onFollowComplete?.Invoke();
                return;
            }
            
            Vector3 target = _targetPoint;
            
            var direction = _followTransform.transform.TransformPoint(Vector3.zero);
            var forward = _followTransform.transform.TransformPoint(Forward);

            // If the target is nearer the follower's origin than to the point just ahead of it,
            // the follower is moving away from the target or has passed it, so tracking ends and
            // the anchor aims at the full target; the next frame takes the tween branch.
            if (Vector3.Distance(target, direction) < Vector3.Distance(target, forward))
            {
                _followTransform = null;
                onFollowComplete?.Invoke();
            }
            else
            {
                // Keeps the target's x and y but adopts the follower's depth.
                target.z = direction.z;
            }
            
            // Lerp covers a fraction of the remaining gap: speed 5 with a 0.02 s frame moves 10%
            // per frame, and the fraction is clamped to 1 on long frames.
            _anchor.position = Vector3.Lerp(_anchor.position, target + _offset, _followSpeed * Time.deltaTime);
        }

        public void Follow(bool state = true)
        {
            _follow = state;
        }

        public void Force()
        {
            // Snaps without a tween and leaves _follow unchanged.
            _anchor.transform.position = _targetPoint + _offset;
            onFollowComplete?.Invoke();
        }
        
        public FollowController SetTarget(Vector3 target = default, bool startFollow = false)
        {
            _targetPoint = target;
            _follow = startFollow;
            // The static anchor gets the raw point, without _offset.
            _staticAnchor.transform.position = _targetPoint;
            return this;
        }

        /// <summary>
        /// Each setter overwrites _follow, so in a chain only the last call's flag counts.
        /// </summary>
        public FollowController SetFollower(Transform target = null, bool startFollow = false)
        {
            _followTransform = target;
            _follow = startFollow;
            return this;
        }

        public void Clear()
        {
            _follow = false;
            _anchor.DOKill();
            _followTransform = null;
            // The callbacks are kept; only motion state is reset.
            _targetPoint = Vector3.zero;
        }
    }
}
