/*
 * Regroups the real levels' goals into fixed-size pseudo levels of PseudoStep goals each and draws
 * progress through the current pseudo level. Construct must run first: it records each level's
 * goal car counts and numbers every goal in order as PseudoLevelData entries. StartGoal maps a
 * real level and goal to a sequential goal index and splits it into a pseudo level and a step, and
 * BuildPseudoProgressBar then redraws the dividers, bar and labels and requests ads. UpdateCars
 * advances the bar inside the current step as cars are cleared. The pseudo level and the restore
 * point are static and shared across instances.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Scripts.Behaviours;
using Scripts.Configs;
using Scripts.Events;
using Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Components
{
    /// <summary>
    /// Управление прогресс баром
    /// </summary>
    public class PseudoProgressView : MonoBehaviour
    {


        public RawImage progressLine;
        public RawImage backgroundImage;
        public RawImage startImage;
        public RawImage finishImage;

        public Color completeColor, backgroundColor,unCompleteColor;
        /// <summary>
        /// Goals per pseudo level; it must be positive because it is used as a divisor and a
        /// modulus throughout.
        /// </summary>
        public int PseudoStep;

        public GameObject DeliverContainer;

        public GameObject deliver;
        
        /// <summary>
        /// Divider animations between steps, built on the first bar build; divider k sits at the
        /// end of step k.
        /// </summary>
        private List<DOTweenAnimation> dividers =new List<DOTweenAnimation>();

        public TextMeshProUGUI _currentLevelTexfField;
        public TextMeshProUGUI _nextLevelTexfField;
        
        public static int skip { get; set; }
        
        /// <summary>
        /// Static, so it is shared by all instances and kept across their lifetimes, and
        /// BuildPseudoProgressBar compares against it to detect a finished pseudo level.
        /// </summary>
        public static int PseudoLevel = 0;

        
        /// <summary>
        /// Car count of the current goal, set by a matching StartGoal and used by UpdateCars.
        /// </summary>
        private int cars = 0;
        /// <summary>
        /// Step within the current pseudo level, set by BuildPseudoProgressBar.
        /// </summary>
        private int pseudoStep = 0;

        /// <summary>
        /// Real level and goal at which the current pseudo level began, recorded when a build lands
        /// on step 0.
        /// </summary>
        public static (int level,int goal) RestoreRealLevel;
        
        /// <summary>
        /// Maps each real level index to the car counts of its goals; filled by Construct.
        /// </summary>
        private Dictionary<int ,List<int>> _register = new Dictionary<int, List<int>>();
        
        /// <summary>
        /// Set by Construct to the number of levels minus one, and StartGoal wraps levels by this
        /// value.
        /// </summary>
        private int _maxLevel = 0;

        private List<PseudoLevelData> pseudo = new List<PseudoLevelData>();
        
        private void OnEnable()
        {
            backgroundImage.color = backgroundColor;
        }
        
        public void CurrentLevelHandler(int level)
        {
            int levelIndex =level % _register.Count;
            PseudoLevelData j = this.pseudo.Where(x => x.Level == levelIndex).First();
      
            if (_currentLevelTexfField != null)
            {
                // The labels come from the static pseudo level, not from the level argument.
                _currentLevelTexfField.text =(PseudoLevel+1).ToString();
            }

            if (_nextLevelTexfField != null)
            {
                _nextLevelTexfField.text = (PseudoLevel+2).ToString();
            }
            
        }
        
        /// <summary>
        /// Only logs the value; the bar is driven by StartGoal and UpdateCars instead.
        /// </summary>
        public void ProgressHandler(float progress)
        {
            Debug.LogError(progress);
            
        }

        public void UpdateCars(int left)
        {
            // With PseudoStep 4, cars 5 and left 2, step is 1/4/5*3 = 0.15, so at pseudoStep 1 the
            // bar moves to 0.25 + 0.15 = 0.4.
            float step = 1f / PseudoStep / cars * (cars - left);

            float progress =  (float) pseudoStep / PseudoStep + step;

            progressLine.transform.DOScaleX(progress, 0.5f).onComplete = () =>
            {
                // When the goal's last car clears, the divider closing the current step plays its
                // animation; no divider exists after the final step, so nothing plays there.
                if (left == 0 && dividers.Count >pseudoStep  )
                {
                    dividers[pseudoStep].DORestart();
                }

                if (progress >= 1f)
                {
                    finishImage.color = completeColor;
                }
            };
        }
        public void StartGoal(int level, int step)
        {
            finishImage.color = unCompleteColor;

            startImage.color = completeColor;

            progressLine.color = completeColor;
            progressLine.transform.DOKill();

            // Example: with 5 levels _maxLevel is 4, so level 6 maps to index 2.
            int levelIndex = level % _maxLevel;

            int goalIndex = 0;
            
            // Finds the list position of the entry for this level and goal; when nothing matches,
            // goalIndex stays 0 and cars keeps its previous value.
            for (int i = 0; i < pseudo.Count; i++)
            {
                PseudoLevelData j = this.pseudo[i];
                
                
                if (j.Level == levelIndex && j.goal == step)
                {
                    if (j.goal >= step || j.Level > levelIndex)
                    {
                        goalIndex = i;
                        cars = j.cars;
                        break;
                    }
                    
                }
                
            }
            
            // Each loop through the levels shifts the index by the goals of the levels it plays.
            goalIndex += level / _maxLevel * pseudo.Count(x => x.Level < _maxLevel);
          
            // Example: with PseudoStep 3 and goalIndex 7, this builds pseudo level 2 at step 1.
            BuildPseudoProgressBar(goalIndex / PseudoStep,   goalIndex % PseudoStep ,level,step);
            
        }

        private void BuildPseudoProgressBar(int pseudoLevel,int pseudoStep,int realLevel,int realStep)
        {
            // The previous value is kept to tell whether this build moved into a higher pseudo
            // level.
            int oldPseudo = PseudoLevel;
            PseudoLevel = pseudoLevel;
            
             IronSourceProvider.Reference?.TryLoadIntestitional();

            // A rise in the pseudo level means a pseudo level was finished, which triggers an
            // interstitial ad; an ad is preloaded on every call.
            if (PseudoLevel > oldPseudo)
            {
                IronSourceProvider.Reference?.ShowInterstitial("Level_Complete");
            }
            

            // Only a build at step 0 records the restore point, so it points at the first goal of
            // the current pseudo level.
            if (pseudoStep == 0)
            {
                RestoreRealLevel = (level : realLevel, goal: realStep);
            }

            // Dividers are built on the first call only and reused afterwards, so PseudoStep and
            // the container width are read once.
            if (dividers.Count == 0)
            {
                // Clears leftover children and hides the template, which is then cloned PseudoStep
                // minus one times.
                Utilities.DestroyChildren(DeliverContainer.transform);
                deliver.gameObject.SetActive(false);
                // Example: a 600-pixel container with PseudoStep 4 gives len 150, with dividers at
                // x 150, 300 and 450.
                float len = ((RectTransform)DeliverContainer.transform).rect.width / PseudoStep;

                for (int i = 0; i < PseudoStep-1; i++)
                {
                    var deliver = GameObject.Instantiate(this.deliver, DeliverContainer.transform);
                    deliver.SetActive(true);
                    deliver.transform.localPosition = new Vector3(len * (i + 1), 0, 0);
                    dividers.Add( deliver.GetComponent<DOTweenAnimation>());
                }
            }

            // Stored so that UpdateCars can add in-step progress on top of the start of this step.
            this.pseudoStep = pseudoStep;
            // At step 0 the bar returns to empty.
            float progress = (float) pseudoStep / PseudoStep;
            
            
            progressLine.transform.DOScaleX(progress, 0.5f).onComplete = () =>
            {
                if (progress >= 1f)
                {
                    finishImage.color = completeColor;
                }
            };

            if (_currentLevelTexfField != null)
            {
                // The labels are one-based: pseudo level 0 shows 1 as current and 2 as next.
                _currentLevelTexfField.text = (pseudoLevel+1).ToString();
            }

            if (_nextLevelTexfField != null)
            {
                _nextLevelTexfField.text = (pseudoLevel+2).ToString();
            }
        }
        
        /// <summary>
        /// Must be called before StartGoal or CurrentLevelHandler, because both divide by counts
        /// that it sets. A second call throws, since the register keys are added again.
        /// </summary>
        public void Construct(LevelConfig[] levelProviderLevels)
        {

            for (int i = 0; i < levelProviderLevels.Length; i++)
            {
                LevelConfig levelConfig = levelProviderLevels[i];
                List<int> value= new List<int>();

                for (int j = 0; j < levelConfig.Goals.Length; j++)
                {
                    value.Add(levelConfig.Goals[j].Cars.Length);
                }
                _register.Add(i,value);
            }
            
            _maxLevel = _register.Count-1;
            pseudo  = new List<PseudoLevelData>();

            // Running pseudo position: goalIndex counts goals within a pseudo level and rolls over
            // into levelIndex every PseudoStep goals. With PseudoStep 3 and two levels of 2 goals
            // each, the entries get (0,0), (0,1), (0,2) and (1,0).
            int levelIndex = 0;
            int goalIndex = 0;
            
            for (int i = 0; i < _register.Count; i++)
            {
                
                List<int> value = _register[i];
                
                for (int j = 0; j < value.Count; j++)
                {
                    PseudoLevelData r = new PseudoLevelData
                    {
                        Level = i,
                        PseudoLevel = levelIndex,
                        PseudoGoal = goalIndex,
                        goal = j,
                        cars = value[j]
                    };
                    
                    // Goals without cars are kept but logged, because UpdateCars divides by the
                    // car count.
                    if (r.cars == 0)
                    {
                        Debug.LogError($"Zero in {i} g{j}");
                    }
                    
                    pseudo.Add(r);
                    goalIndex++;
                    if (goalIndex % PseudoStep == 0)
                    {
                        goalIndex = 0;
                        levelIndex++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One goal of a real level, with its car count and its place in the pseudo grouping; Construct
    /// stores these entries in level-then-goal order.
    /// </summary>
    class PseudoLevelData
    {
        public int Level;

        public int PseudoLevel;
        
        public int PseudoGoal;
        
        public int goal;

        public int cars;
    }
}
