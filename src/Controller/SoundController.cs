/*
 * Plays background music for each game state and hands out per-event sound configs, capping how
 * many play at once. Play picks a random clip from the state's list, either as a one-shot on _SFX
 * or as music on _Source, which AutoLoop restarts with a new clip each time it ends.
 * GetSoundConfig counts each granted config in _limits and Limit releases it, so callers must pair
 * the two. Both toggles are restored from PlayerPrefs on enable.
 */
using System.Collections.Generic;
using System.Linq;
using Scripts.Enums;
using Scripts.Models;
using Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Controller
{
    public class SoundController : MonoBehaviour
    {
        private readonly Dictionary<PlayEvent, SoundState> _limits = new Dictionary<PlayEvent, SoundState>();

        private PlayEvent _current;

        [Header("General")]
        public AudioSource _Source;

        public AudioSource _SFX;

        public AudioClip[] Menu;
        public AudioClip[] InGame;
        public AudioClip[] LevelDone;
        public AudioClip[] GameOver;

        [Header("Events")]
        public SoundConfig[] Binding;

        public static SoundController Reference;
        public Toggle soundToggle;
        public Toggle musicToggle;
        public bool enableMusic = true;
        public bool enableSound = true;
        private PlayEvent _music;

        private void OnEnable()
        {
            Reference = this;

            // Missing keys read as 0, so both toggles start off.
            soundToggle.isOn = PlayerPrefs.GetInt("sound", 0) == 1;
            musicToggle.isOn = PlayerPrefs.GetInt("music", 0) == 1;
            
            Music(musicToggle.isOn);
            Sound(soundToggle.isOn);
        }

        public void Sound(bool isOn)
        {
            PlayerPrefs.SetInt("sound", isOn ? 1 : 0);
            PlayerPrefs.Save();
            
            // The value is inverted: a toggle that is on stores 1 and mutes both sources.
            enableSound = !isOn;
            _SFX.volume = enableSound ? 1 : 0;
            _Source.volume = enableSound ? 1 : 0;
        }

        public void Music(bool isOn)
        {
            PlayerPrefs.SetInt("music", isOn ? 1 : 0);
            PlayerPrefs.Save();
            
            // Inverted like Sound, so a toggle that is on pauses the music source.
            enableMusic = !isOn;
            if (!enableMusic)
            {
                _Source.Pause();
                return;
            }
            // If InGame music is already current, Play returns early and the call below resumes
            // the paused clip.
            Play(PlayEvent.InGame);
            _Source.Play();
        }

        public void Play(PlayEvent type, bool shot = false)
        {
            AudioClip[] list;
            switch (type)
            {
                case PlayEvent.Menu:
                    list = Menu;
                    break;
                case PlayEvent.GameOver:
                    list = GameOver;
                    break;
                case PlayEvent.InGame:
                    list = InGame;
                    break;
                case PlayEvent.LevelComplete:
                    list = LevelDone;
                    break;
                default: return;
            }
            
            // An empty or unassigned list plays nothing.
            if (list is {Length: > 0})
            {
                var sound = list[Random.Range(0, list.Length)];
                if (shot)
                {
                    // One-shots ignore enableMusic and the current music type.
                    _SFX.PlayOneShot(sound);
                }
                else
                {
                    if (!enableMusic)
                    {
                        return;
                    }
                    // Asking for the music type already playing keeps the current clip going.
                    if (_music == type)
                    {
                        return;
                    }
                    _music = type;
                    _Source.clip = sound;
                    _Source.Play();
                    // Removing AutoLoop first keeps it registered only once.
                    UnityEnvironment.RemoveUpdateListener(AutoLoop);
                    UnityEnvironment.AddUpdateListener(AutoLoop);
                }
            }
        }

        private void AutoLoop()
        {
            if (_Source.isPlaying)
            {
                return;
            }
            var type = _music;
            // Resetting _music to TrySuccess lets the same-type check in Play pass, so a fresh
            // random clip of the ended type starts.
            _music = PlayEvent.TrySuccess;
            Play(type);
        }

        public SoundConfig GetSoundConfig(PlayEvent playEvent)
        {
            if (!enableSound)
            {
                return null;
            }
            // An event already at its limit gets null; an event with no matching binding also gets
            // null, and nothing is counted.
            if (_limits.ContainsKey(playEvent) && _limits[playEvent].IsLimit())
            {
                return null;
            }

            var sounds = Binding
                .Where(x => x.Event.Equals(playEvent))
                .ToList();
            sounds.Shuffle();
            var sound = sounds.FirstOrDefault();

            if (sound == null)
            {
                return null;
            }

            if (_limits.ContainsKey(playEvent))
            {
                _limits[playEvent].Playing++;
            }
            else
            {
                // The first grant stores the chosen config's Limit for the event, and later
                // configs for the same event do not change it.
                _limits[playEvent] = new SoundState { Limit = sound.Limit, Playing = 1 };
            }

            return sound;
        }
        
        public void Limit(PlayEvent playEvent)
        {
            // Each non-null GetSoundConfig needs exactly one call here; an event that was never
            // granted has no entry and throws.
            _limits[playEvent].Playing--;
        }
    }
}
