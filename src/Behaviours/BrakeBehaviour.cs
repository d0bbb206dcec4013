/*
 * Shows skid effects while braking. Each particle system plays, and each trail renderer is shown,
 * only when a short downward raycast from its own position hits something; otherwise it is stopped
 * and hidden. Brake stores the state and forces one more Update pass. Because of that, turning
 * braking off still runs both loops once to stop everything before Update goes idle again.
 */
using System.Collections;
using UnityEngine;

namespace Scripts.Behaviours {
    public class BrakeBehaviour : MonoBehaviour {
        public ParticleSystem[] ParticleSystems;
        public TrailRenderer[] TrailRenderers;
        
        private bool _brake;
        private bool _draw;
        private float _distToGround;

        private bool force;
        
        private void OnEnable() {
            var bc = GetComponent<BoxCollider>();
            // This is the collider's bottom relative to the object origin. For example, center.y 1
            // and size.y 1 give 0.5, and IsGrounded then casts a ray 0.6 long.
            _distToGround = bc.center.y - bc.size.y * 0.5f;
        }
        
        public void Brake(bool state) {
            _brake = state;
            // Without this flag, a Brake(false) call would return early in Update and leave
            // running effects on.
            force = true;
        }

        private void Update() {
            if (!_brake && !force) {
                return;
            }

            force = false;

            foreach (ParticleSystem fx in ParticleSystems) {
                if (_brake && IsGrounded(fx.transform)) {
                    fx.Play();
                } else {
                    fx.Stop();
                }
            }

            foreach (TrailRenderer render in TrailRenderers) {
                if (_brake && IsGrounded(render.transform)) {
                    render.gameObject.SetActive(true);
                    // The object is activated now, but emission is turned on only after two frames
                    // have passed.
                    StartCoroutine(DelayedEmitting(render, true));
                } else {
                    render.emitting = false;
                    render.gameObject.SetActive(false);
                }
            }
        }

        private IEnumerator DelayedEmitting(TrailRenderer render, bool state) {
            yield return null;
            yield return null;
            render.emitting = state;
        }
        /// <summary>
        /// The ray starts at the effect's own transform, so each effect checks the ground under
        /// itself.
        /// </summary>
        private bool IsGrounded(Transform transform) => Physics.Raycast(transform.position, -Vector3.up, _distToGround + 0.1f);
    }
}
