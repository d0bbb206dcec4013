using System;
using Scripts.Behaviours;
using UnityEngine;

namespace Scripts.Configs
{
    /// <summary>
    /// Базивая конфигурация игрового опыта
    /// </summary>
    [Serializable]
    public class GameDesignConfig
    {
        
        /// <summary>
        /// Количество очков за успешный проезд
        /// </summary>
        public int CarScore;
        
        /// <summary>
        /// Растояние, учитываемое как близкое
        /// </summary>
        public float NearDistance;
        /// <summary>
        /// Множитель скорости при проезде близко
        /// </summary>
        public float NearMultiplier;

        /// <summary>
        /// Единица ускорения углубления в инфинити
        /// </summary>
        public float InfinityLevelSpeedUp;
        /// <summary>
        /// Множитель комбо
        /// </summary>
        public float[] ComboMultiplier;
        
        /// <summary>
        /// Максимальная скорость в инфинити
        /// </summary>
        public float MaxSpeed;


        /// <summary>
        /// Время действия комбо
        /// </summary>
        public float ComboTimeout;

        public float GetDepthSpeed(float baseSpeed, int depth)
        {
            // Speed grows linearly with depth and is capped. Example: base 10, speed-up 0.1, depth
            // 3 give 13, unless MaxSpeed is lower.
            return Math.Min(baseSpeed + baseSpeed*InfinityLevelSpeedUp*depth, MaxSpeed);
        }

        public float GetComboMultiplier(int amount)
        {
            // Amount is 1-based; anything past the table uses the last entry. An amount of 0 or
            // below, or an empty table, throws.
            return ComboMultiplier[amount > ComboMultiplier.Length ? ComboMultiplier.Length - 1 : amount - 1];
        }



    }
    
}
