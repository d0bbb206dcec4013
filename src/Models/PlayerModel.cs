/*
 * Holds player progress. The level persists in PlayerPrefs under "level", while score and best
 * score live only in memory.
 */
using System;
using Scripts.Utils;
using UnityEngine;

namespace Scripts.Models {
    public class PlayerModel : EventDispatcher {
        public int Score;
        public int BestScore;
        public int Level;
        
        internal PlayerModel(){}
        
        public void Load() {
            // On the first Load the flag is missing and reads as 1, so any stored level is cleared
            // once and later loads keep it. A missing "level" reads as 0.
            if (PlayerPrefs.GetInt("obsolete", 1) == 1) {
                PlayerPrefs.DeleteKey("level");
                PlayerPrefs.SetInt("obsolete", 0);
            }

            Level = PlayerPrefs.GetInt("level");
        }

        public void SaveLevel(int level) {
            Level = level;
            
            PlayerPrefs.SetInt("level", level);
            PlayerPrefs.Save();
        }

        public void AddScore(int scoreAmount) {
            Score += scoreAmount;
        
            // BestScore only grows.
            BestScore = Math.Max(Score, BestScore);
        }
    }
}
