/*
 * Shows level progress as a horizontally scaled image, together with the current and next level
 * numbers. ProgressHandler resets the colours and tweens the bar to the reported fraction.
 * CurrentLevelHandler writes one-based level labels from a zero-based level.
 */
using DG.Tweening;
using Scripts.Configs;
using Scripts.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Components
{
    /// <summary>
    /// Управление прогресс баром
    /// </summary>
    public class PlayProgressView : MonoBehaviour
    {


        public RawImage progressLine;
        public RawImage backgroundImage;
        public RawImage startImage;
        public RawImage finishImage;

        public Color completeColor, backgroundColor,unCompleteColor;
        public TextMeshProUGUI _currentLevelTexfField;
        public TextMeshProUGUI _nextLevelTexfField;

        
        void OnEnable()
        {
            backgroundImage.color = backgroundColor;
        }
        
        public void CurrentLevelHandler(int level)
        {
            // The level is zero-based: level 0 shows 1 as current and 2 as next.
            level++;

            if (_currentLevelTexfField != null)
            {
                _currentLevelTexfField.text = level.ToString();
            }

            level++;
            
            if (_nextLevelTexfField != null)
            {
                _nextLevelTexfField.text = level.ToString();
            }
            
        }
        
        public void ProgressHandler(float progress)
        {
            finishImage.color = unCompleteColor;

            startImage.color = completeColor;

            progressLine.color = completeColor;
            // Killing running tweens first keeps an older tween from finishing later and
            // overriding the newer scale when updates arrive quickly.
            progressLine.transform.DOKill();
            // The finish marker turns complete only after the half-second tween ends and only at 1
            // or more; a value such as 0.6 leaves it in the uncomplete colour set above.
            progressLine.transform.DOScaleX(progress, 0.5f).onComplete = () =>
            {
                if ( progress >= 1f)
                {
                    finishImage.color = completeColor;
                }
            };
        }

        public void StepProgressHandler(float[] progress)
        {
        }
        
    }
}
