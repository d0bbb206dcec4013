/*
 * Drives a UI element's animation hooks from its Unity lifecycle and places it in screen space
 * over a world point. Enabling, disabling, Init, Show and the delayed hide each fire one
 * UnityEvent from the serialized Animations container, so subclasses call Show when they have new
 * content to present. The position is either set once through ChangePosition or refreshed every
 * LateUpdate from a followed GameObject. ChangePosition and UnFollow both clear the followed
 * object, so the last of these calls decides where the element stays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Scripts.Configs;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Scripts.Components
{
    
    /// <summary>
    /// Представление модальных окон или кнопок 
    /// </summary>
    public class BaseComponent : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned, since each lifecycle and animation method invokes its events directly.
        /// </summary>
        public ActivateAnimation Animations;
        
        /// <summary>
        /// Handle of the pending delayed hide, kept so that a new HideAfter call restarts the timer
        /// instead of queuing a second hide.
        /// </summary>
        private Coroutine hideRoutine;
        

        private void OnEnable()
        {
            Animations.EnableAnimation.Invoke();
        }
        protected void Show()
        {
            Animations.ShowAnimation.Invoke();
        }
        

        private void OnDisable()
        {
            Animations.DisableAnimation.Invoke();
        }
        
        /// <summary>
        /// Инициализация презентера.
        /// </summary>
        public void Init()
        {
            Animations.IdleAnimation.Invoke();
        }
        
        /// <summary>
        /// Переводит презентер в режим скрытия по таймут
        /// </summary>
        public void HideAfter(float time)
        {
            if (hideRoutine != null)
            {
                StopCoroutine(hideRoutine);
            }

            hideRoutine = StartCoroutine(HideCoroutine(time));
        }
        
        /// <summary>
        /// Waits the given seconds of scaled game time, then fires the hide animation once.
        /// </summary>
        private IEnumerator HideCoroutine(float time)
        {
            yield return new WaitForSeconds(time);
            Animations.HideAnimation.Invoke();
        }

        public void ChangePosition(float x, float y, float z)
        {
            
            // Clearing the followed object stops LateUpdate from overwriting this fixed position
            // on the next frame.
            _follower = null;
            SetWorldPosition(new Vector2(x, y));
        }
        
        private void SetWorldPosition(Vector2 position)
        {
            // Camera.current is null outside rendering callbacks, so the main camera is used;
            // viewport coordinates are scaled to screen pixels.
            var point = Camera.main.WorldToViewportPoint(position);
            // For a world point that lands at viewport (0.5, 0.25) on a 1920x1080 screen, the
            // element moves to pixel (960, 270), and the viewport depth is dropped.
            transform.position = new Vector3(point.x * Screen.width, point.y * Screen.height);
        }

        private GameObject _follower = null;

        /// <summary>
        /// Runs after all Update calls, so the element tracks the followed object's final position
        /// for the frame.
        /// </summary>
        private void LateUpdate()
        {
            if (_follower != null)
            {
                try
                {
                    Vector2 position = new Vector2(_follower.gameObject.transform.position.x,_follower.gameObject.transform.position.y);
                    SetWorldPosition(position);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    // The exception is written out and then rethrown, so it still propagates to
                    // Unity.
                    throw;
                }
            }
        }

        /// <summary>
        /// Only the target's x and y are used, and following continues until UnFollow or
        /// ChangePosition is called.
        /// </summary>
        public void FollowTransform(GameObject follower)
        {
            _follower = null;
            _follower = follower;
        }

        public void UnFollow()
        {
            _follower = null;
        }
    }
}
