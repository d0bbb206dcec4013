/*
 * Builds one game level as a row of road tiles along x, with one RoadMaker and one traffic line
 * per configured road, and then drives play on it. Build must run first, because it fills
 * _roadMakers, the two end makers and RoadHash, which every later call reads. Generate then runs
 * the build steps on each road at most once, optionally waiting on a per-frame guard.
 * MergeInOutRoad and MergeSpeedLimit join this level's roads to a next LevelProcessor. During
 * play, GameLoop picks the road holding the current goal's entry, Tap plays on that road, and
 * CompleteHandler reports either a last car's transform or, with null, that all goals are used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Behaviours;
using Scripts.Configs;
using Scripts.Enums;
using Scripts.Managers;
using Scripts.Models;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Scripts.Controller
{
    public class LevelProcessor : EventDispatcher
    {
        /// <summary>
        /// Owns the traffic lines, which Build creates one per road with the road's index; Traffic
        /// and CrossOut pass straight through to it.
        /// </summary>
        private readonly TrafficLevelController _trafficLevelController = new TrafficLevelController();
        /// <summary>
        /// Invoked with a car's transform when the current road reports its last car, and with a
        /// null transform once every goal is used up.
        /// </summary>
        public System.Action<LevelProcessor, Transform> CompleteHandler;
        private readonly int _levelIndex;

        private readonly AssetManager _assetManager;
        public LevelConfig Config { get; private set; }

        /// <summary>
        /// Index into Config.Goals of the goal in play; GameLoop and GetCurrentEntryPosition resync
        /// it from GameCore.GlobalGoal, and GoalUp writes it back there.
        /// </summary>
        private int _goalStep = 0;
        /// <summary>
        /// Road whose entry matches the current goal; null before the first goal, after the last
        /// goal, or when no road has that entry.
        /// </summary>
        private RoadMaker _currentRoadMaker;

        public List<TrafficCarModel> Traffic => _trafficLevelController.GetAllTraffic();

        /// <summary>
        /// Save all road makers inside game level
        /// </summary>
        private List<RoadMaker> _roadMakers;

        /// <summary>
        /// Coordinate reference system, containing the initial coordinates of the processor
        /// </summary>
        private Vector3 _startPosition;

        /// <summary>
        /// Corner opposite _startPosition: x lies just past the last road and z one road depth
        /// further; both are set at the end of Build.
        /// </summary>
        private Vector3 _finishPosition;
        private Action _onGetOutAllCars;

        /// <summary>
        /// Build modules that have already been generated.
        /// </summary>
        private BuildType _moduleSet = BuildType.None;

        public Action OnReadyModules;

        private bool _presetGoal = false;

        public System.Action<TrafficCarModel, int> CrossOut
        {
            set => _trafficLevelController.CrossOut = value;
        }

        /// <summary>
        /// Needs a current road, so read this only while a goal is in play.
        /// </summary>
        public bool CurrentStepIsComplete => !_currentRoadMaker.HasAvailablePlayerCar;

        /// <summary>
        /// True once _goalStep reaches the goal count, which also holds for a config with no goals.
        /// </summary>
        public bool UnavailableGoals => _goalStep >= Config.Goals.Length;

        public bool Playable { get; set; }

        public GameDesignConfig GameDesign { get; set; }
        public int Depth { get; set; }
        public TryGameSession GameSession { get; set; }

        public Dictionary<Type, IEventDispatcher> ApiProvider { get; set; }

        /// <summary>
        /// Save bounds of one road unit.
        /// </summary>
        private Vector3 _roadSize;

        /// <summary>
        /// Chooses the ramp layout in MakeIn; while it is true, every road gets a centre ramp.
        /// </summary>
        private bool _lineRoad = true;

        public LevelProcessor(AssetManager assetManager, int levelIndex)
        {
            _levelIndex = levelIndex;
            _assetManager = assetManager;
        }

        /// <summary>
        /// Initialization of zones
        /// </summary>
        /// <param name="anchor">Initial position of zones</param>
        /// <param name="config">Addressed data configs</param>
        public void Build(LevelConfig config, Transform container, Vector3 anchor = default)
        {
            // Resets the goal index, so a rebuilt level starts at its first goal.
            _goalStep = 0;
            Config = config;

            _trafficLevelController.ApiProviders = ApiProvider;
            // Without a GameDesign, both values fall back to float.MaxValue.
            _trafficLevelController.NearDistance = GameDesign?.NearDistance ?? float.MaxValue;
            _trafficLevelController.ComboTimeout = GameDesign?.ComboTimeout ?? float.MaxValue;

            // Both listeners are removed again in PrepareToDestroy.
            _trafficLevelController.AddListener("CrashCar", Prolongate);
            _trafficLevelController.AddListener("PlayerCarReward", Prolongate);

            // Reports the total car count across all goals; for example, goals with 2 and 3 cars
            // give 5.
            GameSession?.Goals(_levelIndex, Config.Goals.Sum(x => x.Cars.Length));

            _roadMakers = new List<RoadMaker>(Config.Roads.Length);
            // Both corners start at the anchor, and _finishPosition is moved out once all tiles
            // are placed.
            _startPosition = _finishPosition = anchor;

            // RoadHash is read as one character per road: by index in CrossIn and by length in
            // MergeInOutRoad.
            RoadHash = Config.GetRoadMapHash();
            
            // Roads are laid out along x; each new tile sits one collider width to the right of the
            // previous one.
            var startX = _startPosition.x;

            var indexRoad = 0;
            foreach (var roadData in Config.Roads)
            {
                //Generate first traffic line and then - road itself, place and make it
                var mapController = _trafficLevelController.CreateTrafficLine(indexRoad);

                // RoadStyle.None means the road has no style of its own, so the level's default
                // style is used.
                var zoneStyle = roadData.CustomStyle == RoadStyle.None ? Config.DefaultRoadStyle : roadData.CustomStyle;
                var zone = Object.Instantiate(_assetManager.GetRoadReference(zoneStyle, RoadSector.Tile), container);
                zone.transform.position = new Vector3(startX, _startPosition.y, _startPosition.z);

                RoadMaker maker = zone.AddComponent<RoadMaker>();
                maker.Id = indexRoad;
                
                // The first road placed becomes the left end and each later road overwrites the
                // right end, so with one road both ends are the same maker.
                if (_absoluteLeftRoad == null)
                {
                    _absoluteLeftRoad = maker;
                }
                _absoluteRightRoad = maker;
                
                // The last tile's collider size sets the finish depth and is the width GetAnchor
                // uses.
                _roadSize = zone.GetComponent<RoadBehaviour>().BoxCollider.size;
                startX += _roadSize.x;

                // Only Direction.Down makes a road reversed; any other direction counts as up,
                // also in the tile's name.
                var isReverse = roadData.Direction.Equals(Direction.Down);

                zone.name = $"Level{_levelIndex}_Road{indexRoad}_{(isReverse ? "Down" : "Up")}";

                maker.TrafficController = mapController;
                maker.PresetGeneral(isReverse, _assetManager, Config.DefaultRoadStyle, Config.GenerationDelay);
                
                // Traffic is preset only while the application is playing, so building outside
                // play mode lays out the roads without traffic.
                if (Application.isPlaying)
                {
                    // An invalid custom pattern falls back to the level's pattern, and the speed
                    // comes from GetFinalSpeed.
                    maker.PresetTraffic((roadData.CustomTraffic.IsValid() ? roadData.CustomTraffic : Config.TrafficPattern), GetFinalSpeed(roadData));
                }
                
                _roadMakers.Add(maker);

                indexRoad++;
            }

            // Config.Roads must hold at least one road, because both end makers are used here;
            // side entries go only on the outermost tiles.
            _absoluteLeftRoad.SetEntries(Direction.Left, Config.LeftSide);
            _absoluteRightRoad.SetEntries(Direction.Right, Config.RightSide);

            // Example: an anchor x of 0 and three roads 4 wide give a finish x of 12.
            _finishPosition.x = startX;
            _finishPosition.z += _roadSize.z;
        }

        private RoadMaker _absoluteLeftRoad;
        private RoadMaker _absoluteRightRoad;

        /// <summary>
        /// With first equal to −1 the anchor is the finish corner. Otherwise x moves by (first −
        /// second) road widths from the start; for example, width 4, start x 0 and (3, 1) give x 8,
        /// with the finish's y and z. If the next level is built at this anchor, its road j lines
        /// up with this level's road j + first − second, which is the pairing MergeInOutRoad makes
        /// for the same tuple.
        /// </summary>
        public Vector3 GetAnchor((int, int) compare)
        {
            var (first, second) = compare;
            return first == -1
                ? _finishPosition
                : new Vector3(_startPosition.x + _roadSize.x * first - _roadSize.x * second, _finishPosition.y,
                    _finishPosition.z);
        }

        /// <summary>
        /// Proceeds only while no current road still has a player car; force is passed on to
        /// CreateGoal.
        /// </summary>
        public void GameLoop(bool force = false)
        {
            if ((_currentRoadMaker != null) && _currentRoadMaker.HasAvailablePlayerCar)
            {
                return;
            }

            // This check uses _goalStep before it is resynced from GameCore.GlobalGoal below.
            if (UnavailableGoals)
            {
                if (_currentRoadMaker != null)
                {
                    // Unhooks the last-car callback, so the finished road no longer reports to
                    // CompleteHandler.
                    _currentRoadMaker.lastCar = null;
                }
                _currentRoadMaker = null;
                CompleteHandler?.Invoke(this, null);
                return;
            }

            // GameCore.GlobalGoal, not the local counter, decides which goal is played.
            _goalStep = GameCore.GlobalGoal;

            var currentGoal = Config.Goals[_goalStep];
            // The goal's road is the first maker exposing an entry with the goal's side and index;
            // if there is none, the goal waits and the next GameLoop call searches again.
            _currentRoadMaker = _roadMakers.FirstOrDefault(maker => maker.HasEntryId(currentGoal.Side, currentGoal.EntryIndex));

            if (_currentRoadMaker == null)
            {
                return;
            }

            // LastCarProvider forwards the road's last car to CompleteHandler together with this
            // processor.
            _currentRoadMaker.lastCar = LastCarProvider;
            _currentRoadMaker.CreateGoal(currentGoal, force, Components.PseudoProgressView.skip);
            
            // GameSession must be set here, unlike in Build, where it is optional.
            GameSession.StartGoal(_levelIndex, _goalStep);
        }

        public void Tap()
        {
            // Taps are ignored when there is no goal road or while Playable is false.
            if ((_currentRoadMaker == null) || !Playable)
            {
                return;
            }

            var score = _currentRoadMaker.TryToPlay();
            // A negative score means the tap played nothing, so no update is sent.
            if (score < 0) return;
            
            GameSession.Dispatch("UpdateCars", score);
        }

        /// <summary>
        /// Pre-increments, so the stored global goal is the index of the next goal.
        /// </summary>
        public void GoalUp() => GameCore.GlobalGoal = ++_goalStep;

        public void CrossIn(TrafficCarModel model, int roadId)
        {
            // Only an in-range road whose RoadHash character is "U" takes the crossing car; any
            // other id, including −1, destroys the car.
            if (roadId >= 0 && roadId < _roadMakers.Count && RoadHash.Substring(roadId, 1).Equals("U"))
            {
                GetRoadMaker(roadId)?.CrossRoadDrop(model);
            }
            else
            {
                Object.Destroy(model.gameObject);
            }
        }

        /// <summary>
        /// Each BuildType in mode runs at most once per processor: GetBuildMode drops types already
        /// in _moduleSet and records new ones.
        /// </summary>
        public void Generate(BuildType mode)
        {
            var buildMap = BuildType.None;
            var buildTypes = new List<BuildType>(4)
            {
                BuildType.Entry,
                BuildType.TrafficPath,
                BuildType.EntryPath,
                BuildType.Traffic
            };
            // allIsDone is checked after GetBuildMode marks this call's types. It becomes true on
            // the call that completes the fourth step and stays true on every later call, which
            // fires OnReadyModules again each time.
            var allIsDone = true;
            buildTypes.ForEach(modeType =>
            {
                buildMap |= GetBuildMode(mode, modeType);
                if (!_moduleSet.HasFlag(modeType))
                {
                    allIsDone = false;
                }
            });
            // Steps run per road in the fixed order Entry, TrafficPath, EntryPath, Traffic.
            // Example: Generate(Entry | Traffic) followed by a call asking for all four runs only
            // TrafficPath and EntryPath the second time.
            _roadMakers.ForEach(maker =>
            {
                if (buildMap.HasFlag(BuildType.Entry))
                {
                    maker.CreateHardEntries();
                }

                if (buildMap.HasFlag(BuildType.TrafficPath))
                {
                    maker.GenerateTrafficPath();
                }

                if (buildMap.HasFlag(BuildType.EntryPath))
                {
                    maker.GenerateEntryPath();
                }

                if (buildMap.HasFlag(BuildType.Traffic))
                {
                    maker.StartTraffic(PresetTraffic);
                }
            });
            if (allIsDone)
            {
                OnReadyModules?.Invoke();
            }
        }

        /// <summary>
        /// A passing guard builds at once; otherwise the type waits in _buildGuards and
        /// AwaitBuildGuards polls it each frame.
        /// </summary>
        public void Generate(BuildType buildType, Func<bool> guard)
        {
            if (guard.Invoke())
            {
                Generate(buildType);
            }
            else
            {
                // The per-frame listener is added only with the first pending guard, so one
                // listener serves all pending guards. Queuing a type that is already pending
                // throws, because Dictionary.Add rejects a duplicate key.
                if (_buildGuards.Count == 0)
                {
                    _buildGuards.Add(buildType, guard);
                    UnityEnvironment.AddUpdateListener(AwaitBuildGuards);
                }
                else
                {
                    _buildGuards.Add(buildType, guard);
                }
            }
        }

        public void PrepareToDestroy(bool stopTrafficGenerate = false)
        {
            // FinishFlow runs on each road only when asked; the listener removal and controller
            // teardown below always run.
            if (stopTrafficGenerate)
            {
                foreach (var roadMaker in _roadMakers)
                {
                    roadMaker.FinishFlow();
                }
            }

            _trafficLevelController.RemoveListener("CrashCar", Prolongate);
            _trafficLevelController.RemoveListener("PlayerCarReward", Prolongate);
            _trafficLevelController.PrepareToDestroy();
        }

        public void MergeSpeedLimit(LevelProcessor nextProcessor)
        {
            // Only lines with a next road are matched. The next road is looked up by id in
            // nextProcessor, and a line whose next road is missing keeps its speed.
            var lines = _trafficLevelController.GetTrafficLines(line => line.HaveNextRoad);
            foreach (var line in lines)
            {
                var nextRoad = nextProcessor.GetRoadMaker(line.NextRoadId);
                if (nextRoad != null)
                {
                    line.ResetSpeed(nextRoad.Speed);
                }
            }
        }

        public Vector3 GetCurrentEntryPosition()
        {
            // The global goal overrides _goalStep only when it is above zero; at zero, the local
            // index stays.
            if (GameCore.GlobalGoal > 0)
            {
                _goalStep = GameCore.GlobalGoal;
            }
            
            var goal = Config.Goals[_goalStep];
            // A Left goal asks the leftmost road for its entry coordinate; any other side asks the
            // rightmost road.
            return (goal.Side.Equals(Direction.Left) ? _absoluteLeftRoad : _absoluteRightRoad)
                .GetEntryCoordinate(goal.Side, goal.EntryIndex);
        }

        private float GetFinalSpeed(RoadData config)
        {
            // A custom speed counts only when it is above zero. With a GameDesign, the base speed
            // is scaled by Depth; without one, it is used as is.
            var initSpeed = config.CustomSpeed > 0f ? config.CustomSpeed : Config.Speed;
            return GameDesign?.GetDepthSpeed(initSpeed, Depth) ?? initSpeed;
        }

        private void LastCarProvider(Transform transform)
        {
            CompleteHandler?.Invoke(this, transform);
        }

        private BuildType GetBuildMode(BuildType mode, BuildType type)
        {
            // Returns the type only if mode asks for it and it was not built before, and adds it
            // to _moduleSet as it does so; the caller must act on the result, since the type is
            // now marked as built.
            var onMode = mode.HasFlag(type) && !_moduleSet.HasFlag(type);
            if (!onMode)
            {
                return BuildType.None;
            }
            _moduleSet |= type;
            return type;
        }

        /// <summary>
        /// Filled from the config's road map in Build.
        /// </summary>
        private string RoadHash = String.Empty;

        private RoadMaker GetRoadMaker(int index)
        {
            // Out-of-range indexes give null; MergeSpeedLimit and MergeInOutRoad pass indexes from
            // the other level straight in.
            if (index < 0 || index >= _roadMakers.Count)
            {
                return null;
            }
            return _roadMakers[index];
        }

        private readonly Dictionary<BuildType, Func<bool>> _buildGuards = new Dictionary<BuildType, Func<bool>>();

        private void AwaitBuildGuards()
        {
            // Iterates over a copy of the keys, so entries can be removed inside the loop.
            foreach (var buildType in _buildGuards.Keys.ToList())
            {
                if (_buildGuards[buildType].Invoke())
                {
                    _buildGuards.Remove(buildType);
                    Generate(buildType);
                }
            }

            // The listener removes itself once no guard is left waiting.
            if (_buildGuards.Count == 0)
            {
                UnityEnvironment.RemoveUpdateListener(AwaitBuildGuards);
            }
        }

        private void MakeWithFlipState(RoadMaker maker, RoadSector sector, RoadStyle style, bool isOut = false)
        {
            // A flipped road mirrors the sector: an In on one side becomes an Out on the other
            // side (LeftIn gives RightOut, CenterIn gives CenterOut), and the reverse. isOut is
            // ignored, and entry sectors make nothing.
            if (maker.Flip)
            {
                switch (sector)
                {
                    case RoadSector.LeftEntry:
                    case RoadSector.RightEntry: break;
                    case RoadSector.LeftIn:
                        maker.MakeOut(RoadSector.RightOut, style);
                        break;
                    case RoadSector.RightIn:
                        maker.MakeOut(RoadSector.LeftOut, style);
                        break;
                    case RoadSector.CenterIn:
                        maker.MakeOut(RoadSector.CenterOut, style);
                        break;
                    case RoadSector.LeftOut:
                        maker.MakeIn(RoadSector.RightIn, style);
                        break;
                    case RoadSector.RightOut:
                        maker.MakeIn(RoadSector.LeftIn, style);
                        break;
                    case RoadSector.CenterOut:
                        maker.MakeIn(RoadSector.CenterIn, style);
                        break;
                }
            }
            else
            {
                // On an unflipped road, isOut alone picks MakeOut or MakeIn, with the sector
                // unchanged.
                if (isOut)
                {
                    maker.MakeOut(sector, style);
                }
                else
                {
                    maker.MakeIn(sector, style);
                }
            }
        }

        private void MakeByIndex(int index, RoadSector sector, bool isOut = false)
        {
            // Uses the level's default style for the indexed road.
            MakeWithFlipState(_roadMakers[index], sector, Config.DefaultRoadStyle , isOut);
        }
        
        public void MakeIn()
        {
            var rampLength = _roadMakers.Count;
            if (_lineRoad)
            {
                for (var k = 0; k < rampLength; k++)
                {
                    MakeWithFlipState(_roadMakers[k], RoadSector.CenterIn, Config.DefaultRoadStyle);
                }
            }
            else
            {
                // In the other layout, with 7 roads sideRampCount is 2, so roads 0–1 get LeftIn,
                // 5–6 get RightIn and 2–4 get CenterIn; with 3 to 5 roads, one road goes to each
                // side.
                switch (rampLength)
                {
                    case 1:
                        MakeWithFlipState(_roadMakers[0], RoadSector.CenterIn, Config.DefaultRoadStyle);
                        break;
                    case 2:
                        MakeWithFlipState(_roadMakers[0], RoadSector.LeftIn, Config.DefaultRoadStyle);
                        MakeWithFlipState(_roadMakers[1], RoadSector.RightIn, Config.DefaultRoadStyle);
                        break;
                    default:
                        var sideRampCount = rampLength / 3;
                        for (var k = 0; k < rampLength; k++)
                        {
                            if (k < sideRampCount)
                            {
                                MakeWithFlipState(_roadMakers[k], RoadSector.LeftIn, Config.DefaultRoadStyle);
                            }
                            else if (k >= rampLength - sideRampCount)
                            {
                                MakeWithFlipState(_roadMakers[k], RoadSector.RightIn, Config.DefaultRoadStyle);
                            }
                            else
                            {
                                MakeWithFlipState(_roadMakers[k], RoadSector.CenterIn, Config.DefaultRoadStyle);
                            }
                        }
                        break;
                }
            }
        }

        private void MergeWayPoints(int id, RoadMaker nextRoad) 
        {
            _roadMakers[id].MergeWithNextRoad(nextRoad);
        }
        
        public void MergeInOutRoad(LevelProcessor nextLevel, (int, int) mergeMap)
        {
            var myLen = this.RoadHash.Length;
            var nextLen = nextLevel.RoadHash.Length;

            var max = Math.Max(myLen, nextLen);

            var closeRoad = true;

            // mergeMap is the same tuple GetAnchor takes. With first equal to −1 the levels are
            // not paired: all of this level's roads close with LeftOut, and all of the next
            // level's roads open with RightIn.
            if (mergeMap.Item1 == -1)
            {
                for (var k = 0; k < myLen; k++)
                {
                    this.MakeByIndex(k, RoadSector.LeftOut, true);
                }

                for (var k = 0; k < nextLen; k++)
                {
                    nextLevel.MakeByIndex(k, RoadSector.RightIn);
                }
                return;
            }
            // k sweeps from −max to 2·max − 1 and pairs this level's road k − second with the next
            // level's road k − first; any k where both roads exist joins their traffic lines and
            // waypoints.
            for (var k = -max; k < max + max; k++)
            {
                var targetIndex = k - mergeMap.Item1;
                var sourceIndex = k - mergeMap.Item2;
                var targetService = targetIndex >= 0 && targetIndex < nextLen;
                var sourceService = sourceIndex >= 0 && sourceIndex < myLen;

                if (sourceIndex >= 0 && sourceIndex < RoadHash.Length && targetIndex >= 0 &&
                    targetIndex < nextLevel.RoadHash.Length)
                {
                    _trafficLevelController.CrossLine(sourceIndex, targetIndex);
                    MergeWayPoints(sourceIndex, nextLevel.GetRoadMaker(targetIndex));
                    closeRoad = false;
                }
                else
                {
                    // A road without a partner gets a centre sector until the first pair is found,
                    // and a side sector after that. Example: 2 roads here, 3 next and mergeMap (1,
                    // 0): k 0 closes road 0 with CenterOut, k 1 pairs road 1 with next road 0, and
                    // next roads 1 and 2 open with LeftIn.
                    if (sourceService)
                    {
                        MakeByIndex(sourceIndex, closeRoad ? RoadSector.CenterOut : RoadSector.RightOut, true);
                    }

                    if (targetService)
                    {
                        nextLevel.MakeByIndex(targetIndex, closeRoad ? RoadSector.CenterIn : RoadSector.LeftIn);
                    }
                }
            }
        }

        /// <summary>
        /// Handed to each road's StartTraffic when Generate runs the Traffic step.
        /// </summary>
        public bool PresetTraffic = false;
    }
}
