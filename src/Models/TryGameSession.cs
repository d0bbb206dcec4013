/*
 * Tracks one play session's score, level and progress. Each setter dispatches an event named after
 * its property with the new value, and only when the value changes. Goals registers a per-level
 * goal count. AddScore advances that level's counter and sets Progress to the completed fraction,
 * so Goals must run for a level before AddScore or the dictionary lookup throws.
 */
using System.Collections.Generic;

namespace Scripts.Models {
    public class TryGameSession : EventDispatcher {
        private int _score;
        private int _level;
        private float _progress;
        public int CurrentGoal;

        public int Score {
            get => _score;
            set {
                if (_score == value) return;
                _score = value;
                Dispatch("Score", _score);
            }
        }

        public int Level {
            get => _level;
            set {
                if (_level == value) return;
                _level = value;
                Dispatch("Level", _level);
            }
        }

        public float Progress {
            get => _progress;
            set {
                if (_progress == value) return;
                _progress = value;
                Dispatch("Progress", _progress);
            }
        }

        private Dictionary<int, LevelScore> _register = new Dictionary<int, LevelScore>();
        public TryGameSession(int level) {
            // This assigns the field directly, so no "Level" event fires at construction.
            _level = level;
        }

        public void Goals(int levelIndex, int amount) {
            // A later call for the same level keeps the first amount.
            if (!_register.ContainsKey(levelIndex)) {
                _register.Add(levelIndex, new LevelScore(amount));
            }
        }
        
        public void StartGoal(int levelIndex, int goalStep) {
            Level = levelIndex;
            CurrentGoal = goalStep;

            // Progress resets only at step 0, but "UpdateGoal" is dispatched on every call, with
            // no data.
            if (goalStep == 0) {
                Progress = 0;
            }
            
            Dispatch("UpdateGoal");
        }

        public void CompleteGoal(int levelIndex, int goalStep, int leftAmount) {
            
        }

        public void AddScore(int levelIndex, float score, bool rewardIsNear) {
            Progress = _register[levelIndex].Up();
        }
    }

    class LevelScore {
        private int _amount;

        private int _current;

        public LevelScore(int amount) {
            _current = 0;
            _amount = amount;
        }
        
        public float Up() {
            // The counter caps at amount: amount 4 yields 0.25, 0.5, 0.75, 1, then stays at 1.
            if (++_current > _amount) _current = _amount;

            return _current / (float) _amount;
        }
    }
}
