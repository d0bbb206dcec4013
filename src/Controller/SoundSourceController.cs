/*
 * Plays event sounds on one object through an AudioSource it adds on first use, set up as 3D with
 * no Doppler effect. Each new event asks SoundController.Reference for a config, which takes a
 * slot from that event's limit. SilentExit and PlayCheck give the slot back when the sound is
 * replaced or ends.
 */
using Scripts.Behaviours;
using Scripts.Enums;
using Scripts.Models;
using UnityEngine;

namespace Scripts.Controller
{
    public class SoundSourceController
    {
        private GameObject _root;

        private SoundConfig _config;
        private float _waitPitch = 0f;
        private AudioSource _source;

        public SoundSourceController(GameObject gameObject)
        {
            _root = gameObject;
        }

        public void Play(PlayEvent playEvent)
        {
            if (!SoundController.Reference.enableSound)
            {
                return;
            }
            // Repeating the playing event takes no new slot. A config whose Pitch is not 1 shifts
            // the pitch by 1 − Pitch on each repeat and replays, so Pitch 0.9 gives 1.1, then 1.2,
            // and so on; with Pitch 1, the sound keeps running untouched.
            if (_config != null && playEvent.Equals(_config.Event))
            {
                if (_config.Pitch != 1f)
                {
                    Source.pitch += 1f - _config.Pitch;
                    Source.clip = _config.Source;
                    Source.Play();
                }
                return;
            }
            
            var config = SoundController.Reference.GetSoundConfig(playEvent);

            if (config != null)
            {
                // The event played before ends here and releases its slot.
                SilentExit();
                _config = config;
                Source.Stop();
                Source.loop = _config.Loop;
                Source.clip = _config.Source;
                Source.Play();
                // Pitch is reset after Play on every new event, so the repeat ladder starts from
                // 1.
                Source.pitch = 1f;
                if (_config.Pitch != 1f)
                {
                    // A pitched config keeps its slot until the timeout passes, even after the
                    // clip stops, so repeats within that window still count as the same event.
                    _waitPitch = Time.time + _config.timeout;
                }

                UnityEnvironment.RemoveUpdateListener(PlayCheck);
                UnityEnvironment.AddUpdateListener(PlayCheck);
            }
            else
            {
                // When no config is granted, the current sound stops and its slot is released.
                SilentExit();
            }
        }

        private void PlayCheck()
        {
            if (Source.isPlaying)
                return;

            if (_waitPitch > 0f && Time.time < _waitPitch)
                return;
            
            UnityEnvironment.RemoveUpdateListener(PlayCheck);
            
            if (_config != null)
            {
                SoundController.Reference.Limit(_config.Event);
            }
            // Clearing the config makes the next Play of that event ask for a new slot.
            _config = null;
        }

        private void SilentExit()
        {
            // _config is only set once the source exists, so without a source there is no slot to
            // release.
            if (_source == null)
                return;
            UnityEnvironment.RemoveUpdateListener(PlayCheck);
            
            if (_config != null)
            {
                SoundController.Reference.Limit(_config.Event);
            }
            _config = null;
            Source.Stop();
        }

        private AudioSource Source
        {
            get
            {
                if (_source == null)
                {
                    _source = _root.AddComponent<AudioSource>();
                    _source.spatialBlend = 1.5f;
                    _source.dopplerLevel = 0f;
                    _source.minDistance = 2f;
                    _source.maxDistance = 50f;
                }

                return _source;
            }
        }

        /// <summary>
        /// Drops any pending pitch wait and releases the slot at once.
        /// </summary>
        public void Disable()
        {
            _waitPitch = 0f;
            SilentExit();
        }
    }
}
