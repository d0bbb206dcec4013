/*
 * Builds levels into a container, both at play start and on demand. Half a second after Start,
 * Play resets to level 0, force-loads assets, and passes the camera controller, level list, asset
 * manager and container to the gameplay processor, which builds and auto-runs level 0. BuildAll
 * instead drives LevelProcessor directly. It builds the first level with its entry, and BuildNext
 * then chains each following level onto the current one's anchor. The chain ends with a closing
 * copy of level 0. Update forwards every frame to UnityEnvironment.
 */
using Scripts.Configs;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Managers;
using Scripts.Utils;
using System.Threading.Tasks;

using UnityEngine;

namespace Scripts.Behaviours {
    public class EditorCore : MonoBehaviour {
        [SerializeField] private FollowController _cameraFollowController = new FollowController();
        [SerializeField] private LevelConfig[] _levels;
        public Transform container;
        
        private readonly AssetManager _manager = new AssetManager();
        private readonly GamePlayProcessor _gamePlay = new GamePlayProcessor();
        private LevelProcessor _nextProcessor;
        private LevelProcessor _previousProcessor;
        private LevelProcessor _currentProcessor;
        private int _levelIndex;

        private async void Start() {
            // Start returns at this await, so Play runs about 500 ms later.
            await Task.Delay(500);
            
            Play();
        }

        public void Load(bool force = false) => _manager.Load(force);

        internal void LoadLevel() {
            // Replaces the serialized list with every LevelConfig found under the Resources path
            // "Game Design/Levels".
            _levels = Resources.LoadAll<LevelConfig>("Game Design/Levels");
        } 

        private LevelConfig GetNowLevel() => _levels[_levelIndex];
        
        private LevelConfig GetNextLevel() => _levels[_levelIndex + 1];

        public void Tap() => _gamePlay.Tap();
        private void Update() {
            UnityEnvironment.Update();
        }

        public void Play() {
            _levelIndex = 0;
            Load(true);
            Build();
        }
        
        /// <summary>
        /// Dependencies are assigned before every build. With no config, level 0 is built with
        /// autoRun; otherwise only the given config is built.
        /// </summary>
        public void Build(LevelConfig config = null) {
            _gamePlay.CameraController = _cameraFollowController;
            _gamePlay.Levels = _levels;
            _gamePlay.AssetManager = _manager;
            _gamePlay.Container = container;

            if (config == null) {
                _gamePlay.Build(levelIndex: 0, autoRun: true);
            } else {
                _gamePlay.Build(config);
            }
        }

        public void BuildAll() {
           _manager.Load(true);
           BuildNow();
        }
        
        private void BuildNow(int level = 0) {
            Utilities.DestroyChildren(container);

            var config = _levels[level];

            _nextProcessor = null;
            
            _currentProcessor = new LevelProcessor(_manager, level);
            
            _currentProcessor.Build(config, container);
            _currentProcessor.MakeIn();
            _currentProcessor.Generate(BuildType.Entry);
            
            // The pre-increment hands BuildNext the index of the level after the one just built.
            BuildNext(++level);
        }
        
        private void BuildNext(int level) {
            // With 3 levels the calls run BuildNext(1), (2) and then (3). At 3, level equals
            // Length, so endPath becomes -1 and level 0 is built again as the closing piece, after
            // which the recursion returns.
            if (level > _levels.Length) {
                return;
            }

            var endPath = level;
            
            if (level == _levels.Length) {
                endPath = -1;
                level = 0;
            }
            
            var config = _levels[level];

            // After the first call, the trio shifts: current becomes previous and gets its traffic
            // and entry paths generated, and the last next becomes current. On the first call
            // BuildNow has just nulled _nextProcessor, so current stays the level it built.
            if (_nextProcessor != null) {
                _previousProcessor = _currentProcessor;
                _previousProcessor.Generate(BuildType.TrafficPath | BuildType.EntryPath);
                _currentProcessor = _nextProcessor;
            }

            // The match indexes between the two road-map hashes choose the anchor the next level
            // attaches to and the roads that MergeInOutRoad joins.
            var indexes = StringComparator.GetMatchIndexes(_currentProcessor.Config.GetRoadMapHash(), config.GetRoadMapHash());

            _nextProcessor = new LevelProcessor(_manager, endPath);
            
            _nextProcessor.Build(config, container, _currentProcessor.GetAnchor(indexes));
            
            _currentProcessor.MergeInOutRoad(_nextProcessor, indexes);
            
            _nextProcessor.Generate(BuildType.Entry);

            if (endPath == -1) {
                return;
            }
            
            BuildNext(++level);
        }
    }
}
