/*
 * Runs an endless chain of levels with up to three LevelProcessor instances: previous, current and
 * next. They are rotated each time a level's goals run out. Build tears everything down,
 * constructs the current level, then prebuilds the next one and joins their roads. Crash and
 * reward events from the active processor drive game over and scoring. When a goal step completes,
 * the camera controller heads for the next entry point, and its visibility and arrival callbacks
 * restart the game loop and re-enable input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Behaviours;
using Scripts.Components;
using Scripts.Configs;
using Scripts.Enums;
using Scripts.Events;
using Scripts.Managers;
using Scripts.Models;
using Scripts.Utils;
using UnityEngine;

namespace Scripts.Controller
{
    public class GamePlayProcessor : EventDispatcher
    {
        /// <summary>
        /// These dependencies have private getters and must be injected before Build(int), which
        /// dereferences Levels and CameraController.
        /// </summary>
        public FollowController CameraController { private get; set; }
        public LevelConfig[] Levels { private get; set; }
        public AssetManager AssetManager { private get; set; }
        
        public Transform Container { private get; set; }
        
        public Action OnReadyToPlay;

        /// <summary>
        /// The same dictionary instance is assigned to every LevelProcessor's ApiProvider.
        /// </summary>
        private readonly Dictionary<Type, IEventDispatcher> _providers = new Dictionary<Type, IEventDispatcher>();

        /// <summary>
        /// _isPlay comes from autoRun or Play, and _playable is cleared only by GameOver and
        /// restored by Build(int). Both must hold for taps and game-loop restarts to reach the
        /// processor.
        /// </summary>
        private bool _isPlay;

        private bool _playable;

        private int _currentLevel;
        private LevelProcessor _previousProcessor;
        private LevelProcessor _currentProcessor;
        private LevelProcessor _nextProcessor;

        private GameDesignConfig _config;

        private int _maxLevel = 1;

        public int CurrentLevel
        {
            get => _currentLevel;
            private set
            {
                // Assigning the same value dispatches nothing, so building at the current index,
                // such as 0 on a first build, raises no LEVEL_STARTED.
                if (_currentLevel == value)
                {
                    return;
                }
                
                _currentLevel = value;
                Dispatch("LEVEL_STARTED");
            }
        }
        
        private bool CanToPlay => _isPlay && _playable;

        public TryGameSession GameSession { get; set; }

        public void Build(int levelIndex, bool autoRun = true)
        {
            _playable = true;
            
            _previousProcessor?.PrepareToDestroy(true);
            _currentProcessor?.PrepareToDestroy(true);
            _nextProcessor?.PrepareToDestroy(true);

            _previousProcessor = null;
            _currentProcessor = null;
            _nextProcessor = null;
            
            CurrentLevel = levelIndex;
            // GetLevel and Depth both divide by this value.
            _maxLevel = Levels.Length - 1;
            
            _isPlay = autoRun;

            // Reassigned on every build, replacing any earlier subscriber.
            CameraController.onFollowComplete = FollowHandler;
            CameraController.targetPointVisibleHandler = TargetPointVisibleHandler;
            
            Build(GetLevel(CurrentLevel));
        }

        /// <summary>
        /// Configs cycle modulo _maxLevel: with five configs _maxLevel is 4, so level 6 uses config
        /// 6 % 4 = 2, and Depth gives 6 / 4 = 1.
        /// </summary>
        private LevelConfig GetLevel(int index) => Levels[index % _maxLevel];
        
        public void Play()
        {
            // A second call returns before touching the game loop.
            if (_isPlay)
            {
                return;
            }
            _isPlay = true;
            _currentProcessor?.GameLoop();
            DispatchPlayerActivityEvent();
        }
        
        public void Build(LevelConfig level = null)
        {
            AssetManager.Load(false);

            Container.DestroyChildren();

            BuildNow(level);
            
            // Outside play mode only the current level is built, with no successor.
            if (Application.isPlaying)
            {
                BuildNext();
            }
        }

        private void BuildNow(LevelConfig config)
        {
            // Only this first processor gets PresetTraffic and the camera snap through
            // OnReadyModules; processors made in BuildNext get neither.
            _currentProcessor = new LevelProcessor(AssetManager, CurrentLevel)
            {
                ApiProvider = _providers,
                PresetTraffic = true,
                CompleteHandler = CompleteHandler,
                OnReadyModules = ForceGotoCameraToFirstPoint,
                GameDesign = _config,
                GameSession = GameSession,
                Depth = Depth(CurrentLevel)
            };
            
            LazyAttach(_currentProcessor, true);
            
            _currentProcessor.Build(config, Container);
            _currentProcessor.MakeIn();
            _currentProcessor.Generate(BuildType.Entry);
        }

        private void OnCrashHandler(EngineEvent engineEvent)
        {
            GameOver();
        }
        
        private void OnRewardHandler(EngineEvent engineEvent)
        {
            if (engineEvent.Params is CarRewardData reward)
            {
                // For example, CarScore 10, NearMultiplier 2 and a combo multiplier of 1.5 give 10
                // × 2 × 1.5 = 30; a combo of 0 skips the combo multiplier.
                var score = 1f * _config.CarScore;
                
                if (reward.IsNear)
                {
                    score *= _config.NearMultiplier;
                }

                if (reward.Combo > 0)
                {
                    score *= _config.GetComboMultiplier(reward.Combo);
                }
                
                GameSession.Dispatch("DriveSuccessEvent", new DriveSuccessEvent()
                {
                    Score = score,
                    Near = reward.IsNear,
                    Combo = reward.Combo,
                    Model = reward.Model
                    
                });
                
                GameSession.AddScore(CurrentLevel, score, reward.IsNear);
            }
        }
        
        private void ForceGotoCameraToFirstPoint()
        {
            // SetTarget's default leaves _follow false, so this only snaps the camera and fires
            // onFollowComplete, which is FollowHandler once Build(int) has set it.
            CameraController.SetTarget(_currentProcessor.GetCurrentEntryPosition()).Force();
        }

        private int Depth(int levelIndex) => levelIndex / _maxLevel;
        
        private void BuildNext()
        {
            // After GameOver no further level is prepared.
            if (!_playable)
            {
                return;
            }
            
            var nextConfig = GetLevel(CurrentLevel + 1);

            // On the first call after a build there is no next processor yet. Later calls promote
            // it: the current processor loses its listeners and becomes previous, the next becomes
            // current and gains them, and the old exit is tied to the new entry.
            if (_nextProcessor != null)
            {
                LazyAttach(_currentProcessor, false);

                _currentProcessor.PrepareToDestroy(true);
                _previousProcessor = _currentProcessor;

                _currentProcessor = _nextProcessor;
                LazyAttach(_currentProcessor, true);
                
                _previousProcessor.CrossOut = _currentProcessor.CrossIn;
                _previousProcessor.MergeSpeedLimit(_currentProcessor);
            }

            // The match indexes relate the current road map to the next config's; the new level is
            // built at the matching anchor of the current one so that their roads join.
            var matchIndexes = _currentProcessor.Config.GetRoadMapHash().GetMatchIndexes(nextConfig.GetRoadMapHash());

            _nextProcessor = new LevelProcessor(AssetManager, CurrentLevel + 1)
            {
                ApiProvider = _providers,
                CompleteHandler = CompleteHandler,
                GameDesign = _config,
                GameSession = GameSession,
                Depth = Depth(CurrentLevel + 1)
            };
            
            _nextProcessor.Build(nextConfig, Container, _currentProcessor.GetAnchor(matchIndexes));
            
            _currentProcessor.MergeInOutRoad(_nextProcessor, matchIndexes);
            
            _currentProcessor.Generate(BuildType.TrafficPath | BuildType.EntryPath);
            _nextProcessor.Generate(BuildType.Entry);
            
            // For the first level, traffic starts at once with the game loop. Otherwise the
            // current level's traffic gets a condition over the previous level's cars that were
            // off the highway, which holds once all of them report OnHighWay.
            if (_previousProcessor == null)
            {
                _currentProcessor.GameLoop(true);
                _currentProcessor.Generate(BuildType.Traffic);
            }
            else
            {
                var traffic = _previousProcessor.Traffic.Where(x => !x.OnHighWay).ToList();
                _currentProcessor.Generate(BuildType.Traffic, () => traffic.All(x => x.OnHighWay));
            }
        }

        private void CompleteHandler(LevelProcessor processor, Transform followTransform = null)
        {
            // Ignored after GameOver or while the processor's current step is unfinished.
            if (_playable && processor.CurrentStepIsComplete)
            {
                PseudoProgressView.skip = 0;
                
                // Input stays off until the camera arrives and FollowHandler sets Playable again.
                processor.Playable = false;
                processor.GoalUp();

                if (processor.UnavailableGoals)
                {
                    GameCore.GlobalGoal = 0;
                    // The prefix increment runs the CurrentLevel setter first, so LEVEL_STARTED is
                    // dispatched before LEVEL_COMPLETED, which carries the new level number.
                    Dispatch("LEVEL_COMPLETED", ++CurrentLevel);
                    BuildNext();
                }

                // Follow comes last because both setters reset the follow flag to false; after
                // BuildNext the current processor is the new level, so the camera heads for its
                // entry.
                CameraController.SetFollower(followTransform).SetTarget(_currentProcessor.GetCurrentEntryPosition()).Follow();
            }
        }
        
        private void TargetPointVisibleHandler()
        {
            // Called from the camera's late update on each frame the target is visible while
            // following, so the game-loop call can repeat across frames.
            DispatchPlayerActivityEvent();
            
            if (CanToPlay)
            {
                _currentProcessor.GameLoop();
            }
        }
        
        private void FollowHandler()
        {
            // A one-shot callback, cleared after firing so that later camera arrivals don't repeat
            // it.
            OnReadyToPlay?.Invoke();
            OnReadyToPlay = null;
            DispatchPlayerActivityEvent();
            _currentProcessor.Playable = true;
        }

        public void Tap()
        {
            if (CanToPlay)
            {
                _currentProcessor?.Tap();
            }
            DispatchPlayerActivityEvent();
        }

        private void DispatchPlayerActivityEvent()
        {
            Dispatch("USER_ACTIVITY");
        }
        
        private void GameOver()
        {
            _playable = false;
            CameraController.Clear();
            // Unlike Build, this passes false and keeps the references. With _playable false,
            // BuildNext and CompleteHandler do nothing.
            _previousProcessor?.PrepareToDestroy(false);
            _currentProcessor?.PrepareToDestroy(false);
            _nextProcessor?.PrepareToDestroy(false);
            Dispatch("GameOver");
        }

        public void Config(GameDesignConfig config)
        {
            // OnRewardHandler reads this, and each processor gets it as GameDesign when created,
            // so it should be set before Build.
            _config = config;
        }

        private void LazyAttach(EventDispatcher dispatcher, bool attach)
        {
            // BuildNext detaches the outgoing current processor before attaching the new one, so
            // each dispatcher carries these listeners only while it is current.
            if (attach)
            {
                dispatcher.AddListener("CrashCar", OnCrashHandler);
                dispatcher.AddListener("PlayerCarReward", OnRewardHandler);
            }
            else
            {
                dispatcher.RemoveListener("CrashCar", OnCrashHandler);
                dispatcher.RemoveListener("PlayerCarReward", OnRewardHandler);
            }
        }

        public void ApiProvider<T>(T provider) where T : IEventDispatcher
        {
            // The provider is keyed by each interface of the static type T except IEventDispatcher
            // itself, so a type implementing IEventDispatcher and two other interfaces adds two
            // entries. A later provider for the same interface replaces the earlier one and logs a
            // warning.
            var skip = typeof(IEventDispatcher);
            
            typeof(T).GetInterfaces().Where(@interface => @interface != skip).ToList().ForEach(type =>
            {
                if (_providers.ContainsKey(type))
                {
                    Debug.LogWarning($"Changed API providers [{type}] {_providers[type]} > {provider}");
                    _providers[type] = provider;
                }
                else
                {
                    _providers.Add(type, provider);
                }
            });
        }
    }
}
