using Scripts.Components;
using Scripts.Configs;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Managers;
using Scripts.Models;
using UnityEngine;

namespace Scripts.Behaviours
{
    /// <summary>
    /// The start of the game: loads the player, the levels and the assets, builds the saved level
    /// and leads the player from the menu into play, game over and back.
    /// </summary>
    public class GameCore : MonoBehaviour
    {
        /// <summary>
        /// The goal step of the current level, shared by every level processor.
        /// </summary>
        public static int GlobalGoal;

        [SerializeField] private FollowController _cameraFollowController = new FollowController();
        [SerializeField] private LoadController _loadController = new LoadController();
        [SerializeField] private PageController _pageController = new PageController();
        [SerializeField] private GameDesignConfig _gameDesignConfig = new GameDesignConfig();
        [SerializeField] private GameSessionMediator _gameSessionMediator;
        [SerializeField] private RewardMediator _rewardMediator;
        [SerializeField] private PseudoProgressView _pseudoProgressView;
        public Transform container;

        private readonly AssetManager _manager = new AssetManager();
        private readonly GamePlayProcessor _gamePlay = new GamePlayProcessor();
        private readonly PlayerModel _player = new PlayerModel();

        private void Start()
        {
            _player.Load();
            _loadController.Loading();
            _manager.Load();

            _gamePlay.CameraController = _cameraFollowController;
            _gamePlay.Levels = _loadController.Levels;
            _gamePlay.AssetManager = _manager;
            _gamePlay.Container = container;
            _gamePlay.Config(_gameDesignConfig);
            _gamePlay.ApiProvider(NatureController.Singleton.dayNightProvider);
            _gamePlay.AddListener(UpdateEventKey.LevelCompleted, OnLevelCompleted);
            _gamePlay.AddListener(UpdateEventKey.GameOver, OnGameOver);

            _pseudoProgressView.Construct(_loadController.Levels);
            _pageController.Validate();

            Build(_player.Level);
        }

        private void Update()
        {
            UnityEnvironment.Update();
        }

        private void LateUpdate()
        {
            UnityEnvironment.LateUpdate();
        }

        /// <summary>
        /// Builds the level with a fresh session, without playing, onto the menu page.
        /// </summary>
        private void Build(int level)
        {
            var session = new TryGameSession(level);
            _gamePlay.GameSession = session;
            _gameSessionMediator.Model(session);
            _rewardMediator.Model(session);

            _gamePlay.Build(level, false);

            _pageController.Open(PageType.MENU);
            SoundController.Reference.Play(PlayEvent.Menu);
        }

        public void Tap()
        {
            if (_pageController.current == PageType.MENU)
            {
                _gamePlay.Play();
                _pageController.Open(PageType.GAME);
                SoundController.Reference.Play(PlayEvent.InGame);
                return;
            }

            _gamePlay.Tap();
        }

        /// <summary>
        /// Starts again from the first goal of the current pseudo level.
        /// </summary>
        public void Restart()
        {
            var (level, goal) = PseudoProgressView.RestoreRealLevel;
            GlobalGoal = goal;
            Build(level);
        }

        private void OnLevelCompleted(EngineEvent engineEvent)
        {
            _player.SaveLevel((int) engineEvent.Params);
            SoundController.Reference.Play(PlayEvent.LevelComplete, true);
        }

        private void OnGameOver(EngineEvent engineEvent)
        {
            _pageController.Open(PageType.GAMEOVER);
            SoundController.Reference.Play(PlayEvent.GameOver);
        }
    }
}
